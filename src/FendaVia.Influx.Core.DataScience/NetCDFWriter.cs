using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.DataScience
{
    /// <summary>
    /// Writes spatial time series into a NetCDF classic (64-bit offset) file: one variable per series, over the record
    /// dimension "time" (seconds since 1970-01-01 UTC) and the spatial dimensions in the order of the dimension pattern
    /// (a vector series gives two variables, its U and V components). Each call rewrites the whole file, so the file is
    /// complete after every call; a series without sample at a time holds NaN there.
    /// </summary>
    public class NetCDFWriter : INetCDFWriter
    {
        /// <summary>
        /// This is the name of both the record dimension and the coordinate variable holding the
        /// record times, and GetVariable gives no data variable this name.
        /// </summary>
        private const string TimeDimensionName = "time";

        private readonly string fileName;
        /// <summary>
        /// Holds the spatial axis letters in the pattern's order with t removed. Flatten and Save
        /// look each letter up in VariableData.Lengths, so this must hold exactly x, y and z once
        /// each.
        /// </summary>
        private readonly char[] spatialOrder;
        /// <summary>
        /// Holds the union of the sample times of all series; its sorted order gives each time its
        /// record index in the file.
        /// </summary>
        private readonly SortedSet<DateTime> times = new SortedSet<DateTime>();
        /// <summary>
        /// Variables are kept in creation order, which is also their order after time in the
        /// written header.
        /// </summary>
        private readonly List<VariableData> variables = new List<VariableData>();

        public NetCDFWriter(string fileName, DimensionPattern dimensionPattern)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            this.fileName = fileName;
            DimensionPattern = dimensionPattern;
            // For a pattern whose name is TZYX this gives z, y, x, which makes x the
            // fastest-varying axis in the file.
            spatialOrder = dimensionPattern.ToString().ToLowerInvariant().Where(c => c != 't').ToArray();
        }

        public DimensionPattern DimensionPattern { get; }

        public void AddAttributes(SpatialTimeSeries timeSeries, params NetCDFWriterAttribute[] attributes)
        {
            if (timeSeries == null)
            {
                throw new ArgumentNullException(nameof(timeSeries));
            }

            // Only variables already created by samples of this series receive the attributes. For
            // a vector series both the _u and _v variables get them, and attributes given before
            // the first sample are not kept.
            foreach (var variable in variables.Where(v => v.TimeSeriesId == timeSeries.Id))
            {
                foreach (var attribute in attributes ?? Array.Empty<NetCDFWriterAttribute>())
                {
                    // An attribute name given again replaces the earlier attribute, including the
                    // _FillValue and long_name set by GetVariable.
                    variable.Attributes.RemoveAll(a => a.Name == attribute.AttributeName);
                    variable.Attributes.Add(ToAttribute(attribute.AttributeName, attribute.Value));
                }
            }

            // Saves even when no variable matched, so the file reflects the in-memory state right
            // after the call.
            Save();
        }

        public void WriteSpatialDataSamples(SpatialTimeSeries timeSeries, DataSample<SpatialField>[] dataSamples)
        {
            if (timeSeries == null)
            {
                throw new ArgumentNullException(nameof(timeSeries));
            }

            // Null, missing and valueless samples are skipped and add no record time. A later
            // sample at an already stored time replaces that time's grid.
            foreach (var sample in (dataSamples ?? Array.Empty<DataSample<SpatialField>>()).Where(s => s != null && !s.IsMissing && s.Value != null))
            {
                var field = sample.Value;
                // The variable is looked up per sample, so a grid that differs from the first
                // sample's grid throws inside the loop. Samples handled before that stay in
                // memory, but this call does not save the file.
                var variable = GetVariable(timeSeries.Id, timeSeries.Name, field.XLength, field.YLength, field.ZLength);
                // Cells with no value become NaN, which matches the _FillValue attribute.
                variable.Values[sample.Time] = Flatten(variable, (x, y, z) => field[x, y, z] ?? double.NaN);
                // The set ignores a time already present, for example one added earlier by another
                // series.
                times.Add(sample.Time);
            }

            Save();
        }

        public void WriteSpatialDataSamples(SpatialVector2DTimeSeries timeSeries, DataSample<SpatialVector2DField>[] dataSamples)
        {
            if (timeSeries == null)
            {
                throw new ArgumentNullException(nameof(timeSeries));
            }

            foreach (var sample in (dataSamples ?? Array.Empty<DataSample<SpatialVector2DField>>()).Where(s => s != null && !s.IsMissing && s.Value != null))
            {
                var field = sample.Value;
                // The two components become separate variables named after the series with _u and
                // _v, sharing one grid and the same record times.
                var u = GetVariable(timeSeries.Id, timeSeries.Name + "_u", field.XLength, field.YLength, field.ZLength);
                var v = GetVariable(timeSeries.Id, timeSeries.Name + "_v", field.XLength, field.YLength, field.ZLength);
                u.Values[sample.Time] = Flatten(u, (x, y, z) => field[x, y, z]?.X ?? double.NaN);
                v.Values[sample.Time] = Flatten(v, (x, y, z) => field[x, y, z]?.Y ?? double.NaN);
                times.Add(sample.Time);
            }

            Save();
        }

        private VariableData GetVariable(Guid timeSeriesId, string name, int xLength, int yLength, int zLength)
        {
            string variableName = ToVariableName(name);
            // A variable is found by its series id and sanitized base name, not by its final
            // unique name.
            var variable = variables.FirstOrDefault(v => v.TimeSeriesId == timeSeriesId && v.BaseName == variableName);
            if (variable != null)
            {
                // Every sample of a variable must have the grid of its first sample, because Save
                // writes one fixed shape per variable.
                if (variable.Lengths['x'] != xLength || variable.Lengths['y'] != yLength || variable.Lengths['z'] != zLength)
                {
                    throw new InvalidOperationException("The grid of '" + name + "' changed between samples.");
                }

                return variable;
            }

            string uniqueName = variableName;
            // Appends _1, _2 and so on until the name differs from every variable and from time.
            // Two series both named Wind speed give Wind_speed and Wind_speed_1, and a series
            // named time gives time_1.
            for (int i = 1; variables.Any(v => v.Name == uniqueName) || uniqueName == TimeDimensionName; i++)
            {
                uniqueName = variableName + "_" + i.ToString(CultureInfo.InvariantCulture);
            }

            variable = new VariableData
            {
                TimeSeriesId = timeSeriesId,
                BaseName = variableName,
                Name = uniqueName,
                Lengths = new Dictionary<char, int> { ['x'] = xLength, ['y'] = yLength, ['z'] = zLength }
            };
            // The fill value is the NaN that Save writes for absent cells and records.
            variable.Attributes.Add(new NetCDFClassicFormat.Attribute { Name = "_FillValue", Type = NetCDFClassicFormat.NcDouble, Value = new[] { double.NaN } });
            // long_name keeps the unsanitized name and falls back to the file variable name when
            // the name is null.
            variable.Attributes.Add(new NetCDFClassicFormat.Attribute { Name = "long_name", Type = NetCDFClassicFormat.NcChar, Value = name ?? uniqueName });
            variables.Add(variable);
            return variable;
        }

        /// <summary>
        /// Turns one grid into a flat array in file order, visiting the axes in spatialOrder with
        /// the last axis fastest.
        /// </summary>
        private double[] Flatten(VariableData variable, Func<int, int, int, double> value)
        {
            var lengths = spatialOrder.Select(axis => variable.Lengths[axis]).ToArray();
            var values = new double[lengths.Aggregate(1, (p, l) => p * l)];
            var index = new int[3];
            int position = 0;
            for (index[0] = 0; index[0] < lengths[0]; index[0]++)
            {
                for (index[1] = 0; index[1] < lengths[1]; index[1]++)
                {
                    for (index[2] = 0; index[2] < lengths[2]; index[2]++)
                    {
                        // Maps the loop position back to x, y and z. With order z, y, x and
                        // lengths 2, 3, 4, cell (x, y, z) lands at z * 12 + y * 4 + x among 24
                        // values.
                        int x = index[Array.IndexOf(spatialOrder, 'x')];
                        int y = index[Array.IndexOf(spatialOrder, 'y')];
                        int z = index[Array.IndexOf(spatialOrder, 'z')];
                        values[position++] = value(x, y, z);
                    }
                }
            }

            return values;
        }

        private void Save()
        {
            // The header is built anew on each save from times and variables, so dimensions and
            // variable ids follow the current state. NumRecs is the count of distinct sample
            // times.
            var header = new NetCDFClassicFormat.Header { NumRecs = times.Count };
            // Dimension 0 has length 0, which marks it as the record dimension of the classic
            // format; its actual length comes from NumRecs.
            header.Dimensions.Add(new NetCDFClassicFormat.Dimension { Name = TimeDimensionName, Length = 0 });
            header.Attributes.Add(new NetCDFClassicFormat.Attribute { Name = "Conventions", Type = NetCDFClassicFormat.NcChar, Value = "CF-1.6" });
            header.Attributes.Add(new NetCDFClassicFormat.Attribute { Name = "DimensionPattern", Type = NetCDFClassicFormat.NcChar, Value = DimensionPattern.ToString() });

            // The time coordinate is variable 0 and runs over the record dimension only.
            var timeVariable = new NetCDFClassicFormat.Variable { Name = TimeDimensionName, DimensionIds = new[] { 0 } };
            timeVariable.Attributes.Add(new NetCDFClassicFormat.Attribute { Name = "units", Type = NetCDFClassicFormat.NcChar, Value = "seconds since 1970-01-01 00:00:00" });
            timeVariable.Attributes.Add(new NetCDFClassicFormat.Attribute { Name = "calendar", Type = NetCDFClassicFormat.NcChar, Value = "gregorian" });
            header.Variables.Add(timeVariable);

            var variableData = new Dictionary<NetCDFClassicFormat.Variable, VariableData>();
            foreach (var variable in variables)
            {
                // Every data variable starts with the record dimension, followed by one dimension
                // per spatial axis in pattern order.
                var dimensionIds = new List<int> { 0 };
                foreach (char axis in spatialOrder)
                {
                    dimensionIds.Add(GetDimension(header, axis.ToString(), variable.Lengths[axis]));
                }

                var definition = new NetCDFClassicFormat.Variable { Name = variable.Name, DimensionIds = dimensionIds.ToArray() };
                definition.Attributes.AddRange(variable.Attributes);
                header.Variables.Add(definition);
                // This map is keyed by the definitions built here, so the write callback can find
                // the in-memory data of the variable it is handed.
                variableData[definition] = variable;
            }

            // Record index r in the file stands for recordTimes[r], the r-th earliest sample time.
            var recordTimes = times.ToArray();
            string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(directory))
            {
                // Creates the target folder when it is missing; FileMode.Create then truncates any
                // earlier file so the whole content is written anew.
                Directory.CreateDirectory(directory);
            }

            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                // The callback receives one variable and one record index and must write that
                // variable's values for that record.
                NetCDFClassicFormat.Write(stream, header, (writer, definition, record) =>
                {
                    if (definition == timeVariable)
                    {
                        // Stored times are taken as UTC without conversion, whatever their Kind: a
                        // time one day after the Unix epoch becomes 86400 seconds.
                        NetCDFClassicFormat.WriteValue(writer, NetCDFClassicFormat.NcDouble,
                            (DateTime.SpecifyKind(recordTimes[record], DateTimeKind.Utc) - DateTime.UnixEpoch).TotalSeconds);
                        return;
                    }

                    var data = variableData[definition];
                    // A series with no sample at this record time gets a full grid of NaN, so
                    // every record keeps the same size.
                    if (data.Values.TryGetValue(recordTimes[record], out var values))
                    {
                        foreach (double value in values)
                        {
                            NetCDFClassicFormat.WriteValue(writer, NetCDFClassicFormat.NcDouble, value);
                        }
                    }
                    else
                    {
                        // This is x * y * z cells, the same count Flatten produces for this
                        // variable.
                        int count = data.Lengths.Values.Aggregate(1, (p, l) => p * l);
                        for (int i = 0; i < count; i++)
                        {
                            NetCDFClassicFormat.WriteValue(writer, NetCDFClassicFormat.NcDouble, double.NaN);
                        }
                    }
                });
            }
        }

        private static int GetDimension(NetCDFClassicFormat.Header header, string axis, int length)
        {
            // Reuses the first existing dimension of this axis that has the requested length, so
            // variables on equal grids share dimensions.
            for (int i = 0; i < header.Dimensions.Count; i++)
            {
                var dimension = header.Dimensions[i];
                if (dimension.Length == length && (dimension.Name == axis || dimension.Name.StartsWith(axis + "_", StringComparison.Ordinal)))
                {
                    return i;
                }
            }

            // Otherwise a new dimension is numbered by how many dimensions of this axis already
            // exist: with x of length 10 present, length 20 gives x_1 and then length 30 gives
            // x_2.
            int count = header.Dimensions.Count(d => d.Name == axis || d.Name.StartsWith(axis + "_", StringComparison.Ordinal));
            header.Dimensions.Add(new NetCDFClassicFormat.Dimension
            {
                Name = count == 0 ? axis : axis + "_" + count.ToString(CultureInfo.InvariantCulture),
                Length = length
            });
            return header.Dimensions.Count - 1;
        }

        private static NetCDFClassicFormat.Attribute ToAttribute(string name, object value)
        {
            switch (value)
            {
                // Integer values are typed NcInt but, like every number here, are held as a
                // one-element double array.
                case int or short or long or byte:
                    return new NetCDFClassicFormat.Attribute { Name = name, Type = NetCDFClassicFormat.NcInt, Value = new[] { Convert.ToDouble(value, CultureInfo.InvariantCulture) } };
                case double or float or decimal:
                    return new NetCDFClassicFormat.Attribute { Name = name, Type = NetCDFClassicFormat.NcDouble, Value = new[] { Convert.ToDouble(value, CultureInfo.InvariantCulture) } };
                // Anything else, such as text, a DateTime or null, is written as invariant-culture
                // text, and null gives an empty string.
                default:
                    return new NetCDFClassicFormat.Attribute { Name = name, Type = NetCDFClassicFormat.NcChar, Value = Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty };
            }
        }

        private static string ToVariableName(string name)
        {
            var builder = new StringBuilder();
            foreach (char c in name ?? string.Empty)
            {
                // Keeps ASCII letters and digits and turns every other character into an
                // underscore, so Wind speed becomes Wind_speed.
                builder.Append(char.IsLetterOrDigit(c) && c < 128 ? c : '_');
            }

            // A name that is empty or starts with a digit or underscore gets a leading v: 2m temp
            // becomes v2m_temp, and an empty name becomes v.
            if (builder.Length == 0 || !char.IsLetter(builder[0]))
            {
                builder.Insert(0, 'v');
            }

            return builder.ToString();
        }

        /// <summary>
        /// Holds the in-memory state of one file variable between saves.
        /// </summary>
        private sealed class VariableData
        {
            public Guid TimeSeriesId { get; set; }

            /// <summary>
            /// This is the sanitized series name used to find the variable again, while Name may
            /// carry a numeric suffix.
            /// </summary>
            public string BaseName { get; set; }

            public string Name { get; set; }

            /// <summary>
            /// Grid size per axis, keyed by 'x', 'y' and 'z'.
            /// </summary>
            public Dictionary<char, int> Lengths { get; set; }

            public List<NetCDFClassicFormat.Attribute> Attributes { get; } = new List<NetCDFClassicFormat.Attribute>();

            /// <summary>
            /// Stores a flattened grid per sample time in Flatten order; record times missing here
            /// are written as NaN.
            /// </summary>
            public Dictionary<DateTime, double[]> Values { get; } = new Dictionary<DateTime, double[]>();
        }
    }
}
