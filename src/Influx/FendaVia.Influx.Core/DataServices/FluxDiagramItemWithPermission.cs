namespace FendaVia.Influx.DataServices
{
    /// <summary>
    /// A flux diagram with what the current user may do with it; <see cref="Item"/> is <c>null</c> when the user may
    /// not see it.
    /// </summary>
    public class FluxDiagramItemWithPermission
    {
        public FluxDiagramItem Item { get; set; }

        public ItemPermission Permission { get; set; }
    }
}
