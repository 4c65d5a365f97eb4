/*
 * Serves the table of values for one named indicator. GetDataAsync gets the indicator manager and
 * the table converter from the context, fetches the indicator's table for the queried entity,
 * query time and snapshot time, and converts it for the client. Both calls run inside a
 * query-options scope chosen from the inherited SimulationId. The indicator name is saved as the
 * "Indicator" XML attribute, written and read after the base class handles its own configuration.
 */
using FendaVia.Influx.DataSources.AreaDataSources;
using System;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Indicators;
using FendaVia.Influx.Reporting;
using FendaVia.Influx.Simulation;

namespace FendaVia.Influx.Client
{
    public class TableIndicatorDataSource : TableDataSource
    {
        public TableIndicatorDataSource()
        {
        }

        /// <summary>
        /// Keeps only the indicator's name, so the source can be serialized and the indicator
        /// looked up again by name.
        /// </summary>
        public TableIndicatorDataSource(TableIndicator indicator)
        {
            IndicatorIdentifier = indicator.Name;
        }

        public string IndicatorIdentifier { get; set; }

        public override async Task<ClientTableValues> GetDataAsync(IInfluxDataSourceContext context, WebDataQuery<TableDataSource> query)
        {
            // The scope is held until the converted table is returned, so both awaited calls run
            // under the simulation or scenario options.
            using (context.ChangeAsyncQueryOptionsScopeUsingSimulationOrScenario(SimulationId))
            {
                IIndicatorManager indicatorManager = context.GetService<IIndicatorManager>();
                ClientTableValueConverter converter = context.GetService<ClientTableValueConverter>();
                // Reading query.EntityId.Value throws if the query carries no entity id.
                return await converter.ConvertAsync(await indicatorManager.GetTableDataIndicatorAsync(IndicatorIdentifier, query.EntityId.Value, query.TimeContext.QueryTime, query.TimeContext.SnapshotTime));
            }
        }

        protected override void SerializeConfiguration(System.Xml.Linq.XElement configuration)
        {
            base.SerializeConfiguration(configuration);
            configuration.AddAttribute("Indicator", this.IndicatorIdentifier);
        }

        protected override void DeserializeConfiguration(System.Xml.Linq.XElement configuration)
        {
            base.DeserializeConfiguration(configuration);
            // Casting the attribute to string gives null when the attribute is absent, which
            // leaves the identifier null.
            this.IndicatorIdentifier = (string)configuration.Attribute("Indicator");
        }
    }
}
