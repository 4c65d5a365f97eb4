/*
 * Describes the pluviometer settings entity: a list of spatial data time series, a compute window
 * that defaults to 60 minutes, and a color scale held through an entity reference. Two validation
 * overloads guard the series list. One rejects repeated names. The other rejects two series that
 * share both input time series id and method type, and also applies the base rule that only one
 * such entity may exist.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx;

[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PluviometerSettings))]
[DataContract(Namespace = InfluxEntity.InfluxXmlNamespace)]
public class PluviometerSetting : InfluxSettingsEntity
{
    public PluviometerSetting()
    {
        ComputeWindow = TimeSpan.FromMinutes(60);
        // The reference is created up front so the ColorScale property can read and write through
        // it without a null check.
        ColorScaleReference = new EntityReference<ColorScale>();
    }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.SpatialTimeSeries))]
    public Collection<SpatialDataTimeSeries> SpatialDataTimeSeries { get; set; } = new Collection<SpatialDataTimeSeries>();

    #region PluviometerExtrapolation

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ComputeWindow))]
    [PositiveValue(false)]
    public TimeSpan ComputeWindow { get; set; }

    /// <summary>
    /// This private reference is what gets serialized, under the member name ColorScale. The public
    /// ColorScale property below is not a data member and only forwards to the reference's
    /// Instance.
    /// </summary>
    [DataMember(Name = "ColorScale")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ColorScale))]
    private EntityReference<ColorScale> ColorScaleReference { get; set; }

    public ColorScale? ColorScale
    {
        get => ColorScaleReference.Instance;
        set => ColorScaleReference.Instance = value;
    }
    #endregion

    protected override void OnValidate(IObjectValidationContext context)
    {
        base.OnValidate(context);

        // GroupBy compares names by equality, so two series both named A produce the error. Series
        // with null names also fall into one group and count as duplicates.
        if (SpatialDataTimeSeries.GroupBy(e => e.Name).Where(e => e.Count() > 1).Any())
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
                                                       
                                                       StringHelper.FormatCurrentUICulture(SystemResourcesUI.DuplicateSpatialDataTimeSeriesName, Name, Id)));
        }
    }

    /// <summary>
    /// This overload runs in the configuration-version context, and its base call adds the
    /// one-entity-per-type check.
    /// </summary>
    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        base.OnValidate(context);

        // The anonymous key pairs the input series id with the method type. Series with no input
        // time series share a null id, so two of them with the same method type are also
        // duplicates.
        if(SpatialDataTimeSeries.GroupBy(e => new { e.InputTimeSeries?.Id, e.MethodType })
                                .Where(e => e.Count() > 1).Count() > 0)
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error,
                                                       
                                                       StringHelper.FormatCurrentUICulture(SystemResourcesUI.DuplicateSpatialDataTimeSeries, Name, Id)));
        }
    }
}
