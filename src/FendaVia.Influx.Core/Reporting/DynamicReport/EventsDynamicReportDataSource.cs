using FendaVia.Em2s;
using FendaVia.Influx.Events;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.Reporting.Dynamic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Reporting.DynamicReport;

/// <summary>
/// Dynamic report data source of the events: the events of the report's entity (or of another area) and of the
/// entities under it, over the report period, those the user may see.
/// </summary>
public class EventsDynamicReportDataSource
{
    private readonly DynamicReportGenerationParameters parameters;
    private readonly IEventsService eventsService;
    private readonly ITimeService timeService;
    private readonly IQuantityService quantityService;

    public EventsDynamicReportDataSource(FendaVia.Em2s.IServiceProvider serviceProvider, DynamicReportGenerationParameters parameters)
    {
        ValidationHelper.IsNotNull(serviceProvider);
        ValidationHelper.IsNotNull(parameters);
        ValidationHelper.IsNotNull(parameters.Period);
        ValidationHelper.IsNotNull(parameters.EntityNode);

        this.parameters = parameters;
        this.eventsService = serviceProvider.GetService<IEventsService>();
        this.timeService = serviceProvider.GetService<ITimeService>();
        this.quantityService = serviceProvider.GetService<IQuantityService>();
        this.AreaIdValue = Guid.Empty;
    }

    /// <summary>Gets or sets the entity whose events are read (none: the report's entity).</summary>
    public Guid AreaIdValue { get; set; }

    /// <summary>
    /// Fluent setter for report expressions; Guid.Parse throws FormatException on text that is not
    /// a GUID.
    /// </summary>
    public EventsDynamicReportDataSource AreaId(string areaId)
    {
        this.AreaIdValue = Guid.Parse(areaId);
        return this;
    }

    /// <summary>
    /// Gets the events that overlap the report period, latest first.
    /// </summary>
    public IEnumerable<DynamicReportEvent> Get()
    {
        // Guid.Empty stands for no override and selects the report's entity.
        Guid entityId = AreaIdValue != Guid.Empty ? AreaIdValue : this.parameters.EntityNode.Id;
        var query = new EventQuery
        {
            StartTime = this.parameters.Period.StartTime,
            EndTime = this.parameters.Period.EndTime
        };

        // Blocks until the events are read, since the report reads synchronously.
        EventWithParentEntity[] events = AsyncHelper.RunSynchronously(() => this.eventsService.GetEventsAsync(query, entityId));

        // The override lasts for one call only: it is reset before returning, so the next Get
        // reads the report's entity again unless AreaId is called again.
        this.AreaIdValue = Guid.Empty;
        return events
            .OrderByDescending(e => e.Event.StartTime)
            .Select(e => new DynamicReportEvent(e, this.timeService, this.quantityService))
            .ToList();
    }
}
