/*
 * Reads NetCDF classic-format files by opening the file anew for each public call: Read opens it,
 * parses the header through NetCDFClassicFormat and hands the reader and header to a callback, so
 * no stream or header is kept between calls. GetDataSets and GetFileAttributes use only the
 * header. ReadDataset also reads one variable's values and copies them into a four dimensional
 * array whose unused trailing dimensions have length 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FendaVia.Influx.DataScience
{
    /// <summary>
    /// Reads NetCDF classic (CDF-1) and 64-bit offset (CDF-2) files: their variables (datasets), global attributes and
    /// values.
    /// </summary>
    public class NetCDFReader : INetCDFReader
    {
        /// <summary>
        /// The existence of this file is checked once, at construction, but the file is opened
        /// again on every call, so it can still be removed or changed in between.
        /// </summary>
        private readonly string fileName;

        public NetCDFReader(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("NetCDF file not found.", fileName);
            }

            this.fileName = fileName;
        }

        public IReadOnlyList<NetCDFVariable> GetDataSets()
        {
            // The id of each dataset is its position in the header's variable list.
            return Read((reader, header) => header.Variables.Select((variable, id) =>
            {
                int[] shape = NetCDFClassicFormat.GetShape(header, variable);
                // Each dimension takes its name from the header, its position within the variable,
                // and its length from GetShape at that same position.
                var dimensions = variable.DimensionIds
                    .Select((dimensionId, index) => new NetCDFDatasetDimension(header.Dimensions[dimensionId].Name, index, shape[index]))
                    .ToArray();
                // Attribute names must be unique per variable, because ToDictionary throws on a
                // repeated key. A one-number attribute comes out as a double and a longer number
                // list as double[].
                var attributes = variable.Attributes.ToDictionary(a => a.Name, a => ToObject(a));
                return new NetCDFVariable(id, variable.Name, variable.DimensionIds.Length, NetCDFClassicFormat.ClrType(variable.Type), attributes, dimensions);
            }).ToList());
        }

        public Dictionary<string, string> GetFileAttributes()
        {
            // Numeric global attributes become space-separated text that does not depend on the
            // current culture: the values 1.5 and 2 give "1.5 2".
            return Read((reader, header) => header.Attributes.ToDictionary(a => a.Name, a => ToText(a)));
        }

        public double[,,,] ReadDataset1DValues(string datasetName) => ReadDataset(datasetName, 1);

        public double[,,,] ReadDataset2DValues(string datasetName) => ReadDataset(datasetName, 2);

        public double[,,,] ReadDataset3DValues(string datasetName) => ReadDataset(datasetName, 3);

        public double[,,,] ReadDataset4DValues(string datasetName) => ReadDataset(datasetName, 4);

        /// <summary>
        /// Reads a variable of rank <paramref name="rank"/> into a four dimensional array, its dimensions first and the
        /// missing ones of length 1.
        /// </summary>
        private double[,,,] ReadDataset(string datasetName, int rank)
        {
            return Read((reader, header) =>
            {
                var variable = header.Variables.FirstOrDefault(v => v.Name == datasetName)
                               ?? throw new KeyNotFoundException("No dataset '" + datasetName + "' in " + fileName + ".");
                // Each ReadDatasetND method accepts only a variable of exactly that rank, so a 3-D
                // variable passed to ReadDataset2DValues throws instead of being reshaped.
                if (variable.DimensionIds.Length != rank)
                {
                    throw new InvalidOperationException("The dataset '" + datasetName + "' has " + variable.DimensionIds.Length + " dimensions, not " + rank + ".");
                }

                // Pads the shape with 1s up to four entries: a rank 2 variable of shape [3, 4]
                // gives [3, 4, 1, 1].
                int[] shape = NetCDFClassicFormat.GetShape(header, variable).Concat(Enumerable.Repeat(1, 4 - rank)).ToArray();
                double[] values = NetCDFClassicFormat.ReadValues(reader, header, variable);
                var result = new double[shape[0], shape[1], shape[2], shape[3]];
                int position = 0;
                // Copies the flat values in order with the last index varying fastest, so for
                // shape [3, 4, 1, 1] values[5] lands in result[1, 1, 0, 0].
                for (int a = 0; a < shape[0]; a++)
                {
                    for (int b = 0; b < shape[1]; b++)
                    {
                        for (int c = 0; c < shape[2]; c++)
                        {
                            for (int d = 0; d < shape[3]; d++)
                            {
                                result[a, b, c, d] = values[position++];
                            }
                        }
                    }
                }

                return result;
            });
        }

        private T Read<T>(Func<BinaryReader, NetCDFClassicFormat.Header, T> read)
        {
            using (var stream = File.OpenRead(fileName))
            using (var reader = new BinaryReader(stream))
            {
                var header = NetCDFClassicFormat.ReadHeader(reader);
                // The callback must do all its reading before it returns, because the stream is
                // disposed right after.
                return read(reader, header);
            }
        }

        private static object ToObject(NetCDFClassicFormat.Attribute attribute)
        {
            if (attribute.Value is double[] values)
            {
                // A one-element number list is unwrapped, so callers get a plain double.
                return values.Length == 1 ? values[0] : values;
            }

            return attribute.Value;
        }

        private static string ToText(NetCDFClassicFormat.Attribute attribute)
        {
            if (attribute.Value is double[] values)
            {
                return string.Join(" ", values.Select(v => v.ToString(CultureInfo.InvariantCulture)));
            }

            return (string)attribute.Value;
        }
    }
}
