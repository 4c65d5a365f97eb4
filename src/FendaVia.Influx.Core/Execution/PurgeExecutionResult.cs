namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Result of one purge command: the rows deleted, or the error that stopped it.
    /// </summary>
    public class PurgeExecutionResult
    {
        /// <summary>
        /// Gets or sets the purge type (the table purged).
        /// </summary>
        public string PurgeType { get; set; }

        /// <summary>
        /// Gets or sets the index of the command in its chain (0: the main deletion).
        /// </summary>
        public int CommandIndex { get; set; }

        public int PurgedCount { get; set; }

        public bool Error { get; set; }

        public string ErrorMessage { get; set; }
    }
}
