/*
 * Describes an Influx entity type for a publication web service and publishes it as a collection.
 * Configure builds one type description: shared fields, then the caller's extra property actions,
 * then parent and area links. Location and equipment time series are added only when the entity
 * type supports them. The finished description becomes the item shape of a collection published
 * from the default hierarchy.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using FendaVia.Em2s;
using FendaVia.Em2s.ServiceModel.Publication;
using FendaVia.Em2s.ServiceModel.Publication.Fluent;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.PublicationService;

[ExcludeFromCodeCoverage]
public class InfluxEntityApiConfigurator<TEntity> : IPublicationWebServiceConfigurator
    where TEntity : IInfluxEntity
{
    /// <summary>
    /// Names the type description and the collection summaries; its lowercase form is the
    /// collection route, so "Areas" publishes at "areas".
    /// </summary>
    private readonly string name;

    /// <summary>
    /// Extra property configurations that Configure applies to the description in insertion order;
    /// the public constructor adds exactly one.
    /// </summary>
    private readonly IList<Action<TypeDescriptionBuilder<TEntity>>> builderActions;

    public InfluxEntityApiConfigurator(string name, Action<TypeDescriptionBuilder<TEntity>> configure)
        : this()
    {
        this.name = name;
        this.builderActions.Add(configure);
    }

    /// <summary>
    /// The public constructor chains here first, so the list exists before the caller's action is
    /// added to it.
    /// </summary>
    private InfluxEntityApiConfigurator()
    {
        this.builderActions = new List<Action<TypeDescriptionBuilder<TEntity>>>();
    }

    public void Configure(IPublicationWebServiceBuilderContext context)
    {
        var areaDescription = context.WebService.TypeFrom<TEntity>(this.name);

        // Common properties representation
        areaDescription.Property("id").BindTo((TEntity al) => al.Id)
            .WithDescription(LocalizableString.FromString("Id"))
            .WithExample("4407b84a-cde4-496c-98aa-b9750ca3b864");
        areaDescription.Property("name").BindTo((TEntity al) => al.Name)
            .WithDescription(LocalizableString.FromString("Name"))
            .WithExample("ZONE-ALPHA AL018");
        // The full name comes from the entity's ToString rather than from a stored field.
        areaDescription.Property("fullName").BindTo(entity => entity.ToString())
            .WithDescription(LocalizableString.FromString("The full name of the entity"))
            .WithExample("ZONE-ALPHA AL018");
        areaDescription.Property("description").BindTo((TEntity al) => al.Description)
            .WithDescription(LocalizableString.FromString("Description"));
        areaDescription.Property("mnemonic").BindTo((TEntity al) => al.Mnemonic)
            .WithDescription(LocalizableString.FromString("Mnemonic"));

        // Each caller action runs on the same description, after the shared properties are
        // declared.
        this.builderActions.ForEach(action => action.Invoke(areaDescription));

        areaDescription.Property("parent").BindTo((TEntity fm) => fm.Parent)
            .WithDescription(LocalizableString.FromString("Parent"))
            .Returns(parent =>
            {
                parent.Property("id").BindTo((EntityBase l) => l.Id);
                parent.Property("name").BindTo((EntityBase l) => l.Name);
            });

        // The area is found by walking the hierarchy to the first parent that is an area; its href
        // links to that area in the "areas" endpoint.
        areaDescription.Property("area").BindToHierarchy().FirstParentArea()
            .WithDescription(LocalizableString.FromString("Associated area"))
            .Returns(area =>
            {
                area.Property("id").BindTo((IGeographicArea l) => l.Id);
                area.Property("href").EndpointLink((IGeographicArea cz) => cz.Id).To("areas");
                area.Property("name").BindTo((IGeographicArea l) => l.Name);
            });

        // Adding location if local localizable entity
        if (typeof(ILocalizableEntity).IsAssignableFrom(typeof(TEntity)))
        {
            // The type check above proves TEntity implements ILocalizableEntity, so the as-cast is
            // non-null for any non-null entity.
            areaDescription.Property("location").BindTo(fm => (fm as ILocalizableEntity)!.Location)
                .WithDescription(LocalizableString.FromString("Location"))
                .Returns(location =>
                {
                    location.Property("longitude").BindTo((Location l) => l.Longitude)
                        .WithDescription(LocalizableString.FromString("Longitude"))
                        .WithExample("2.333333");
                    location.Property("latitude").BindTo((Location l) => l.Latitude)
                        .WithDescription(LocalizableString.FromString("Latitude"))
                        .WithExample("48.866667");
                });
        }

        // Add active equipment time series
        if (typeof(ActiveEquipment).IsAssignableFrom(typeof(TEntity)))
        {
            // Each of these properties is a time series queried per request with startTime and
            // endTime, through BindToTimeSeries.
            areaDescription.Property("outOfOrder").BindToTimeSeries(al => (al as ActiveEquipment)!.OutOfOrderTimeSeries);
            areaDescription.Property("fault").BindToTimeSeries(al => (al as ActiveEquipment)!.FaultTimeSeries);
            areaDescription.Property("availability").BindToTimeSeries(al => (al as ActiveEquipment)!.AvailabilityTimeSeries);
        }

        // Publishes under the lowercased name, with the identifier texts for single-item lookups
        // and areaDescription as the shape of each returned item.
        context.WebService.PublishFromDefaultHierarchy<TEntity>(this.name.ToLower(), identifiableDataSourceOptions =>
        {
                identifiableDataSourceOptions.WithSummary(LocalizableString.FromString("Identifier"));
                identifiableDataSourceOptions.WithIdentifierDescription(LocalizableString.FromString("Id"));
        })
            .Returns(areaDescription)
            .WithDescription(LocalizableString.FromString("Collection of " + this.name))
            .WithSummary(LocalizableString.FromString(this.name));
    }
}
