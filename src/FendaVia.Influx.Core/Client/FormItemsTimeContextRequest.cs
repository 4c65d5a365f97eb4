namespace FendaVia.Influx.Client
{
    /// <summary>
    /// The time context the values of a data edit form were read in (and are saved for).
    /// </summary>
    public class FormItemsTimeContextRequest
    {
        /// <summary>
        /// Starts with a default TimeContext rather than null.
        /// </summary>
        public TimeContext TimeContext { get; set; } = new TimeContext();
    }
}
