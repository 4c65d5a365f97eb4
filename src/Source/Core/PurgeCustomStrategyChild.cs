/*
 * A named set of purge settings, with one PurgeStrategyItem for scalar data, one for spatial data,
 * and the models it applies to. By default, scalar purging is disabled with 3650-day retentions.
 * Spatial purging is enabled, keeping observed data for 365 days and forecasts for 60 days. The
 * model list is persisted through a private EntityCollection exposed as a plain list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx;

[DataContract(Name = "PurgeCustomStrategyChild", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PurgeCustomStrategy))]
public class PurgeCustomStrategyChild
{
    #region con/destructor

    public PurgeCustomStrategyChild()
    {
        // An empty string rather than null, so a new instance always has a usable name.
        Name = string.Empty;
        ScalarData = new PurgeStrategyItem()
        {
            EnableObservedPurge = false,
            ObservedRetention = TimeSpan.FromDays(3650), // Dix ans
            EnableForecastPurge = false,
            ForecastRetention = TimeSpan.FromDays(3650), // Dix ans
        };
        SpatialData = new PurgeStrategyItem()
        {
            EnableObservedPurge = true,
            ObservedRetention = TimeSpan.FromDays(365), // Un an
            EnableForecastPurge = true,
            ForecastRetention = TimeSpan.FromDays(60) // 2 mois
        };
        ApplicableModelsCollection = new EntityCollection<Model>();
    }

    #endregion con/destructor

    #region Properties

    [DataMember]
    [ConfigurationPersistable(IsVersioned = false)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Name))]
    public string Name { get; set; }

    #region ScalarData

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PurgeStrategyScalarData))]
    public PurgeStrategyItem ScalarData { get; set; }

    #endregion ScalarData
    #region SpatialData

    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PurgeStrategySpatialData))]
    public PurgeStrategyItem SpatialData { get; set; }
    #endregion SpatialData

    #region Models

    /// <summary>
    /// There is no setter: models are added or removed through the returned list, and only the
    /// underlying EntityCollection is serialised, under the name "ApplicableModels".
    /// </summary>
    public IList<Model> ApplicableModels
    {
        get => ApplicableModelsCollection.Collection;
    }

    [DataMember(Name = "ApplicableModels")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PurgeCustomStrategyApplicableModels))]
    private EntityCollection<Model> ApplicableModelsCollection { get; set; }

    #endregion Models
    #endregion Properties

}
