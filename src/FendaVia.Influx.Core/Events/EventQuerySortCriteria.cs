namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Enumeration of Event sort criteria
    /// </summary>
    public enum EventQuerySortCriteria
    {
        /// <summary>
        /// Sort on event start time
        /// </summary>
        StartTime,

        /// <summary>
        /// Sort on event end time
        /// </summary>
        EndTime,

        /// <summary>
        /// Sort on event definition name
        /// </summary>
        DefinitionName,

        /// <summary>
        /// Sort on event last occurence start time
        /// </summary>
        LastOccurrenceStartTime
    }
}
