/*
 * Holds what a parse produces: individual samples, a series' list of samples, and a result
 * carrying the series plus error messages. ImportDataSample and ImportDataSampleColumn are
 * data-contract types with lowercase member names for sending sample values and column details
 * such as limits and unit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Influx.Client;

namespace FendaVia.Influx
{
    public class DataImportedDataSample
    {
        /// <summary>
        /// UTCTime is the converted time, and ImportedTime is the time as read from the file. Every
        /// sample starts valid.
        /// </summary>
        public DataImportedDataSample(System.DateTime utcTime, System.DateTime importedTime, double value)
        {
            ImportedTime = importedTime;
            UTCTime = utcTime;
            Value = value;
            IsValid = true;
        }

        public double Value { get; private set; }

        /// <summary>
        /// Settable so validity can be changed after creation.
        /// </summary>
        public bool IsValid { get; set; }

        public System.DateTime ImportedTime { get; private set; }

        public System.DateTime UTCTime { get; private set; }
    }

    public class DataImportedDataSeries
    {
        readonly IList<DataImportedDataSample> dataSamples;

        public DataImportedDataSeries()
        {
            dataSamples = new List<DataImportedDataSample>();
        }

        public DataImportedDataSeries(DataImportSeriesBase series, IReadOnlyList<DataImportedDataSample> dataSamples)
            : this()
        {
            Series = series;
            // ToArray copies the samples, and Samples returns a fresh copy on each read, so
            // callers cannot change the stored list.
            this.dataSamples = dataSamples.ToArray();
        }

        public DataImportSeriesBase Series { get; set; }

        public DataImportedDataSample[] Samples { get { return dataSamples.ToArray(); } }
    }

    public class DataImportedResult
    {
        public DataImportedResult()
        {
            Errors = new List<string>();
        }

        /// <summary>
        /// Stays null when Parse returns early on a line-count error.
        /// </summary>
        public DataImportedDataSeries[] ImportedSeries { get; set; }

        public List<string> Errors { get; set; }
    }

   
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class ImportDataSample
    {
        public ImportDataSample()
        {
        }

        /// <summary>
        /// Copies only value and validity; the timestamps are not carried over.
        /// </summary>
        public ImportDataSample(DataImportedDataSample sample)
        {
            Value = sample.Value;
            IsValid = sample.IsValid;
        }

        [DataMember(Name = "value")]
        public double? Value { get; set;}

        [DataMember(Name = "isValid")]
        public bool IsValid { get; set;}
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class ImportDataSampleColumn
    {
        public ImportDataSampleColumn()
        {
        }

        [DataMember(Name = "title")]
        public string Title { get; set;}

        [DataMember(Name = "symbol")]
        public string Symbol { get; set;}

        [DataMember(Name = "info")]
        public ClientTimeSeriesInformation Information { get; set;}

        [DataMember(Name = "criticalMin")]
        public double? CriticalMin { get; set;}

        [DataMember(Name = "criticalMax")]
        public double? CriticalMax { get; set;}

        [DataMember(Name = "warningMin")]
        public double? WarningMin { get; set;}

        [DataMember(Name = "warningMax")]
        public double? WarningMax { get; set;}

        /// <summary>
        /// Count of validation errors, serialized as "errors".
        /// </summary>
        [DataMember(Name = "errors")]
        public int ValidationErrors { get; set; }

        [DataMember(Name = "unit")]
        public ClientUnit Unit { get; set;}
    }
}
