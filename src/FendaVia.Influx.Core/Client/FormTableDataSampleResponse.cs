using System;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// A row of a table value of a data edit form: an offset and its value (in the display unit).
    /// </summary>
    public class FormTableDataSampleResponse
    {
        /// <summary>
        /// An offset from the value's time, not an absolute time.
        /// </summary>
        public TimeSpan TimeSpan { get; set; }

        public double Value { get; set; }
    }
}
