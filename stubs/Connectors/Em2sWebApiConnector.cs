// Stand-in for the Em2s platform's Em2s web API data connector (FendaVia.Em2s.Connectors.Em2sWebApi):
// acquires the samples of its series from another Em2s application's web API over HTTP
// (GET {BaseAddress}/api/timeseries/{remote id}/datasamples?startTime=...&endTime=..., a JSON array of
// { time, value, isValid, isMissing }), shifted by the configured time offset, and saves them.
using System.Globalization;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text.Json;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Connectors.Em2sWebApi
{
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class Em2sWebApiDataConnector : DataConnector
    {
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };

        /// <summary>The address of the remote Em2s application (e.g. https://host/em2s).</summary>
        [DataMember]
        [ConfigurationPersistable]
        public string BaseAddress { get; set; }

        /// <summary>Time zone of the remote times that carry no offset (Windows or IANA id; UTC when empty).</summary>
        [DataMember(EmitDefaultValue = false)]
        [ConfigurationPersistable]
        public string SystemTimeZone { get; set; }

        /// <summary>Added to the remote sample times.</summary>
        [DataMember]
        [ConfigurationPersistable]
        public TimeSpan TimeOffset { get; set; }

        /// <summary>The connector warns when a series has no sample that recent.</summary>
        [DataMember]
        [ConfigurationPersistable]
        public TimeSpan WarningPeriodMissingData { get; set; }

        protected override async Task<int> AcquireTimeSeriesAsync(IExecutionContext context, DataConnectorAcquisitionTimeSeriesOptions timeSeries, DataConnectorAcquisitionOptions options)
        {
            if (string.IsNullOrWhiteSpace(BaseAddress))
            {
                throw new InvalidOperationException($"The connector '{Name}' has no base address.");
            }
            if (timeSeries.Source is not Em2sWebApiDataConnectorSource source || string.IsNullOrWhiteSpace(source.RemoteTimeSeriesId))
            {
                throw new InvalidOperationException($"The series '{timeSeries.TimeSeries.Name}' has no remote series identifier.");
            }

            DateTime start = (options.StartTime ?? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc)) - TimeOffset;
            DateTime end = options.EndTime - TimeOffset;
            string uri = $"{BaseAddress.TrimEnd('/')}/api/timeseries/{Uri.EscapeDataString(source.RemoteTimeSeriesId)}/datasamples"
                + $"?startTime={Uri.EscapeDataString(start.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture))}"
                + $"&endTime={Uri.EscapeDataString(end.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture))}";

            using HttpResponseMessage response = await HttpClient.GetAsync(uri, options.CancellationToken).ConfigureAwait(false);
            string body = await response.Content.ReadAsStringAsync(options.CancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"GET {uri} answered {(int)response.StatusCode}: {body}");
            }

            List<DataSample<double>> samples = ParseDataSamples(body);
            int saved = await SaveAcquiredDataSamplesAsync(timeSeries.TimeSeries, samples, options).ConfigureAwait(false);

            if (WarningPeriodMissingData > TimeSpan.Zero && (samples.Count == 0 || samples.Max(s => s.Time) < options.EndTime - WarningPeriodMissingData))
            {
                throw new InvalidOperationException($"No data for '{timeSeries.TimeSeries.Name}' since {WarningPeriodMissingData}.");
            }
            return saved;
        }

        /// <summary>Reads the samples of a JSON array of { time, value, isValid, isMissing }.</summary>
        public List<DataSample<double>> ParseDataSamples(string json)
        {
            var result = new List<DataSample<double>>();
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement items = document.RootElement;
            if (items.ValueKind == JsonValueKind.Object && items.TryGetProperty("dataSamples", out JsonElement inner))
            {
                items = inner;
            }
            foreach (JsonElement item in items.EnumerateArray())
            {
                DateTime time = ToUtc(GetProperty(item, "time").GetString()) + TimeOffset;
                bool isValid = !TryGetProperty(item, "isValid", out JsonElement valid) || valid.ValueKind != JsonValueKind.False;
                bool isMissing = TryGetProperty(item, "isMissing", out JsonElement missing) && missing.ValueKind == JsonValueKind.True;
                if (!TryGetProperty(item, "value", out JsonElement value) || value.ValueKind == JsonValueKind.Null)
                {
                    isMissing = true;
                }
                result.Add(isMissing
                    ? DataSample<double>.CreateMissing(time)
                    : new DataSample<double>(time, value.GetDouble(), isValid));
            }
            return result;
        }

        private DateTime ToUtc(string text)
        {
            DateTimeOffset parsed = DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            bool hasOffset = text.EndsWith("Z", StringComparison.OrdinalIgnoreCase) || text.LastIndexOfAny(new[] { '+', '-' }) > 10;
            if (!hasOffset && !string.IsNullOrWhiteSpace(SystemTimeZone))
            {
                var zone = TimeZoneInfo.FindSystemTimeZoneById(SystemTimeZone);
                return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(parsed.DateTime, DateTimeKind.Unspecified), zone);
            }
            return parsed.UtcDateTime;
        }

        private static JsonElement GetProperty(JsonElement item, string name)
            => TryGetProperty(item, name, out JsonElement value) ? value : throw new FormatException($"A data sample has no '{name}'.");

        private static bool TryGetProperty(JsonElement item, string name, out JsonElement value)
        {
            foreach (JsonProperty property in item.EnumerateObject())
            {
                if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    value = property.Value;
                    return true;
                }
            }
            value = default;
            return false;
        }
    }

    /// <summary>The source of a series fed by an Em2s web API connector: which connector, which remote series.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class Em2sWebApiDataConnectorSource : TimeSeriesSource<double>, IDataConnectorTimeSeriesSource
    {
        [DataMember(Name = "DataConnector")]
        private EntityReference<Em2sWebApiDataConnector> connectorReference = new EntityReference<Em2sWebApiDataConnector>();

        [ConfigurationPersistable]
        public Em2sWebApiDataConnector Connector
        {
            get => (connectorReference ??= new EntityReference<Em2sWebApiDataConnector>()).Instance;
            set => (connectorReference ??= new EntityReference<Em2sWebApiDataConnector>()).Instance = value;
        }

        /// <summary>The identifier of the series in the remote application.</summary>
        [DataMember]
        [ConfigurationPersistable]
        public string RemoteTimeSeriesId { get; set; }

        DataConnector IDataConnectorTimeSeriesSource.DataConnector => Connector;

        public DateTime? TimeOfLastReceivedValue => TimeSeries?.LastDataSampleTime;
    }
}
