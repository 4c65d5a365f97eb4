/*
 * Abstract base for sources that deliver table values to the client asynchronously, carrying an
 * optional simulation id serialized as "__simulationID" by Newtonsoft, System.Text.Json and
 * data-contract serializers alike.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Simulation;

namespace FendaVia.Influx.Client
{
    public abstract class TableDataSource : DataSource, ISimulationDataSource
    {
        public TableDataSource()
        {
        }

        public abstract Task<ClientTableValues> GetDataAsync(IInfluxDataSourceContext context, WebDataQuery<TableDataSource> query);

        [JsonProperty("__simulationID")]
        [JsonPropertyName("__simulationID")]
        [DataMember(Name = "__simulationID")]
        public int? SimulationId { get; set; }
    }
}
