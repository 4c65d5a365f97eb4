using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities;

/// <summary>
/// The rain threshold
/// </summary>
[DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
[LocalizableDisplayName(typeof(EntitiesResources), "RainThreshold")]
public class RainThreshold
{
    /// <summary>
    /// The duration
    /// </summary>
    [DataMember]
    [Required]
    [ConfigurationPersistable]
    [PositiveValue(false)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Duration))]
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// The threshold
    /// </summary>
    [DataMember]
    [Required]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Threshold))]
    public double Threshold { get; set; }

    /// <summary>
    /// Determine if the condition is verified
    /// </summary>
    /// <param name="serie">The serie</param>
    /// <param name="time">The time</param>
    public bool IsVerified(ScalarTimeSeries serie, DateTime time)
    {
        // Compute the accumulation over samples preceding the given date
        double accumulation = serie.GetDataSamples(time.Add(-Duration), time)
                                   .Where(e => e.IsValidAndNotMissing())
                                   .Sum(e => e.Value);
        // Strictly greater, so an accumulation equal to Threshold does not verify. Invalid or
        // missing samples are skipped. A window with none sums to 0 and verifies only for a
        // negative Threshold. For example, with Duration 1h and time 10:00 the window starts at
        // 09:00.
        return accumulation > Threshold;
    }
}
