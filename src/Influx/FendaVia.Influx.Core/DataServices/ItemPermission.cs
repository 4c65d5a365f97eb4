namespace FendaVia.Influx.DataServices
{
    /// <summary>
    /// What the current user may do with an item (flux diagram, synoptic...).
    /// </summary>
    public class ItemPermission
    {
        public bool CanView { get; set; }

        public bool CanManage { get; set; }
    }
}
