namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// DataContract namespace of the entities.
    /// </summary>
    public static class Contract
    {
        public const string Namespace = Consts.DataContractNamespace;
    }
}
