/*
 * A threshold condition whose threshold comes from a scalar time series instead of a fixed number;
 * the series is persisted through a private reference and exposed by a public wrapper.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities;

/// <summary>
/// VariableConfigurationCondition
/// </summary>
[DataContract(Namespace = WellKnownNames.EntitiesXmlNamespace)]
[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.VariableConfigurationCondition))]
public abstract class VariableConfigurationCondition : ThresholdConfigurationCondition
{
    /// <summary>
    /// Serialized under the public property's name. It is initialized so the wrapper's getter and
    /// setter always have a reference object to use.
    /// </summary>
    [DataMember(Name = nameof(ThresholdTimeSeries))]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ThresholdTimeSeries))]
    private ScalarTimeSeriesReference ThresholdTimeSeriesReference { get; set; } = new();

    /// <summary>
    /// Gets or sets the threshold time series.
    /// </summary>
    /// <value>
    /// The threshold time series.
    /// </value>
    public ScalarTimeSeries ThresholdTimeSeries
    {
        // Both accessors go through the reference's Instance, so setting the series changes what
        // is persisted.
        get => ThresholdTimeSeriesReference.Instance;
        set => ThresholdTimeSeriesReference.Instance = value;
    }
}
