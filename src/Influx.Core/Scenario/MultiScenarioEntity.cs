using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Scenario
{
    /// <summary>
    /// A scenario of the multi-scenario comparison: the simulations that belong to it name it by its id
    /// (<c>IInfluxSimulation.MultiScenarioIds</c>).
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(FendaVia.Influx.Entities.EntitiesResources), "InfluxScenario")]
    public class MultiScenarioEntity : InfluxEntity
    {
    }
}
