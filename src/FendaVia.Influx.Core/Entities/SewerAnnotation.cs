using System.Runtime.Serialization;
using JetBrains.Annotations;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// A text label placed at x, y.
    /// </summary>
    [DataContract(Namespace = Consts.NamespaceUriV1)]
    [KnownType("get_KnownTypes")]
    public class SewerAnnotation
    {
        [DataMember(Name = "x")]
        public double X { get; set; }

        [DataMember(Name = "y")]
        public double Y { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        /// <summary>
        /// KnownType names the getter of KnownTypes. The serializer calls it to learn the derived
        /// annotation types, which are computed once and cached here.
        /// </summary>
        private static System.Type[] knownTypes;

        /// <summary>
        /// Gets the types to declare as know data contract for service operations.
        /// </summary>
        /// <value>The types to declare as know data contract for service operations.</value>
        [NotNull]
        public static System.Type[] KnownTypes => knownTypes ?? (knownTypes = TypeLoaderHelper.GetKnownTypes<SewerAnnotation>());
    }
}
