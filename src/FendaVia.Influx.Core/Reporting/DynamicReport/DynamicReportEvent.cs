using FendaVia.Em2s;
using FendaVia.Em2s.Connectors;
using FendaVia.Influx.Events;
using FendaVia.Influx.Execution;
using System;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Reporting.DynamicReport;

/// <summary>
/// Represents an entity from an event type data source to be used from a dynamic report
/// </summary>
[ExcludeFromCodeCoverage]
public class DynamicReportEvent
{
    /// <summary>
    /// Creates a new <see cref="DynamicReportEvent"/> from the given event and its parent entity
    /// </summary>
    public DynamicReportEvent(EventWithParentEntity eventWithEntity, ITimeService timeService, IQuantityService quantityService)
    {
        // Null for an unknown definition id: the definition name then stays null and the
        // quantification is kept unscaled.
        var definition = EventDefinition.TryGet(eventWithEntity.Event.DefinitionId);

        EntityName = eventWithEntity.Entity.Name;
        EntityPath = eventWithEntity.Entity.GetFullName();
        Status = EventStatus.FromId(eventWithEntity.Event.StatusId).ToString();

        // Times are converted to local time here, so report columns need no further conversion.
        StartTime = timeService.ConvertTimeToLocal(eventWithEntity.Event.StartTime);
        EndTime = timeService.ConvertTimeToLocal(eventWithEntity.Event.EndTime);
        Severity = eventWithEntity.Event.Severity.ToString();
        var quantification = eventWithEntity.Event.Quantification;

        if (definition != null)
        {
            Definition = definition.Name;

            // Scaling to the display unit happens only when the definition names a quantification
            // unit; otherwise the stored value is shown.
            if (definition.QuantificationUnit.HasValue)
            {
                var quantity = quantityService.GetQuantity(definition.QuantificationUnit.Value);
                quantification = quantity.ScaleToDisplayUnit(eventWithEntity.Event.Quantification);
            }
        }

        Quantification = quantification;
    }

    /// <summary>
    /// Gets or sets the name of the event definition
    /// </summary>
    public string? Definition { get; set; }

    /// <summary>
    /// Gets or sets the name of the entity
    /// </summary>
    public string? EntityName { get; set; }

    /// <summary>
    /// Gets or sets the full name of the entity
    /// </summary>
    public string? EntityPath { get; set; }

    /// <summary>
    /// Gets or sets the status of the event
    /// </summary>
    public string? Status { get; set; }

    /// <summary>
    /// Gets or sets the severity of the event
    /// </summary>
    public string? Severity { get; set; }

    /// <summary>
    /// Gets or sets the start time of the event in local time
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Gets or sets the end time of the event in local time
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// Gets or sets the quantification of the event
    /// </summary>
    public double Quantification { get; set; }

}
