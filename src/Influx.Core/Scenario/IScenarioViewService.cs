using System.Threading;
using System.Threading.Tasks;
using FendaVia.Influx.Client;

// ReSharper disable once CheckNamespace
namespace FendaVia.Influx.Scenario
{
    /// <summary>
    ///     Service capable of providing view adaptation according to scenarios.
    /// </summary>
    public interface IScenarioViewService
    {
        /// <summary>
        ///     Adapts the current data according to simulation id.
        /// </summary>
        /// <param name="entityDetails"></param>
        /// <param name="simulationIds"></param>
        /// <param name="cancellationToken"></param>
        Task AdaptEntityDetailsAsync(EntityDetails entityDetails, int[] simulationIds,
                                     CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Adapts the current layer content according to simulation ids.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="simulationIds"></param>
        /// <param name="cancellationToken"></param>
        Task<string> AdaptContentAsync(string content, int[] simulationIds,
                                       CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        ///     Get the DashboardScenarioConfiguraiton from a dashboard
        /// </summary>
        /// <param name="content"> Dashboard content.</param>
        /// <returns> the DashboardScenarioConfiguraiton</returns>
        DashboardScenarioConfiguration GetDashboardScenarioConfiguration(string content);
    }
}
