using System;
using System.Threading.Tasks;

using FendaVia.Influx.Execution;

using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// A type of <see cref="DataSource"/> that query scalar data dwrvice
    /// </summary>
    public abstract class ScalarDataSource
        : DataSource, ISimulationDataSource
    {
        [System.Runtime.Serialization.DataMember]
        public String DisplayName { get; set; }

        /// <summary>
        /// The same "__simulationID" name is set for Newtonsoft.Json, System.Text.Json and data
        /// contract serialization. Change all three together or the formats stop agreeing.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("__simulationID")]
        [System.Text.Json.Serialization.JsonPropertyName("__simulationID")]
        [System.Runtime.Serialization.DataMember(Name = "__simulationID")]
        public Int32? SimulationId { get; set; }

        /// <summary>
        /// Asynchronously returns a scalar value from this data source
        /// </summary>
        /// <param name="context">The <see cref="IInfluxDataSourceContext"/></param>
        /// <param name="query">The <see cref="WebInstantDataQuery "/></param>
        /// <returns>The <see cref="ClientDoubleDataSampleResult"/></returns>
        public abstract Task<ClientDoubleDataSampleResult> GetDataAsync(IInfluxDataSourceContext context, WebInstantDataQuery query);
        /// <summary>
        /// Asynchronously returns scalar values from this data source
        /// </summary>
        /// <param name="context">The <see cref="IInfluxDataSourceContext"/></param>
        /// <param name="query">The <see cref="WebDataSamplesQuery "/></param>
        /// <returns>The <see cref="ClientDoubleDataSampleResult"/></returns>
        public abstract Task<ClientDoubleDataSampleResult> GetDataAsync(IInfluxDataSourceContext context, WebDataSamplesQuery query);
    }
}
