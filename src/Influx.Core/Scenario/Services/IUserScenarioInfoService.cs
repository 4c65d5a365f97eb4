/*
 * Declares an asynchronous lookup of the user scenario information for one simulation, given its
 * integer id.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FendaVia.Influx.Simulation;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Scenario.Services
{
    public interface IUserScenarioInfoService
    {
        Task<IUserScenarioInfo> GetUserScenarioInfoAsync(int simulationId);
    }
}
