namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// XML namespaces of the execution's DataContract.
    /// </summary>
    public static class XmlNamespace
    {
        public const string Influx1 = Consts.DataContractNamespace;
    }
}
