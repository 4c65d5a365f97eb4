using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Entities.Models
{
    /// <summary>
    /// User parameter model deserialized from JSON content provided by the user.
    /// </summary>
    [DataContract(Namespace = Consts.ModelNamespace)]
    [ExcludeFromCodeCoverage]
    public class ModelUserParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelUserParameter"/> class.
        /// </summary>
        /// <param name="entity">Entity.</param>
        public ModelUserParameter(IEntityBase entity)
        {
            // Only the identifier and name are copied from the entity. A null entity throws here
            // because it is dereferenced without a check.
            this.Id = entity.Id;
            this.Name = entity.Name;
        }

        /// <summary>
        /// Gets or sets the entity identifier.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the entity.
        /// </summary>
        [DataMember]
        public string? Name { get; set; }
    }
}
