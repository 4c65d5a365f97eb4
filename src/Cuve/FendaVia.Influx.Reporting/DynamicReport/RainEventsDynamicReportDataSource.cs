/*
 * Gives dynamic reports rain events for one hierarchy entity over the report period. It can
 * optionally add the events of that entity's descendant rain areas, each labelled with the name of
 * the node it came from. The repository, hierarchy, time and quantity services are resolved once,
 * in the constructor. AreaId and WithChildren set state that Get reads and then resets.
 * GetRainEventsData and GetRainEventsWithChildrenData are shortcuts that fix the children flag
 * before calling Get.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Influx.Hierarchies;
using FendaVia.Influx.Execution;
using FendaVia.Influx.SpecializedRepositories;
using Lordetro.Em2s.Application.Reporting.Dynamic;

using IServiceProvider = FendaVia.Em2s.IServiceProvider;
using IHierarchyService = FendaVia.Influx.Hierarchies.IHierarchyService;
using HierarchyNodeView = FendaVia.Influx.Hierarchies.HierarchyNodeView;

namespace FendaVia.Influx.Reporting.DynamicReport;

public class RainEventsDynamicReportDataSource
{
    private readonly DynamicReportGenerationParameters parameters;
    private readonly IRainEventRepository rainEventRepository;
    private readonly IHierarchyService hierarchyService;
    private readonly ITimeService timeService;
    private readonly IQuantityService quantityService;

    public RainEventsDynamicReportDataSource(DynamicReportGenerationParameters parameters, IServiceProvider serviceProvider)
    {
        // Get dereferences Period and EntityNode, so missing values are rejected here rather than
        // at query time.
        ValidationHelper.IsNotNull(serviceProvider);
        ValidationHelper.IsNotNull(parameters);
        ValidationHelper.IsNotNull(parameters.Period);
        ValidationHelper.IsNotNull(parameters.EntityNode);
        
        this.parameters = parameters;
        this.rainEventRepository = serviceProvider.GetService<IRainEventRepository>();
        this.hierarchyService = serviceProvider.GetService<IHierarchyService>();
        this.timeService = serviceProvider.GetService<ITimeService>();
        this.quantityService = serviceProvider.GetService<IQuantityService>();
        this.IncludeChildren = false;
        this.AreaIdValue = Guid.Empty;

    }
    
    /// <summary>
    /// Guid.Empty means the report's entity node is used.
    /// </summary>
    public Guid AreaIdValue { get; set; }
    /// <summary>
    /// False by default. Set by WithChildren and cleared after each Get.
    /// </summary>
    public bool IncludeChildren { get; set; }

    public RainEventsDynamicReportDataSource AreaId(string areaId)
    {
        this.AreaIdValue = Guid.Parse(areaId);
        
        return this;
    }

    public RainEventsDynamicReportDataSource WithChildren()
    {
        IncludeChildren = true;

        return this;
    }

    public IEnumerable<DynamicReportRainEvent> Get()
    {
        // Example: with no AreaId call, the report node's id is queried. After AreaId("…"), the
        // parsed area replaces it.
        Guid entityId = AreaIdValue != Guid.Empty ? AreaIdValue : this.parameters.EntityNode.Id;

        IEnumerable<DynamicReportRainEvent> result = AsyncHelper.RunSynchronously(() => GetRainEventsDataAsync(
            IncludeChildren,
            entityId,
            this.parameters.Period.StartTime,
            this.parameters.Period.EndTime));

        // Resets only after the fetch succeeds, so settings do not carry into the next template
        // call.
        RestoreToDefaultValues();
        
        return result;
    }
    
    public IEnumerable<DynamicReportRainEvent> GetRainEventsWithChildrenData()
    {
        return WithChildren().Get();
    }
    
    /// <summary>
    /// Clears the flag so that an earlier WithChildren without a Get cannot leak in. Any AreaId
    /// already set still applies.
    /// </summary>
    public IEnumerable<DynamicReportRainEvent> GetRainEventsData()
    {
        IncludeChildren = false;
        return Get();
    }

    private async Task<IEnumerable<DynamicReportRainEvent>> GetRainEventsDataAsync(bool withChildren, Guid entityId, DateTime startTime, DateTime endTime)
    {
        List<DynamicReportRainEvent> events = new List<DynamicReportRainEvent>();

        RainEventQuery rainEventQuery = new RainEventQuery(entityId, startTime, endTime);
        // The parent node's name labels the parent's own events.
        HierarchyNodeView entityNode = this.hierarchyService.GetNode(StandardHierarchies.Default, entityId);
        
        events.AddRange(this.rainEventRepository.GetRainEvents(rainEventQuery).Select(e => new DynamicReportRainEvent(e, timeService, this.quantityService, entityNode.Name)));

        if(withChildren)
        {
            // Each descendant rain area the user has rights to gets its own query and its own node
            // name. Its events are appended after the parent's, in the order the descendants are
            // returned.
            this.hierarchyService.GetDescendantsUsingDefaultHierarchyAndRightsFilter<RainArea>(entityId)
                .ForEach(c =>
                {
                    HierarchyNodeView childNode = this.hierarchyService.GetNode(StandardHierarchies.Default, c.Id);
                    rainEventQuery = new RainEventQuery(c.Id, startTime, endTime);
                    events.AddRange(this.rainEventRepository.GetRainEvents(rainEventQuery).Select(e => new DynamicReportRainEvent(e, timeService, this.quantityService, childNode.Name)));
                });
        }
        
        return events;
    }
    
    private void RestoreToDefaultValues()
    {
        this.AreaIdValue = Guid.Empty;
        this.IncludeChildren = false;
    }

}
