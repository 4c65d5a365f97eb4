namespace FendaVia.Influx
{
    /// <summary>
    /// Identifiers of the events the module writes to its trace sources.
    /// </summary>
    internal enum TraceEventId
    {
        /// <summary>
        /// A data or configuration import.
        /// </summary>
        Import = 1,
    }
}
