using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.SpecializedRepositories;
using System;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Reporting.DynamicReport;

/// <summary>
/// Represents an entity from an rain event data source to be used from a dynamic report
/// </summary>
[ExcludeFromCodeCoverage]
public class DynamicReportRainEvent
{
    /// <summary>
    /// Creates a new <see cref="DynamicReportRainEvent"/> from the given rain event and area name
    /// </summary>
    public DynamicReportRainEvent(RainEvent rainEvent, ITimeService timeService, IQuantityService quantityService, string areaName)
    {
        // Both quantities are resolved before any value is read. ScaleToDisplayUnit turns the
        // stored accumulation and intensity into the units the report shows.
        var accumulationQuantity = quantityService.GetQuantity(StandardQuantities.Precipitation);
        var intensityQuantity = quantityService.GetQuantity(StandardQuantities.PrecipitationIntensity);

        StartTime = timeService.ConvertTimeToLocal(rainEvent.StartTime);
        // EndTime stays null for an event with no end. Only a present value is converted to local
        // time.
        EndTime = rainEvent.EndTime.HasValue ? timeService.ConvertTimeToLocal(rainEvent.EndTime.Value) : rainEvent.EndTime;

        // Accumulation and Intensity stay null when the event has no value, so a missing number is
        // never scaled.
        if(rainEvent.Accumulation != null)
        {
            Accumulation = accumulationQuantity.ScaleToDisplayUnit(rainEvent.Accumulation.Value);
        }

        if (rainEvent.Intensity != null)
        {
            Intensity = intensityQuantity.ScaleToDisplayUnit(rainEvent.Intensity.Value);
        }

        // These are copied as they are, with no unit or time-zone conversion.
        ReturnPeriod = rainEvent.ReturnPeriod;
        DryPeriod = rainEvent.DryPeriod;
        Duration = rainEvent.Duration;
        Area = areaName;
    }

    /// <summary>
    /// Gets or sets the start time of the event in local time
    /// </summary>
    public DateTime StartTime { get; set; }
    /// <summary>
    /// Gets or sets the name of the area 
    /// </summary>
    public string? Area { get; set; }

    /// <summary>
    /// Gets or sets the end time of the event in local time
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// Gets or sets the total duration of the event
    /// </summary>
    public TimeSpan? Duration { get; set; }

    /// <summary>
    /// Gets or sets the time having passed since the previous event
    /// </summary>
    public TimeSpan? DryPeriod { get; set; }

    /// <summary>
    /// Gets or sets the accumulation of the event
    /// </summary>
    public double? Accumulation { get; set; }

    /// <summary>
    /// Gets or sets the intensity of the event
    /// </summary>
    public double? Intensity { get; set; }


    /// <summary>
    /// Gets or sets the return period of the event
    /// </summary>
    public ReturnPeriod ReturnPeriod { get; set; }

}
