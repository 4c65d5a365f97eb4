/*
 * Posts time-series outputs to a web API as JSON. Each scalar or spatial data sample is mapped to
 * a serializable PublicationDataSample carrying its time, forecast start, offset, arrival time and
 * validity. The list is wrapped with the series name and, for spatial series, an XML description
 * of the grid. InvokeApi then sends the UTF-8 body with an HMAC-SHA256 signature keyed by ApiKey.
 * Spatial values are first packed into a compact binary form, and transport errors are traced and
 * rethrown to the caller.
 */
using FendaVia.Influx.Client;

namespace FendaVia.Influx {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml.Linq;
    using Newtonsoft.Json;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.Diagnostics;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Spatial;

    [DataContract(Name="PublicationRepositoryWebApi", Namespace="http://schemas.fendavia.com/influx/1.0.0")]
    public class PublicationRepositoryWebApi {
        /// <summary>
        /// Shared by all instances; InvokeApi uses it only to record failures before rethrowing.
        /// </summary>
        private static readonly TraceSource traceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Wire form of one sample. TValue is double for scalar series and byte[] for spatial ones.
        /// </summary>
        [DataContract(Name= "PublicationWebApi", Namespace="http://schemas.fendavia.com/influx/1.0.0")]
        [DebuggerDisplay("{Time} = {Value} : {Validity}, Arrival time={ArrivalTime}")]
        private class PublicationDataSample<TValue> {
            public PublicationDataSample() {
            }

            public PublicationDataSample(DataSample<TValue> dataSample) :
                this(dataSample.Time, dataSample.Value) {
                // Missing takes precedence: a missing sample is reported as Missing regardless of
                // IsValid.
                this.Validity = dataSample.IsMissing ? ClientDataSampleValidity.Missing : dataSample.IsValid ? ClientDataSampleValidity.Valid : ClientDataSampleValidity.Invalid;
                this.ForecastTime = dataSample.GetForecastStartTime();
                this.ArrivalTime = dataSample.UpdatedTime;
                // Lead time in seconds: a sample at 09:00 from a forecast starting at 06:00 gives
                // 10800, and a sample before the forecast start gives a negative value.
                this.OffsetSeconds = (dataSample.Time - this.ForecastTime).TotalSeconds;
            }

            public PublicationDataSample(DateTime time) {
                // Only UTC times are accepted, so every timestamp built this way shares one zone;
                // Local or Unspecified kinds throw.
                if (time.Kind != DateTimeKind.Utc) {
                    throw new ArgumentException(ServiceResources.NotUtcTime);
                }

                this.Time = time;
                // Defaults to now for samples built from a bare time; the DataSample constructor
                // overwrites it with UpdatedTime.
                this.ArrivalTime = DateTime.UtcNow;
            }

            public PublicationDataSample(DateTime time, TValue value) :
                this(time) {
                this.Value = value;
            }

            [DataMember]
            public DateTime Time {
                get;
                set;
            }

            [DataMember]
            public DateTime ForecastTime {
                get; 
                set;
            }

            [DataMember]
            public double OffsetSeconds {
                get; 
                set;
            }

            [DataMember]
            public DateTime ArrivalTime {
                get;
                set;
            }

            [DataMember]
            public TValue Value {
                get;
                set;
            }

            [DataMember]
            public ClientDataSampleValidity Validity {
                get;
                set;
            }
        }

        [DataContract(Name="PublicationTimeSeriesDataSamples", Namespace="http://schemas.fendavia.com/influx/1.0.0")]
        private class PublicationTimeSeriesDataSamples<TValue> {
            [DataMember]
            public string TimeSeriesName {
                get;
                set;
            }

            /// <summary>
            /// Null for scalar series; for spatial series it holds the grid's XML string.
            /// </summary>
            [DataMember]
            public string SerializedGrid {
                get;
                set;
            }

            [DataMember]
            public IList<PublicationDataSample<TValue>> DataSamples {
                get;
                set;
            }
        }

        public PublicationRepositoryWebApi() {
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "Address")]
        public string Address {
            get;
            set;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), "ApiKey")]
        public string ApiKey {
            get;
            set;
        }

        public void SendPublication(IList<DataSample<double>> dataSamples, PublicationScalarTimeSeriesOutput output) {
            const string pathDouble = @"api/DataPublication/SetDataSamplesOfDOuble";

            var publicationDataSamples = new List<PublicationDataSample<double>>();
            // A null list is treated as empty, so the series is still posted with no samples.
            if (dataSamples != null)
            {
                foreach (DataSample<double> dataSample in dataSamples)
                {
                    var item = new PublicationDataSample<double>(dataSample);
                    publicationDataSamples.Add(item);
                }
            }

            string content = JsonConvert.SerializeObject(new PublicationTimeSeriesDataSamples<double>
            {
                TimeSeriesName = output.Name,
                DataSamples = publicationDataSamples,
                SerializedGrid = null
            });
            if (content != null) {
                byte[] bytes = Encoding.UTF8.GetBytes(content);
                this.InvokeApi(pathDouble, bytes);
            }
        }

        public void SendPublication(IList<DataSample<SpatialField>> dataSamples, PublicationSpatialTimeSeriesOutput output) {
            const string pathSpatialDouble = @"api/DataPublication/SetDataSamplesOfSpatialDouble";

            var publicationDataSamples = new List<PublicationDataSample<byte[]>>();
            if (dataSamples != null)
            {
                foreach (DataSample<SpatialField> dataSample in dataSamples)
                {
                    // Each field is packed to bytes here, and the JSON serializer then emits those
                    // bytes as a base64 string.
                    byte[] serialized = SerializeSpatialFieldOfDouble(dataSample.Value);
                    DateTime forecastStartTime = dataSample.GetForecastStartTime();
                    // Fields are set by an initializer rather than the DataSample constructor,
                    // because that constructor needs a DataSample whose value type matches the
                    // byte array.
                    var item = new PublicationDataSample<byte[]>(dataSample.Time, serialized)
                    {
                        ArrivalTime = dataSample.UpdatedTime,
                        ForecastTime = forecastStartTime,
                        OffsetSeconds = (dataSample.Time - forecastStartTime).TotalSeconds,
                        Validity = dataSample.IsMissing ? ClientDataSampleValidity.Missing : dataSample.IsValid ? ClientDataSampleValidity.Valid : ClientDataSampleValidity.Invalid
                    };

                    publicationDataSamples.Add(item);
                }
            }

            var ts = output.TimeSeries as SpatialTimeSeries;
            var spatialTimeSeries = new XElement("SpatialTimeSeries");
            // The grid is written once per call as XML under a SpatialTimeSeries element and sent
            // as a string alongside the samples. It is taken from output.TimeSeries, which must be
            // a SpatialTimeSeries.
            SpatialGridSerializer.WriteGrid(spatialTimeSeries, ts.SpatialGrid);

            string content = JsonConvert.SerializeObject(new PublicationTimeSeriesDataSamples<byte[]>
            {
                TimeSeriesName = output.Name,
                DataSamples = publicationDataSamples,
                SerializedGrid = spatialTimeSeries.ToString()
            });
            if (content != null) {
                byte[] bytes = Encoding.UTF8.GetBytes(content);
                this.InvokeApi(pathSpatialDouble, bytes);
            }
        }

        private void InvokeApi(string path, byte[] content) {
            // The URL is formed by Path.Combine of Address and the relative path.
            var request = (HttpWebRequest)WebRequest.Create(Path.Combine(this.Address, path));
            request.ContentType = "application/json; charset=utf-8";
            request.Method = "POST";
            // Signs the exact body bytes written below, so the receiver can recompute the HMAC
            // over what it reads.
            string signature = this.Signature(this.ApiKey, content);
            // The header carries the base64 HMAC-SHA256 signature produced by Signature.
            request.Headers.Add("ContentMD5", signature);
            request.ContentLength = content.Length;

            try
            {
                // Disposing the request stream before GetResponse finishes the body. The response
                // is needed only for its status, so it is disposed at once, and an HTTP error
                // status raises an exception here.
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(content, 0, content.Length);
                }

                using (request.GetResponse()) {
                }
            }
            catch (Exception e)
            {
                // Traced, then rethrown unchanged, so the caller still sees the failure.
                traceSource.TraceError("PublicationWebApi: {0}", e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Keys HMAC-SHA256 with the UTF-8 bytes of the secret; the 32-byte hash becomes a
        /// 44-character base64 string.
        /// </summary>
        private string Signature(string secret, byte[] content) {
            string base64Signature;
            using (var hashMethod = new HMACSHA256(Encoding.UTF8.GetBytes(secret))) {
                base64Signature = Convert.ToBase64String(hashMethod.ComputeHash(content));
            }

            return base64Signature;
        }

        /// <summary>
        /// The layout is the three lengths, then every cell with z varying fastest, then y, then x.
        /// An empty cell is a single true byte; a filled cell is a false byte followed by its value
        /// as a 4-byte float. For example, a 2x1x1 field holding an empty cell and 1.5 yields the
        /// lengths, then true, then false followed by 1.5f.
        /// </summary>
        private byte[] SerializeSpatialFieldOfDouble(SpatialField value) {
            using (var stream = new MemoryStream()) {
                using (var writer = new BinaryWriter(stream)) {
                    writer.Write(value.XLength);
                    writer.Write(value.YLength);
                    writer.Write(value.ZLength);
                    for (int i = 0; i < value.XLength; i++) {
                        for (int j = 0; j < value.YLength; j++) {
                            for (int k = 0; k < value.ZLength; k++) {
                                if (!value[i, j, k].HasValue) {
                                    writer.Write(true);
                                } else {
                                    writer.Write(false);
                                    // Narrowing to float halves the size per value, at the cost of
                                    // precision beyond about seven significant digits.
                                    writer.Write(Convert.ToSingle(value[i, j, k].Value));
                                }
                            }
                        }
                    }
                }

                // ToArray still works after the writer has closed the stream, and disposing the
                // writer has already flushed all bytes into it.
                return stream.ToArray();
            }
        }
    }
}
