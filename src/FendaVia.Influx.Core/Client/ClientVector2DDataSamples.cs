/*
 * Bundles a series summary with its vector samples for the client. The samples are copied into an
 * array at construction, so a lazy query is run once, right here.
 */
namespace FendaVia.Influx.Client
{
    using System.Linq;
    using System.Collections.Generic;

    public class ClientVector2DDataSampleResult
    {
        public ClientVector2DDataSampleResult(ClientTimeSeriesInformation timeSeriesInformation, IEnumerable<ClientVector2DDataSample> dataSamples)
        {
            this.TimeSeriesInformation = timeSeriesInformation;
            this.Data = dataSamples.ToArray();
        }

        public ClientTimeSeriesInformation TimeSeriesInformation { get; private set; }

        public ClientVector2DDataSample[] Data { get; private set; }
    }
}
