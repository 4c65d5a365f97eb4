/*
 * Turns a delimited text file written by an external model into double data samples for one scalar
 * time series. ReadDataSamples resolves the file against a base directory and passes its lines to
 * ReadDataSamplesContent. That method skips the header line and parses each remaining line into a
 * time, a value and an optional validity column, using the separators and formats of the given
 * ExternalModelFileFormat. Validate only checks that FileName is present and passes
 * PathHelper.IsValid; it does not check that the file exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.IO;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using Resources = FendaVia.Em2s.StringHelper;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Entities
{
    [DataContract(Name = "ExternalModelOutput", Namespace = Consts.DataContractNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), "ExternalModelOutput")]
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
    public class ExternalModelOutput : IContextualValidatableObject
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        public ExternalModelOutput()
        {
            // Creating the reference here lets the TimeSeries property read and write through it
            // without a null check; the reference, not the series, is what gets serialized.
            this.TimeSeriesReference = new ScalarTimeSeriesReference();
        }

        /// <summary>
        /// File Name
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "FileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Use Invariant Culture
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "UseInvariantCulture")]
        public bool UseInvariantCulture { get; set; }

        /// <summary>
        /// Time-series.
        /// </summary>
        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries TimeSeries
        {
            get { return this.TimeSeriesReference.Instance; }
            set { this.TimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Serialized under the name "TimeSeries", so persisted data uses the public property's
        /// name while this wrapper carries the value.
        /// </summary>
        [DataMember(Name = "TimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "TimeSeries")]
        ScalarTimeSeriesReference TimeSeriesReference { get; set; }

        public void Validate(IObjectValidationContext context)
        {
            ValidationHelper.IsNotNull(context);

            // A null, empty or whitespace-only name is rejected before PathHelper.IsValid is
            // consulted; either failure adds the same InvalidPath error.
            if (string.IsNullOrWhiteSpace(FileName) ||
                !PathHelper.IsValid(this.FileName))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.InvalidPath));
            }
        }

        internal DataSample<double>[] ReadDataSamples(string baseDirectory, ExternalModelFileFormat externalModelFileFormat)
        {
            var filePath = Path.Combine(baseDirectory, FileName);

            // A missing file is not an error: the caller gets an empty array, the same result as a
            // file holding only a header.
            if (!File.Exists(filePath))
            {
                return new DataSample<double>[0];
            }

            var allLines = File.ReadAllLines(filePath);
            return this.ReadDataSamplesContent(allLines, externalModelFileFormat);
        }

        internal DataSample<double>[] ReadDataSamplesContent(string[] allLines, ExternalModelFileFormat externalModelFileFormat)
        {
            var lineSeparator = externalModelFileFormat.DataSeparator;
            var samples = new System.Collections.Generic.List<DataSample<double>>();

            int currentLinePos = 1;
            foreach (var line in allLines.Skip(1))
            {
                // For the first line, the line number is 2, because of the title
                currentLinePos++;
                // RemoveEmptyEntries collapses repeated separators and drops a trailing one, so
                // with ';' as separator "t;;5" still yields two fields.
                var splitted = line.Split(new[] { lineSeparator }, StringSplitOptions.RemoveEmptyEntries);

                // Lines with fewer than two fields are logged and skipped; a line with four or
                // more fields keeps validity at Valid, because the third field is parsed only when
                // there are exactly three.
                if (splitted.Length >= 2)
                {
                    // The time is parsed with the exact format; when UseInvariantCulture is false
                    // the null provider means the current culture is used. The result is marked
                    // UTC without conversion, and a time that does not match throws instead of
                    // skipping the line.
                    var time = DateTime.SpecifyKind(DateTime.ParseExact(splitted[0], externalModelFileFormat.DateTimeFormat, this.UseInvariantCulture ? CultureInfo.InvariantCulture : null), DateTimeKind.Utc);
                    // The value is normalized to a dot before invariant parsing, e.g. "1,5" with a
                    // comma decimal separator becomes 1.5. It is parsed even for Missing lines, so
                    // those still need a numeric second field.
                    var value = double.Parse(splitted[1].Replace(externalModelFileFormat.DecimalSeparator, "."), CultureInfo.InvariantCulture);
                    var validity = ClientDataSampleValidity.Valid;

                    if (splitted.Length == 3)
                    {
                        // Parsed case-insensitively by enum name; an unknown name throws.
                        validity = (ClientDataSampleValidity)Enum.Parse(typeof(ClientDataSampleValidity), splitted[2], true);
                    }

                    // Missing produces a sample with no value at that time; any other validity
                    // keeps the parsed value, and only Valid marks it as valid.
                    if (validity == ClientDataSampleValidity.Missing)
                    {
                        samples.Add(InfluxDataSampleHelper.CreateMissing<double>(time));
                    }
                    else
                    {
                        var isValidDataSample = validity == ClientDataSampleValidity.Valid;
                        samples.Add(InfluxDataSampleHelper.CreateRaw<double>(time, value, isValidDataSample, DataSampleQuality.Normal));
                    }
                }
                else
                {
                    // bad format... ignore line.
                    TraceSource.TraceWarning(StringHelper.FormatCurrentCulture(EntitiesResources.InvalidLineAtPosition, currentLinePos));
                }
            }

            return samples.ToArray();
        }
    }
}
