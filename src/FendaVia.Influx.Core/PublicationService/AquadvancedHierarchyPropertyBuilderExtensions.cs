/*
 * Lets a published entity property be tied to the entity hierarchy by wrapping its builder in a
 * hierarchy-specific builder for further fluent calls.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.ServiceModel.Publication.Fluent;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx.PublicationService
{
    /// <summary>
    /// Main registration class for exposing aquadvanced entity hierarchuy to publication.
    /// </summary>
    public static partial class AquadvancedWebServiceDescriptionBuilderExtensions
    {
        /// <summary>
        /// The returned builder holds the given property builder for the chained hierarchy
        /// configuration.
        /// </summary>
        public static AquadvancedHierarchyPropertyTypeDescriptionBuilder<T> BindToHierarchy<T>(
            this PropertyDescriptionBuilder<T> property)
            where T : IEntityBase
        {
            ValidationHelper.IsNotNull(property);

            return new AquadvancedHierarchyPropertyTypeDescriptionBuilder<T>(property);
        }
    }
}
