// Stand-in for the Em2s platform's workspace web API (Lordetro.Em2s.Application.Web.API.Workspace):
// analytic views (a chart configuration shown over a period, under a hierarchy node) and the service
// that keeps them (in memory).
using System.Collections.Concurrent;
using System.Text.Json;

namespace Lordetro.Em2s.Application.Web.API.Workspace
{
    /// <summary>How the views of a workspace are laid out.</summary>
    public enum Layout
    {
        SingleView = 0,
        TwoViewsHorizontal = 1,
        TwoViewsVertical = 2,
        FourViews = 3,
    }

    /// <summary>The period an analytic view shows.</summary>
    public abstract class AnalyticViewPeriod
    {
    }

    /// <summary>A fixed period.</summary>
    public sealed class AnalyticViewStaticPeriod : AnalyticViewPeriod
    {
        public DateTimeOffset Start { get; set; }

        public DateTimeOffset End { get; set; }
    }

    /// <summary>A period relative to now (e.g. "Last24Hours").</summary>
    public sealed class AnalyticViewRelativePeriod : AnalyticViewPeriod
    {
        public string RelativePeriod { get; set; }
    }

    /// <summary>A saved chart of the workspace.</summary>
    public sealed class AnalyticView
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public JsonElement ChartConfiguration { get; set; }

        /// <summary>The user owning a private view (empty for shared views).</summary>
        public string Owner { get; set; }

        public bool IsPublic { get; set; }

        public Guid HierarchyNodeId { get; set; }

        public Layout LayoutTypeView { get; set; }

        public AnalyticViewPeriod Period { get; set; }
    }

    /// <summary>Keeps the analytic views.</summary>
    public interface IAnalyticViewService
    {
        Task SaveAsync(AnalyticView analyticView, CancellationToken cancellationToken = default);

        Task<AnalyticView> GetAsync(Guid id, CancellationToken cancellationToken = default);

        Task<IReadOnlyList<AnalyticView>> GetAllAsync(Guid? hierarchyNodeId = null, CancellationToken cancellationToken = default);

        Task<bool> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    }

    public sealed class InMemoryAnalyticViewService : IAnalyticViewService
    {
        private readonly ConcurrentDictionary<Guid, AnalyticView> views = new ConcurrentDictionary<Guid, AnalyticView>();

        public Task SaveAsync(AnalyticView analyticView, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(analyticView);
            if (string.IsNullOrWhiteSpace(analyticView.Name))
            {
                throw new ArgumentException("An analytic view needs a name.", nameof(analyticView));
            }
            if (analyticView.Id == Guid.Empty)
            {
                analyticView.Id = Guid.NewGuid();
            }
            views[analyticView.Id] = analyticView;
            return Task.CompletedTask;
        }

        public Task<AnalyticView> GetAsync(Guid id, CancellationToken cancellationToken = default)
            => Task.FromResult(views.TryGetValue(id, out var view) ? view : null);

        public Task<IReadOnlyList<AnalyticView>> GetAllAsync(Guid? hierarchyNodeId = null, CancellationToken cancellationToken = default)
            => Task.FromResult<IReadOnlyList<AnalyticView>>(views.Values.Where(v => hierarchyNodeId == null || v.HierarchyNodeId == hierarchyNodeId).OrderBy(v => v.Name).ToList());

        public Task<bool> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
            => Task.FromResult(views.TryRemove(id, out _));
    }
}
