using System.Threading.Tasks;
using FendaVia.Influx.Client;

// ReSharper disable once CheckNamespace
namespace FendaVia.Influx.Scenario
{
    /// <summary>
    ///     Defines an object that is able to adapt info according to multiple scenarios in the view content.
    /// </summary>
    public interface IMultiScenarioViewContentAdapter
    {
        /// <summary>
        /// Takes simulations, whereas IScenarioViewService takes ids; returns the adapted content
        /// as a new string.
        /// </summary>
        Task<string> AdaptViewContentAsync(string content, IInfluxSimulation[] simulations);
        Task AdaptEntityDetailsAsync(UIElement element, IInfluxSimulation[] simulations);
    }
}
