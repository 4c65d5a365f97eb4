namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// The purge of one table: its actions, and the data containers whose data is kept.
    /// </summary>
    public class PurgeRequest
    {
        public int[] DataContainerIdsToIgnore { get; set; } = System.Array.Empty<int>();

        public PurgeActionsByTable PurgeActionsByTable { get; set; }
    }
}
