/*
 * Describes a map projection and converts single points between it and WGS84 geographic
 * coordinates using DotSpatial. Both conversion methods first build the DotSpatial projection
 * lazily and cache it in a private field that every later call shares. The projection comes from
 * the Esri definition when one is set, otherwise from the Proj4 string. Validation only checks
 * that the Proj4 string parses. A shared static instance describes WGS84 itself.
 */
using System.Runtime.Serialization;
using DotSpatial.Projections;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Spatial;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(SpatialResources), nameof(SpatialResources.ProjectionSystem))]
public class ProjectionSystem: EntityBase
{
    /// <summary>
    /// Null until the first conversion. Once built it is kept, so changing Esri or Proj4 afterwards
    /// does not change later conversions.
    /// </summary>
    private ProjectionInfo projectionInfo;

    /// <summary>
    ///     Projection code, e.g. "EPSG:4326" or "EPSG:21781"
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SpatialResources), nameof(SpatialResources.Code))]
    public string Code { set; get; }

    /// <summary>
    ///     Projection Proj4 definition string
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SpatialResources), nameof(SpatialResources.Proj4))]
    public string Proj4 { set; get; }

    /// <summary>
    ///     Projection Esri definition string
    /// </summary>
    public string Esri { set; get; }

    public Location3D ConvertToWgs(double horizontalvalue, double verticalValue)
    {
        InitializeProjectionInfo();
        double[] coordinates = { horizontalvalue, verticalValue };
        var z = new double[1];

        // Reprojects in place: coordinates holds one x,y pair and z one height, and the 0, 1
        // arguments select only the first point.
        Reproject.ReprojectPoints(coordinates, z, projectionInfo, KnownCoordinateSystems.Geographic.World.WGS1984, 0, 1);
        return new Location3D(coordinates[1], coordinates[0], 0.0);
    }

    public double[] ConvertToPlannar(double horizontalvalue, double verticalValue)
    {
        InitializeProjectionInfo();
        double[] coordinates = { horizontalvalue, verticalValue };
        var z = new double[1];

        Reproject.ReprojectPoints(coordinates, z, KnownCoordinateSystems.Geographic.World.WGS1984,
                                  projectionInfo, 0,
                                  1);
        // The result is ordered vertical first, horizontal second, the reverse of the input order.
        return new[] { coordinates[1], coordinates[0] };
    }

    /// <summary>
    /// Builds the projection from its Esri definition, or else from its Proj4 string, on first use.
    /// </summary>
    private void InitializeProjectionInfo()
    {
        if (projectionInfo == null)
        {
            // Esri takes precedence over Proj4 when both are present. Unlike Proj4, Esri carries
            // no DataMember attribute.
            if (Esri != null)
            {
                projectionInfo = ProjectionInfo.FromEsriString(Esri);
            }
            else
            {
                projectionInfo = ProjectionInfo.FromProj4String(Proj4);
            }
        }
    }

    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);
        // Any parse exception becomes an InvalidInput error instead of propagating. Esri is not
        // checked here, even when it is the definition the conversions would use.
        try
        {
            ProjectionInfo.FromProj4String(Proj4);
        }
        catch
        {
            context.AddError(new ObjectValidationError(
                                   ObjectValidationErrorType.InvalidInput,
                                   SpatialResources.InvalidProj4String));
        }
    }

    public static readonly ProjectionSystem Wgs84 = new()
    {
        Proj4 = "+proj=longlat +ellps=WGS84 +datum=WGS84 +no_defs ",
        Name = "EPSG:4326",
        Code = "EPSG:4326"
    };
}
