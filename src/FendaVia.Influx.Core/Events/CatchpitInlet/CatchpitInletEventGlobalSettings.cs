/*
 * Data-contract settings for catchpit inlet events whose constructor supplies the defaults. These
 * are one-day minimal detection and auto-close durations and two clogging thresholds, Critical
 * above 0.7 and Warning above 0.3. Only CloggingThresholds is declared here; the durations and the
 * enable flag read by CatchpitInletEvent come from the base class.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Events.CatchpitInlet;

/// <summary>
/// Global settings for catchpit inlet event.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.CatchpitEventGlobalSettings))]
public class CatchpitInletEventGlobalSettings : EventGlobalSettingsBase
{
    /// <summary>
    /// Constructor
    /// </summary>
    public CatchpitInletEventGlobalSettings()
    {
        // Both durations are applied to each registered instant method as its minimal detection
        // and close durations.
        MinimalDetectionDuration = TimeSpan.FromDays(1);
        AutoCloseDuration = TimeSpan.FromDays(1);
        // Critical precedes Warning, and detection takes the first matching threshold, so a value
        // above 0.7 is reported as Critical rather than Warning.
        CloggingThresholds = new Collection<SensorThreshold>
        {
            GenerateThreshold(EventsResourcesUI.CriticalClogging, new Collection<ConfigurationCondition>
            {
                new ConfigurationConditionGreater
                {
                    Threshold = 0.7
                }
            }, ThresholdLevel.Critical),
            GenerateThreshold(EventsResourcesUI.WarningClogging, new Collection<ConfigurationCondition>
            {
                new ConfigurationConditionGreater
                {
                    Threshold = 0.3
                }
            }, ThresholdLevel.Warning)
        };
    }

    /// <summary>
    /// Clogging Thresholds
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.CloggingThresholds))]
    public Collection<SensorThreshold> CloggingThresholds { get; set; }
    
    /// <summary>
    /// Each generated threshold has GenerateEvent set, which detection requires, and shows its name
    /// as an annotation.
    /// </summary>
    private SensorThreshold GenerateThreshold(string thresholdName, Collection<ConfigurationCondition> conditions, ThresholdLevel thresholdLevel)
    {
        return new SensorThreshold
        {
            GenerateEvent = true,
            DisplayNameAsAnnotation = true,
            Conditions = conditions,
            Level = thresholdLevel,
            Name = thresholdName
        };
    }
}
