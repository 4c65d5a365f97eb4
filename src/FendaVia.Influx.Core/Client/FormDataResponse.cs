using System;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// A value of a data edit form, as the client shows and sends it back: its time, its status, and whether the user
    /// changed it.
    /// </summary>
    public abstract class FormDataResponse
    {
        /// <summary>
        /// The time of the value; the scalar subclass copies it from the data sample.
        /// </summary>
        public DateTime Time { get; set; }

        public ClientDataSampleStatus Status { get; set; }

        /// <summary>Gets or sets whether the user changed the value (it is then saved with the User status).</summary>
        public bool IsUpdated { get; set; }
    }
}
