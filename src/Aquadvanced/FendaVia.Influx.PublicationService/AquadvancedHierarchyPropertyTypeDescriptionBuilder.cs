/*
 * Adds to a property description builder a binding for entities of type T. When the property is
 * evaluated, the binding looks up the current object's geographic-area ancestors in the default
 * hierarchy and returns one of them.
 */
using System.Linq;

using FendaVia.Em2s;
using FendaVia.Em2s.ServiceModel.Publication.Fluent;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx.PublicationService;

public sealed class AquadvancedHierarchyPropertyTypeDescriptionBuilder<T> 
    where T : IEntityBase
{
    private readonly PropertyDescriptionBuilder<T> property;

    internal AquadvancedHierarchyPropertyTypeDescriptionBuilder(PropertyDescriptionBuilder<T> property)
    {
        // The wrapped builder is required, because every binding method delegates to it.
        ValidationHelper.IsNotNull(property);

        this.property = property;
    }

    public SimplePropertyTypeDescriptionBuilder<IGeographicArea> FirstParentArea()
    {
        return this.property.UsingEvaluationContext()
                   .BindTo<IGeographicArea>(ctx =>
                   {
                       IHierarchyService hierarchyService = ctx.GetService<IHierarchyService>();
                       T value = ctx.CurrentObject;

                       // Takes the last ancestor in the order the hierarchy service returns them.
                       // If the object has no geographic-area ancestor, LastOrDefault yields null.
                       return hierarchyService.GetAncestorsUsingDefaultHierarchy<IGeographicArea>(value.Id).LastOrDefault();
                   });
    }
}
