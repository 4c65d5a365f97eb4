#region Using Directives


#endregion

namespace FendaVia.Influx.Execution
{
    /// <summary>
    ///     Constants related to Purge
    /// </summary>
    public static class PurgeConstants
    {
        /// <summary>
        ///     Max number of time series to delete per query to avoid errors on SQL Server (limit of 2100 parameters)
        /// </summary>
        public const int TimeSeriesChunkSize = 950;
    }
}
