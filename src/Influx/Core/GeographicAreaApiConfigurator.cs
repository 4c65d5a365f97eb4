/*
 * Configures the web service to describe an area type and publish it on the areas endpoint.
 * Configure first builds the type description for TArea: identifier, name, description, a GeoJSON
 * geometry, a nested parent reference and a raw rain time series. It then publishes TArea from the
 * default hierarchy, reusing that same description as the return type of the publication.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.ServiceModel.Publication.Fluent;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Services;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.Spatial.GeoJson;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.PublicationService
{
    [ExcludeFromCodeCoverage]
    internal sealed class GeographicAreaApiConfigurator<TArea> : IPublicationWebServiceConfigurator
        where TArea : IInfluxEntity
    {
        /// <summary>
        /// The same name keys both the type description and the publication, so changing it renames
        /// both at once.
        /// </summary>
        public const string AreasEndpointName = "areas";

        public void Configure(IPublicationWebServiceBuilderContext context)
        {
            var areaType = context.WebService.TypeFrom<TArea>(AreasEndpointName);

            _ = areaType.Property("id")
                .BindTo(al => al.Id)
                .WithDescription(LocalizableString.FromString("Id"))
                .WithExample("4407b84a-cde4-496c-98aa-b9750ca3b864");

            _ = areaType.Property("name")
                .BindTo(al => al.Name)
                .WithDescription(LocalizableString.FromString("Name"))
                .WithExample("ZONE-ALPHA AL018");

            _ = areaType.Property("description")
                .BindTo(al => al.Description)
                .WithDescription(LocalizableString.FromString("Description"));

            // Only areas implementing IGeographicArea with a non-null Polygon get a geometry. Any
            // other area, or one whose Polygon is null, publishes null rather than a serialized
            // document.
            _ = areaType.Property("geometry")
                .BindTo(a =>
                {
                    string res = null;
                    if (a is IGeographicArea geometricArea && geometricArea.Polygon != null)
                    {
                        res = GeoJsonSerializer.Serialize(geometricArea.Polygon);
                    }
                    return res;
                })
                .WithDescription(LocalizableString.FromString("Geo JSON geometry"));

            // The parent is exposed as a nested object carrying only its id and name, not the full
            // area description.
            _ = areaType.Property("parent")
                .BindTo(al => al.Parent)
                .WithDescription(LocalizableString.FromString("Parent"))
                .Returns(parent =>
                {
                    _ = parent.Property("id").BindTo(l => l.Id);
                    _ = parent.Property("name").BindTo(l => l.Name);
                });

            // Only RainArea instances expose a raw rain series; for every other area kind the
            // binding yields null.
            _ = areaType.Property("rawRain")
                .BindToTimeSeries(a =>
                {
                    return a is RainArea ra
                        ? ra.GetRawRainTimeSeries()
                        : null;
                });

            _ = context.WebService.PublishFromDefaultHierarchy<TArea>(AreasEndpointName, identifiableDataSourceOptions =>
            {
                _ = identifiableDataSourceOptions.WithSummary(LocalizableString.FromString("Area"));
                _ = identifiableDataSourceOptions.WithIdentifierDescription(LocalizableString.FromString("Id"));
                _ = identifiableDataSourceOptions.WithDescription(LocalizableString.FromString("Area"));
            })
            .Returns(areaType)
            .WithDescription(LocalizableString.FromString("List of all areas including geographic and non geograghic areas."))
            .WithSummary(LocalizableString.FromString("Area"));
        }
    }
}
