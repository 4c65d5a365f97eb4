/*
 * Turns a delimited text file into time-stamped numeric samples, one sequence per configured
 * series. Parse decodes the bytes as UTF-8 and splits them into non-empty lines. It optionally
 * reads a header line and builds a CSVColumn for each series, locating its columns by number or by
 * header name. Each column is validated, and only valid columns go on to read date and value
 * fields from every line from Startline on. Every problem is collected as a message in the
 * result's Errors list rather than thrown. Samples are then grouped per series and returned as
 * DataImportedDataSeries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx
{
    /// <summary>
    /// Binds one series to the 1-based positions of its date and value fields and to the format
    /// settings used to read them; a position below 1 means the column was not found.
    /// </summary>
    class CSVColumn
    {
        private readonly int dateIndex;
        private readonly int valueIndex;
        private readonly string dateTimeFormat;
        private readonly string decimalSeparator;
        private readonly SystemTimeZone timeZone;

        CSVColumn(CSVDataImportSeries series, SystemTimeZone timeZone)
        {
            Series = series;
            // Without a configured time zone, parsed dates are treated as UTC.
            this.timeZone = timeZone ?? new SystemTimeZone(TimeZoneInfo.Utc.Id);
        }

        internal CSVColumn(CSVDataImportSeriesIndex series, SystemTimeZone timeZone, string dateTimeFormat, string decimalSeparator)
            : this((CSVDataImportSeries)series, timeZone)
        {
            this.dateTimeFormat = dateTimeFormat;
            this.decimalSeparator = decimalSeparator;
            // Positions stay 1-based here; ParseValue subtracts 1 when indexing the split fields.
            dateIndex = series.DateTimeColumnNumber;
            valueIndex = series.ValueColumnNumber;
        }

        internal CSVColumn(CSVDataImportSeriesMnemonic series, SystemTimeZone timeZone, string[] headers, string dateTimeFormat, string decimalSeparator)
            : this((CSVDataImportSeries)series, timeZone)
        {
            this.dateTimeFormat = dateTimeFormat;
            this.decimalSeparator = decimalSeparator;

            if (headers != null) //entête de colonne trouvée
            {
                // FindIndex gives -1 when no header matches, so adding 1 yields 0, which Validate
                // reports as not found. Matching ignores case and takes the first hit: headers
                // ["Date","Temp"] with mnemonic "temp" give index 1 + 1 = 2.
                int dateIndex = Array.FindIndex(headers, t => t.Equals(series.DateTimeMnemonic, StringComparison.InvariantCultureIgnoreCase)) + 1;
                int valueIndex = Array.FindIndex(headers, t => t.Equals(series.ValueColumnMnemonic, StringComparison.InvariantCultureIgnoreCase)) + 1;
                this.dateIndex = dateIndex;
                this.valueIndex = valueIndex;
            }
        }

        public CSVDataImportSeries Series { get; }

        /// <summary>
        /// Lazy iterator. Index series check the configured numbers, while mnemonic series check
        /// the resolved positions. A mnemonic series reports only the missing date column when both
        /// are missing, so it yields at most one message.
        /// </summary>
        public IEnumerable<string> Validate()
        {
            if (Series is CSVDataImportSeriesIndex indexSeries)
            {
                if (indexSeries.DateTimeColumnNumber < 1)
                    yield return StringHelper.FormatInvariantCulture(SystemResourcesUI.DateColumnIndexNotFound, indexSeries.DateTimeColumnNumber, indexSeries.DisplayName);
                if (indexSeries.ValueColumnNumber < 1)
                    yield return StringHelper.FormatInvariantCulture(SystemResourcesUI.ValueColumnIndexNotFound, indexSeries.ValueColumnNumber, indexSeries.DisplayName);
            }
            else if (Series is CSVDataImportSeriesMnemonic mnemonicSeries)
            {
                if (dateIndex < 1)
                    yield return StringHelper.FormatInvariantCulture(SystemResourcesUI.DateColumnMnemonicNotFound, mnemonicSeries.DateTimeMnemonic, mnemonicSeries.DisplayName);
                else if (valueIndex < 1)
                    yield return StringHelper.FormatInvariantCulture(SystemResourcesUI.ValueColumnMnemonicNotFound, mnemonicSeries.ValueColumnMnemonic, mnemonicSeries.DisplayName);
            }
        }

        /// <summary>
        /// Returns a sample only when both the date and the value parse and the time-zone
        /// conversion succeeds; otherwise it returns null. Messages are appended to errors, and one
        /// line can add both a date and a value message.
        /// </summary>
        public DataImportedDataSample ParseValue(string[] fields, int lineNumber, List<string> errors)
        {
            DateTime? referenceDate = null;
            double? value = null;
            var success = true;

            // A line with fewer fields than the position means that column is absent on this line.
            if (fields.Length < dateIndex || dateIndex < 1)
            {
                errors.Add(StringHelper.FormatInvariantCulture(SystemResourcesUI.InvalidLineDate, dateIndex, lineNumber, Series.DisplayName));
                success = false;
            }
            else if (!string.IsNullOrWhiteSpace(fields[dateIndex - 1]))
            {
                // The date must match the format exactly under invariant culture. The result is
                // the wall-clock time in the configured zone and is only converted to UTC at the
                // end.
                if (DateTime.TryParseExact(fields[dateIndex - 1], dateTimeFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out DateTime utcDateTime))
                {
                    referenceDate = utcDateTime;
                }
                else
                {
                    errors.Add(StringHelper.FormatInvariantCulture(SystemResourcesUI.InvalidDate, fields[dateIndex - 1], dateTimeFormat, lineNumber, Series.DisplayName));
                    success = false;
                }
            }
            else
            {
                success = false;
                errors.Add(StringHelper.FormatInvariantCulture(SystemResourcesUI.EmptyDateContent, lineNumber, Series.DisplayName));
            }
            // The value check runs even after a date failure, so every problem on the line is
            // reported.
            if (fields.Length < valueIndex || valueIndex < 1)
            {
                errors.Add(StringHelper.FormatInvariantCulture(SystemResourcesUI.InvalidLineValue, valueIndex, lineNumber, Series.DisplayName));
                success = false;
            }
            else
            {
                var textValue = fields[valueIndex - 1];
                if (!string.IsNullOrEmpty(textValue))
                {
                    // The configured separator is swapped for "." before parsing invariantly. With
                    // separator "," the text "12,5" becomes "12.5" and parses as 12.5.
                    // NumberStyles.Any also accepts signs, exponents and surrounding spaces.
                    if (double.TryParse(textValue.Replace(decimalSeparator, "."), NumberStyles.Any, CultureInfo.InvariantCulture, out double numberValue))
                    {
                        value = numberValue;
                    }
                    else
                    {
                        errors.Add(StringHelper.FormatInvariantCulture(SystemResourcesUI.InvalidValue, textValue, lineNumber, Series.DisplayName));
                        success = false;
                    }
                }
                else
                {
                    // An empty value field drops the line for this series without an error
                    // message.
                    success = false;
                }
            }

            if (success && referenceDate != null && value != null)
            {
                var utcDate = timeZone.ConvertTimeToUtc(referenceDate.Value);
                // If the conversion gives no UTC time, the line is dropped silently.
                if (utcDate.HasValue)
                {
                    return new DataImportedDataSample(utcDate.Value, referenceDate.Value, value.Value);
                }
            }

            return null;
        }
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.CSVDataImport))]
    public class CSVDataImport : DataImportBase, IFileParser
    {
        static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Defaults are day-first dates with a 24-hour clock, "." as decimal separator and ";"
        /// between fields.
        /// </summary>
        public CSVDataImport()
        {
            TimeZoneReference = new EntityReference<SystemTimeZone>();
            DateTimeFormat = "dd/MM/yyyy HH:mm:ss";
            DecimalSeparator = ".";
            DataSeparator = ";";
        }

        /// <summary>
        /// 1-based position of the first data line, counted among non-empty lines only.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Range(1, int.MaxValue)]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.StartLine))]
        public int Startline { get; set; }

        /// <summary>
        /// 1-based position of the header line. 0 or less means there is no header, which leaves
        /// mnemonic series unresolvable.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.HeaderLine))]
        public int HeaderLine { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DataSeparator))]
        public string DataSeparator { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DecimalSeparator))]
        public string DecimalSeparator { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DateTimeFormat))]
        public string DateTimeFormat { get; set; }

        public SystemTimeZone TimeZone
        {
            get { return TimeZoneReference.Instance; }
            set { TimeZoneReference.Instance = value; }
        }

        /// <summary>
        /// Serialized under the name "TimeZone"; the public TimeZone property reads and writes
        /// through this reference.
        /// </summary>
        [DataMember(Name = "TimeZone")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.TimeZone))]
        EntityReference<SystemTimeZone> TimeZoneReference { get; set; }

        public override DataImportedResult Parse(byte[] content)
        {
            var returnValue = new DataImportedResult();

            var data = Encoding.UTF8.GetString(content).Split([ "\r\n", "\n" ], StringSplitOptions.RemoveEmptyEntries);
            if (Startline - 1 >= data.Length)
            {
                returnValue.Errors.Add(StringHelper.FormatInvariantCulture(SystemResourcesUI.InvalidFileNotEnoughLines, data.Length));
                return returnValue;
            }
            // A Startline below 1 is reported with the same not-enough-lines message.
            if (Startline < 1)
            {
                returnValue.Errors.Add(StringHelper.FormatInvariantCulture(SystemResourcesUI.InvalidFileNotEnoughLines, data.Length));
                return returnValue;
            }

            var columns = new List<CSVColumn>();
            var headers = default(string[]);
            // The header is read only when HeaderLine lies within 1..data.Length. A
            // whitespace-only header leaves headers null.
            if (HeaderLine - 1 >= 0 && data.Length > HeaderLine - 1)
            {
                var headerLine = data[HeaderLine - 1];
                if (!string.IsNullOrWhiteSpace(headerLine))
                {
                    // StringSplitOptions.None keeps empty fields, so header positions line up with
                    // the data fields split the same way.
                    headers = headerLine.Split([ DataSeparator ], StringSplitOptions.None);
                }
            }

            foreach (var serie in Series)
            {
                CSVColumn column = null;
                if (serie is CSVDataImportSeriesIndex indexSerie)
                {
                    column = new CSVColumn(indexSerie, TimeZone, DateTimeFormat, DecimalSeparator);
                }
                else if (serie is CSVDataImportSeriesMnemonic mnemonicSerie && headers!=null)
                {
                    column = new CSVColumn(mnemonicSerie, TimeZone, headers, DateTimeFormat, DecimalSeparator);
                }
                if (column != null)
                {
                    var errors = column.Validate();
                    // A series whose column fails validation is left out of parsing but still gets
                    // an entry in ImportedSeries below.
                    if (errors.Count() > 0)
                    {
                        returnValue.Errors.AddRange(errors);
                    }
                    else
                    {
                        columns.Add(column);
                    }
                }
                else
                {
                    returnValue.Errors.Add(StringHelper.FormatInvariantCulture(SystemResourcesUI.SeriesTypeNotSupported, serie.GetType()));
                }
            }

            var samples = new ColumnSamples(Series);
            // i is 0-based; i + 1 is passed on as the 1-based line number used in messages.
            for (int i = Startline -1; i < data.Length; i++)
            {
                var data_line = data[i];
                if (!string.IsNullOrWhiteSpace(data_line))
                {
                    var fields = data_line.Split([ DataSeparator ], StringSplitOptions.None);
                    foreach (var column in columns)
                    {
                        var value = column.ParseValue(fields, i + 1, returnValue.Errors);
                        if (value != null)
                        {
                            samples.AddSample(column.Series, value);
                        }
                    }
                }
            }

            var readings = new List<DataImportedDataSeries>();
            // Series that are not CSV series get no entry in the result.
            foreach (var serie in Series.OfType<CSVDataImportSeries>())
            {
                readings.Add(new DataImportedDataSeries(serie, samples.GetValues(serie)));
            }

            returnValue.ImportedSeries = readings.ToArray();
            return returnValue;
        }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            if (HeaderLine < 1)
            {
                // Mnemonic series need a header line to resolve their columns, so configuring one
                // without a HeaderLine is a configuration error.
                if (Series.Any(serie => serie is CSVDataImportSeriesMnemonic))
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Configuration, SystemResourcesUI.HeaderLineRequiredWithMnemonicSeries));
                }
            }
        }
    }
}
