namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// DataContract namespace of the entities.
    /// </summary>
    public static class NamespaceConstant
    {
        public const string Value = Consts.DataContractNamespace;
    }
}
