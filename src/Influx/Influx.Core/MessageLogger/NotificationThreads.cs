namespace FendaVia.Influx.Execution
{
    /// <summary>
    ///     This class centralizes the thread name used by the influx application.
    /// </summary>
    public static class NotificationThreads
    {
        /// <summary>
        ///     The name of the thread corresponding to the Influx server (only the Influx server send notification in this
        ///     thread).
        /// </summary>
        public const string SystemThreadName = "System";

        /// <summary>
        ///     The name of the thread corresponding to the Influx tasks (only the Influx tasks send notification in this thread)
        /// </summary>
        public const string TasksThreadName = "Tasks";
    }
}
