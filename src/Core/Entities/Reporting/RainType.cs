/*
 * Serializable rain type holding a name, a ratio and a group type, exposed to DataContract
 * serialization under a fixed namespace.
 */
using System.Runtime.Serialization;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.SpecializedRepositories
{
    [DataContract(Namespace = "http://schemas.fendavia.example/influx/1.0.0")]
    public class RainType
    {
        public RainType(string name, double ratio, PCAGroupType typeName)
        {
            Name = name;
            Ratio = ratio;
            // Stores the integer value of the PCAGroupType enum.
            TypeName = (int)typeName;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int TypeName { get; set; }

        [DataMember]
        public double Ratio { get; set; }
    }
}
