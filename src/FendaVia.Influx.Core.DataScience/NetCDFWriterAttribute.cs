/*
 * Pairs an attribute name with a value of any type; both are set by the constructor and cannot be
 * changed from outside.
 */
namespace FendaVia.Influx.DataScience

{
    public class NetCDFWriterAttribute
    {
        public NetCDFWriterAttribute(string attributeName, object value)
        {
            AttributeName = attributeName;
            Value = value;
        }

        public string AttributeName { get; private set; }

        public object Value { get; private set; }
    }
}
