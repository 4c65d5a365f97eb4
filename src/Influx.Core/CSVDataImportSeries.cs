/*
 * Defines the two ways a CSV series can locate its fields. CSVDataImportSeriesIndex gives 1-based
 * column numbers, and CSVDataImportSeriesMnemonic gives header names matched case-insensitively
 * against the header line. CSVDataImport turns either kind into a CSVColumn; any other series type
 * is reported as unsupported.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx
{
    /// <summary>
    /// Common base that lets CSVDataImport select its series with OfType.
    /// </summary>
    [DataContract(Name = "CSVDataImportSeries", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class CSVDataImportSeries : DataImportSeriesBase
    {
        public CSVDataImportSeries()
        {
        }
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.CSVDataImportSeriesIndex))]
    public class CSVDataImportSeriesIndex : CSVDataImportSeries
    {
        public CSVDataImportSeriesIndex()
        {
        }

        /// <summary>
        /// 1-based. CSVColumn.Validate also rejects values below 1 at parse time.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [Range(1, int.MaxValue)]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DateTimeColumnNumber))]
        public int DateTimeColumnNumber { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [Range(1, int.MaxValue)]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ValueColumnNumber))]
        public int ValueColumnNumber { get; set; }
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.CSVDataImportSeriesMnemonic))]
    public class CSVDataImportSeriesMnemonic : CSVDataImportSeries
    {
        public CSVDataImportSeriesMnemonic()
        {
        }
        /// <summary>
        /// Compared against the header line's fields ignoring case; the first matching field wins.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.DateTimeMnemonic))]
        public string DateTimeMnemonic { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.ValueColumnMnemonic))]
        public string ValueColumnMnemonic { get; set; }
    }
}
