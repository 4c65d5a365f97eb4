/*
 * Publishes scalar time series as files in the publication directory and records each written file
 * as a child of the publication's XML element. In Topkapi format, Publish writes a single
 * tab-separated text file with one value column per configured series. In every other format, it
 * writes one file per series through WriteDataSamplesFile: XML when FileFormat is Xml, and
 * list-separated text otherwise. OnValidate only checks the Topkapi case, where any series whose
 * input type is not Observed produces a warning.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml.Linq;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx
{

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.PublicationScalarTimeSeries))]
    public class PublicationScalarTimeSeries : PublicationBase
    {
        /// <summary>
        /// Sets Ascii as the default format and starts with an empty collection, so instances built
        /// here can be published before any series are added.
        /// </summary>
        public PublicationScalarTimeSeries()
        {
            this.FileFormat = PublicationScalarTimeSeriesDataFormat.Ascii;
            this.TimeSeries = new Collection<PublicationScalarTimeSeriesOutput>();
        }

        /// <summary>
        /// File format
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.FileFormat))]
        public PublicationScalarTimeSeriesDataFormat FileFormat { get; set; }

        /// <summary>
        /// Time series.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.TimeSeries))]
        public Collection<PublicationScalarTimeSeriesOutput> TimeSeries { get; set; }

        #region Overrides

        /// <summary>
        /// The check is reported with the Warning type rather than as a hard error.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // Only the Topkapi format restricts the input data type; every other format accepts
            // all input types.
            if (this.FileFormat == PublicationScalarTimeSeriesDataFormat.TopkapiTextFile)
            {
                // verify that observed mode
                if (this.TimeSeries.Any(ts => ts.InputDataType != PublicationInputDataType.Observed))
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Warning,
                        SystemResourcesUI.PublicationScalarTimeSeriesTopkapiSupportsOnlyObserved));
            }
        }

        /// <summary>
        /// Branches on FileFormat. Topkapi writes one combined file and one Topkapi node. Other
        /// formats write one file and one ScalarTimeSeries node for each series that has a
        /// TimeSeries set.
        /// </summary>
        protected override void Publish(IPublicationExecutionContext context, XElement element)
        {
            // Counts every entry, including those with a null TimeSeries that the loop below
            // filters out.
            int itemsCount = this.TimeSeries.Count;
            int itemIndex = 0;

            // This branch reads, for each series, the samples from CurrentTime minus that series'
            // HindcastDuration up to CurrentTime. It reports no progress and does not check for
            // cancellation.
            if (this.FileFormat == PublicationScalarTimeSeriesDataFormat.TopkapiTextFile)
            {
                // output input file name
                string txtName = context.PublicationName + DateTimeHelper.UtcNowInSeconds.ToString("yyyyMMddHHmmss") + ".txt";
                // The name is the publication name followed by the current time in yyyyMMddHHmmss
                // form, so two runs in different seconds produce different files.
                string txtFile = Path.Combine(context.PublicationDirectory, txtName);

                // The node stores only the bare file name, not the full path.
                var topkapi = new XElement(XName.Get("Topkapi"));
                topkapi.AddAttribute("File", System.IO.Path.GetFileName(txtFile));
                element.Add(topkapi);

                // write output file
                this.WriteTopkapiDataFile(txtFile, context);
            }
            else
            {
                // Used as a set of base names already taken in this run, so that two series whose
                // names clean up to the same string do not write to the same file.
                var fileNameMap = new Dictionary<string, string>();
                // iterate through time series
                foreach (var item in this.TimeSeries.Where(t => t.TimeSeries != null))
                {
                    // report progress and test for cancellation
                    context.Progress.ReportProgress(itemIndex++, itemsCount);
                    // Cancellation is checked before each series is written, so a cancelled run
                    // keeps the files already written.
                    context.CancellationToken.ThrowIfCancellationRequested();

                    // build file name
                    string baseFileName = PathHelper.GetValidStringForFileName(item.Name);

                    // itemIndex has already been incremented by the progress call. For two series
                    // both named A, the second one gets index 2 and becomes A_2.
                    if (fileNameMap.ContainsKey(baseFileName))
                    {
                        baseFileName = String.Format("{0}_{1}", baseFileName, itemIndex);
                    }

                    // Dictionary.Add throws ArgumentException if the name, even after the suffix
                    // is added, is already in the map.
                    fileNameMap.Add(baseFileName, baseFileName);

                    // Every format except Xml, Ascii included, uses the .data extension.
                    var extension = this.FileFormat == PublicationScalarTimeSeriesDataFormat.Xml ? "xml" : "data";

                    // No numbered line follows this one, so the remark belongs above: the output
                    // file is the base name plus the extension, placed in the publication
                    // directory.
                    var outputFile = Path.Combine(context.PublicationDirectory, baseFileName + @"." + extension);

                    // generate data
                    var dataSamples = item.GetDataSamples(context);

                    // write data file
                    this.WriteDataSamplesFile(outputFile, dataSamples);

                    // generate output node
                    var outputNode = new XElement(XName.Get("ScalarTimeSeries"));
                    // Nodes are appended in series order, matching the order in which the files
                    // were written.
                    element.Add(outputNode);

                    // append outputs
                    outputNode.AddAttribute("Name", item.Name);
                    // Description carries the underlying series' own name, while Name carries the
                    // configured publication name.
                    outputNode.AddAttribute("Description", item.TimeSeries.Name);
                    outputNode.AddAttribute("File", System.IO.Path.GetFileName(outputFile));
                }
            }
        }

        #endregion //Overrides



        #region Private helpers

        /// <summary>
        /// Writes one row or node per sample. ForecastOffset is Time minus the forecast start time:
        /// a sample at 06:00 with a forecast start of 00:00 gives 06:00:00, or 21600 seconds.
        /// </summary>
        private void WriteDataSamplesFile(string fileName, DataSample<double>[] dataSamples)
        {
            if (this.FileFormat == PublicationScalarTimeSeriesDataFormat.Xml)
            {
                var data = new XElement(XName.Get("Data"));

                foreach (DataSample<double> dataSample in dataSamples)
                {
                    // Missing takes precedence over IsValid, so a missing sample is labelled
                    // Missing whatever its validity flag says.
                    var validity = dataSample.IsMissing ? "Missing" : (dataSample.IsValid ? "Valid" : "Invalid");

                    var forecastStartTime = dataSample.GetForecastStartTime();  //Using the extension DataSampleExtension    

                    var forecastOffset = dataSample.Time - forecastStartTime;

                    var node = new XElement(XName.Get("DataSample"));
                    node.AddAttribute("Time", dataSample.Time);
                    node.AddAttribute("ForecastStartTime", forecastStartTime);
                    node.AddAttribute("ForecastOffset", forecastOffset);
                    node.AddAttribute("ForecastOffsetSeconds", forecastOffset.TotalSeconds);
                    // Missing samples are written with the value 0.0. The Validity and IsMissing
                    // attributes tell them apart from a real zero.
                    node.AddAttribute("Value", dataSample.IsMissing ? 0.0 : dataSample.Value);
                    node.AddAttribute("Validity", validity);
                    node.AddAttribute(nameof(dataSample.IsValid), dataSample.IsValid);
                    node.AddAttribute(nameof(dataSample.IsMissing), dataSample.IsMissing);
                    data.Add(node);
                }

                var doc = new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    data);
                // DisableFormatting writes the document without indentation or line breaks between
                // nodes.
                doc.Save(fileName, SaveOptions.DisableFormatting);
            }
            else
            {
                // The delimiter follows the current UI culture, for example a comma under en-US
                // and a semicolon under de-DE, so the file layout depends on the machine.
                string listSeparator = CultureInfo.CurrentUICulture.TextInfo.ListSeparator;

                // build header
                var mapAll = new StringBuilder();
                // The Forecast column holds the forecast start time. The header has the same seven
                // columns as each data row.
                mapAll.AppendLine(string.Join(listSeparator, new[]
                {
                    "Time",
                    "Forecast",
                    "ForecastOffset",
                    "Value",
                    "Validity",
                    "IsValid",
                    "IsMissing"
                }));

                foreach (DataSample<double> dataSample in dataSamples)
                {
                    var validity = dataSample.IsMissing ? "Missing" : (dataSample.IsValid ? "Valid" : "Invalid");
                    var forecastStartTime = dataSample.GetForecastStartTime();  //Using the extension DataSampleExtension 

                    // Index 0 is the separator and indices 1 to 7 are the fields. Times and
                    // numbers are formatted with CurrentUICulture, so decimal and date formats
                    // also vary by culture.
                    mapAll.AppendLine(string.Format(CultureInfo.CurrentUICulture, "{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}",
                        listSeparator,
                        dataSample.Time,
                        forecastStartTime,
                        dataSample.Time - forecastStartTime,
                        dataSample.IsMissing ? 0.0 : dataSample.Value,
                        validity,
                        dataSample.IsValid,
                        dataSample.IsMissing
                        ));
                }

                // write file
                File.WriteAllText(fileName, mapAll.ToString());
            }
        }



        /// <summary>
        /// Write topkapi file.
        /// </summary>
        private void WriteTopkapiDataFile(string outputFile, IPublicationExecutionContext context)
        {
            // get time series pairs, keep order
            var pairs = this.TimeSeries
                .Select(t => new
                {
                    t.TimeSeries,
                    DataSamples = t.TimeSeries?.GetValidDataSamples(context.CurrentTime - t.HindcastDuration, context.CurrentTime, true, TimeSeriesExtensionQueryFlags.Empty, null) ?? Array.Empty<DataSample<double>>()
                })
                .ToList();

            // get all times in order, keep order
            var times = pairs
                .SelectMany(t => t.DataSamples)
                .GroupBy(d => d.Time)
                .Select(g => g.Key)
                .OrderBy(t => t)
                .ToList();

            // init columns
            var columnsCount = pairs.Count;
            // Builds one row per distinct sample time, with one slot per configured series in
            // TimeSeries order. A slot stays null where that series has no sample at that time.
            // The times were sorted before the rows are built.
            var timeMap = times.Select(t => new { Time = t, Columns = new DataSample<double>[columnsCount] }).ToDictionary(t => t.Time, t => t.Columns);

            // fill
            int columnIndex = 0;
            // columnIndex advances for every entry, including those with no series, which
            // contribute an empty sample array. For series A, none and B, column 1 stays blank and
            // B fills column 2.
            foreach (var pair in pairs)
            {
                foreach (DataSample<double> dataSample in pair.DataSamples)
                {
                    // If one series has two samples with the same Time, the later one overwrites
                    // the earlier in its slot.
                    timeMap[dataSample.Time][columnIndex] = dataSample;
                }

                columnIndex++;
            }

            var outputBuilder = new StringBuilder();

            // Uses the thread's CurrentCulture, unlike the UI culture used by the other text
            // format.
            var currentCulture = Thread.CurrentThread.CurrentCulture;

            foreach (var pair in timeMap)
            {
                var values = new List<string>();
                // The first field is the sample time converted to local time.
                values.Add(pair.Key.ToLocalTime().ToString(currentCulture));

                foreach (var dataSample in pair.Value)
                {
                    // An empty slot or a missing sample becomes an empty field, so every row keeps
                    // one field per series.
                    if (dataSample != null && dataSample.IsNotMissing())
                    {
                        values.Add(dataSample.Value.ToString(currentCulture));
                    }
                    else
                    {
                        values.Add(string.Empty);
                    }
                }

                // Fields are tab-separated, and there is no header row.
                outputBuilder.AppendLine(string.Join("\t", values));

            }

            File.WriteAllText(outputFile, outputBuilder.ToString());
        }


        #endregion //Private helpers

    }

}
