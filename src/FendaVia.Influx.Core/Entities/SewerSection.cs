using System.Runtime.Serialization;
using JetBrains.Annotations;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Abstract base of conduits and gates. KnownType names the KnownTypes getter, which the
    /// serializer calls to find concrete subclasses. The list is built once and cached.
    /// </summary>
    [DataContract(Namespace = Consts.NamespaceUriV1)]
    [KnownType("get_KnownTypes")]
    public abstract class SewerSection
    {
        private static System.Type[] knownTypes;

        /// <summary>
        /// Gets the types to declare as know data contract for service operations.
        /// </summary>
        /// <value>The types to declare as know data contract for service operations.</value>
        [NotNull]
        public static System.Type[] KnownTypes => knownTypes ?? (knownTypes = TypeLoaderHelper.GetKnownTypes<SewerSection>());

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "length")]
        public double Length { get; set; }
    }
}
