/*
 * Publishes spatial time series as XML plus one text file per sample. For each configured item,
 * Publish adds a SpatialTimeSeries node, writes the series' grid into it, and then adds a Value
 * node per sample that points to a numbered .data file written by WriteSpatialField. fieldIndex is
 * shared across all items, so file numbers keep counting: a first item with three samples gives
 * 000001 to 000003, and the next item starts at 000004.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx
{

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.PublicationSpatialTimeSeries))]
    public class PublicationSpatialTimeSeries : PublicationBase
    {

        /// <summary>
        /// Starts with an empty collection so Publish can iterate it without a null check.
        /// </summary>
        public PublicationSpatialTimeSeries()
        {
            this.TimeSeries = new Collection<PublicationSpatialTimeSeriesOutput>();
        }

        /// <summary>
        /// Time series.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.TimeSeries))]
        public Collection<PublicationSpatialTimeSeriesOutput> TimeSeries { get; set; }

        #region Overrides

        protected override void Publish(IPublicationExecutionContext context, XElement element)
        {
            int itemsCount = this.TimeSeries.Count;
            int itemIndex = 0;
            // fieldIndex is not reset between items, which keeps field file names unique within
            // one publication run.
            int fieldIndex = 0;

            // iterate through time series
            foreach (var item in this.TimeSeries)
            {
                // report progress and test for cancellation
                context.Progress.ReportProgress(itemIndex++, itemsCount);
                context.CancellationToken.ThrowIfCancellationRequested();

                // generate output node
                var outputNode = new XElement(XName.Get("SpatialTimeSeries"));
                element.Add(outputNode);

                // append outputs
                outputNode.AddAttribute("Name", item.Name);
                outputNode.AddAttribute("Description", item.TimeSeries.Name);

                // write grid
                var grid = ((SpatialTimeSeries)item.TimeSeries).SpatialGrid;
                // The cast throws InvalidCastException unless the item's series is a
                // SpatialTimeSeries.
                SpatialGridSerializer.WriteGrid(outputNode, grid); //OutputNode is the Xml of Field 


                // Calls the item's override, which can drop missing samples and reduce each field
                // to a single Z level.
                var dataSamples = item.GetDataSamples(context);


                // write data
                foreach (var dataSample in dataSamples)
                {
                    var forecastStartTime = dataSample.GetForecastStartTime();
                    // Incremented before use, so the first file is numbered 000001.
                    fieldIndex++;

                    // create node
                    var fieldNode = new XElement(XName.Get("Value"));
                    outputNode.Add(fieldNode);
                    fieldNode.AddAttribute("Time", dataSample.Time);
                    fieldNode.AddAttribute("ForecastTime", forecastStartTime);
                    fieldNode.AddAttribute("ForecastOffset", dataSample.Time - forecastStartTime);
                    fieldNode.AddAttribute("ForecastOffsetSeconds", (dataSample.Time - forecastStartTime).TotalSeconds);
                    // ArrivalTime records the sample's UpdatedTime.
                    fieldNode.AddAttribute("ArrivalTime", dataSample.UpdatedTime);

                    // The six-digit pattern turns 42 into 000042.data. Numbers above 999999 simply
                    // print with more digits.
                    string fileFieldName = string.Format(CultureInfo.InvariantCulture, "{0:000000}.data", fieldIndex);
                    string fileFieldFullName = Path.Combine(context.PublicationDirectory, fileFieldName);
                    fieldNode.AddAttribute("File", Path.GetFileName(fileFieldFullName));

                    // A missing sample is still written, as the field that CreateSpatialField(1,
                    // 1, 1, null) returns, so every Value node has a file.
                    if (dataSample.IsMissing)
                    {
                        // write
                        WriteSpatialField(fileFieldFullName, InfluxDataSampleHelper.CreateSpatialField(1, 1, 1, null));
                    }
                    else
                    {
                        // write
                        WriteSpatialField(fileFieldFullName, dataSample.Value);
                    }
                }
            }
        }

        #endregion //Overrides

        #region Private helpers

        /// <summary>
        /// Writes four header lines, then one line per (k, j) pair with the Z loop outermost, each
        /// line holding XLength space-separated values. A 2×2×1 field gives four header lines and
        /// two data lines of two values each.
        /// </summary>
        private static void WriteSpatialField(string fileName, SpatialField field)
        {
            var builder = new StringBuilder();
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "X Length : {0}", field.XLength));
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "Y Length : {0}", field.YLength));
            builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "Z Length : {0}", field.ZLength));
            builder.AppendLine("Null value : Null");

            // write data
            for (int k = 0; k < field.ZLength; k++)
            {
                for (int j = 0; j < field.YLength; j++)
                {
                    var line = new List<string>();
                    for (int i = 0; i < field.XLength; i++)
                    {
                        // Null cells are written as the literal Null, matching the null marker
                        // declared in the header.
                        if (field[i, j, k] == null)
                        {
                            line.Add("Null");
                        }
                        else
                        {
                            // Invariant culture keeps the decimal point as '.' regardless of the
                            // machine's settings.
                            line.Add(field[i, j, k].Value.ToString(CultureInfo.InvariantCulture));
                        }
                    }

                    builder.AppendLine(String.Join(" ", line.ToArray()));
                }
            }

            // write file
            File.WriteAllText(fileName, builder.ToString());
        }

        #endregion //Private Helpers

    }

}
