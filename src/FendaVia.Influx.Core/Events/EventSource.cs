namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Enumeration of the possible event recognition source
    /// </summary>
    public enum EventSource
    {
        /// <summary>
        /// Production event recognition
        /// </summary>
        System = 0,

        /// <summary>
        /// Simulated event recognition
        /// </summary>
        Model = 1,

        /// <summary>
        /// Event recognition from a user
        /// </summary>
        User = 2
    }
}
