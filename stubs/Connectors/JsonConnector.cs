// Stand-in for the Em2s application's JSON data connector (Lordetro.Em2s.Application.DataConnectors.Json):
// acquires the samples of its series from JSON files, one per series ({Directory}/{FileName}, a JSON array
// of { time, value, isValid, isMissing }), keeping those of the acquisition interval.
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Connectors.Em2sWebApi;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace Lordetro.Em2s.Application.DataConnectors.Json
{
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class JsonDataConnector : DataConnector
    {
        /// <summary>The directory of the JSON files.</summary>
        [DataMember]
        [ConfigurationPersistable]
        public string Directory { get; set; }

        protected override async Task<int> AcquireTimeSeriesAsync(IExecutionContext context, DataConnectorAcquisitionTimeSeriesOptions timeSeries, DataConnectorAcquisitionOptions options)
        {
            if (timeSeries.Source is not JsonDataConnectorSource source || string.IsNullOrWhiteSpace(source.FileName))
            {
                throw new InvalidOperationException($"The series '{timeSeries.TimeSeries.Name}' has no JSON file name.");
            }
            string path = System.IO.Path.Combine(Directory ?? string.Empty, source.FileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"The JSON file of '{timeSeries.TimeSeries.Name}' was not found.", path);
            }

            string json = await File.ReadAllTextAsync(path, options.CancellationToken).ConfigureAwait(false);
            // The JSON reading is the Em2s web API connector's (times in UTC, no offset).
            var reader = new Em2sWebApiDataConnector();
            var samples = reader.ParseDataSamples(json)
                .Where(s => (!options.StartTime.HasValue || s.Time > options.StartTime.Value) && s.Time <= options.EndTime)
                .ToList();
            return await SaveAcquiredDataSamplesAsync(timeSeries.TimeSeries, samples, options).ConfigureAwait(false);
        }
    }

    /// <summary>The source of a series fed by a JSON data connector: which connector, which file.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class JsonDataConnectorSource : TimeSeriesSource<double>, IDataConnectorTimeSeriesSource
    {
        [DataMember(Name = "DataConnector")]
        private EntityReference<JsonDataConnector> connectorReference = new EntityReference<JsonDataConnector>();

        [ConfigurationPersistable]
        public JsonDataConnector Connector
        {
            get => (connectorReference ??= new EntityReference<JsonDataConnector>()).Instance;
            set => (connectorReference ??= new EntityReference<JsonDataConnector>()).Instance = value;
        }

        [DataMember]
        [ConfigurationPersistable]
        public string FileName { get; set; }

        DataConnector IDataConnectorTimeSeriesSource.DataConnector => Connector;

        public DateTime? TimeOfLastReceivedValue => TimeSeries?.LastDataSampleTime;
    }
}
