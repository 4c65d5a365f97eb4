using System.Runtime.Serialization;

namespace FendaVia.Influx.Security
{
    /// <summary>
    ///     A claim of an Influx user: its type (e.g. <see cref="InfluxClaims.InstanceRole"/>) and value.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class InfluxClaim
    {
        public InfluxClaim()
        {
        }

        public InfluxClaim(string type, string value)
        {
            Type = type;
            Value = value;
        }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
