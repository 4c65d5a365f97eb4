/*
 * Reads and writes NetCDF classic files, version 1 with 32-bit offsets and version 2 with 64-bit
 * offsets. Header holds the dimensions, global attributes and variables, and computes each
 * variable's data size and the size of one record. Write first fills in each variable's VSize and
 * Begin, which the header stores, then writes the header and hands each variable and record to a
 * callback that writes the values. ReadHeader parses the same layout back. ReadValues then seeks
 * to a variable's Begin, stepping by RecordSize between records, and returns its values as
 * doubles. Integers are big-endian, and names, attribute values and data are padded to multiples
 * of 4 bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace FendaVia.Influx.DataScience
{
    /// <summary>
    /// The NetCDF classic binary format (CDF-1 and CDF-2 "64-bit offset"): a header of dimensions, attributes and
    /// variables, then the fixed-size variables' data, then the records of the record (unlimited) dimension. Values are
    /// big-endian.
    /// </summary>
    internal static class NetCDFClassicFormat
    {
        /// <summary>
        /// Type codes as stored in the file's type fields.
        /// </summary>
        public const int NcByte = 1;
        public const int NcChar = 2;
        public const int NcShort = 3;
        public const int NcInt = 4;
        public const int NcFloat = 5;
        public const int NcDouble = 6;

        /// <summary>
        /// Tags that open the header's dimension, variable and attribute lists; an absent list is
        /// written as two zeros in place of the tag and the count.
        /// </summary>
        private const int NcDimension = 10;
        private const int NcVariable = 11;
        private const int NcAttribute = 12;

        internal sealed class Dimension
        {
            public string Name { get; set; }

            /// <summary>Gets or sets the length; 0 for the record (unlimited) dimension.</summary>
            public int Length { get; set; }
        }

        internal sealed class Attribute
        {
            public string Name { get; set; }

            public int Type { get; set; }

            /// <summary>Gets or sets the value: a string (NC_CHAR), or an array of numbers.</summary>
            public object Value { get; set; }
        }

        internal sealed class Variable
        {
            public string Name { get; set; }

            public int[] DimensionIds { get; set; } = Array.Empty<int>();

            public List<Attribute> Attributes { get; } = new List<Attribute>();

            public int Type { get; set; } = NcDouble;

            /// <summary>
            /// Bytes of the variable's data, or of one record's data for a record variable, padded
            /// to 4. Write computes it, and ReadHeader takes it from the file.
            /// </summary>
            public long VSize { get; set; }

            /// <summary>
            /// File offset of the data, or of the first record for a record variable.
            /// </summary>
            public long Begin { get; set; }
        }

        internal sealed class Header
        {
            public int Version { get; set; } = 2;

            /// <summary>
            /// Number of records; GetShape uses it as the record dimension's length.
            /// </summary>
            public int NumRecs { get; set; }

            public List<Dimension> Dimensions { get; } = new List<Dimension>();

            public List<Attribute> Attributes { get; } = new List<Attribute>();

            public List<Variable> Variables { get; } = new List<Variable>();

            /// <summary>
            /// Only the first dimension can be the record one, so only it is checked; a variable
            /// with no dimensions is never a record variable.
            /// </summary>
            public bool IsRecordVariable(Variable variable)
                => variable.DimensionIds.Length > 0 && Dimensions[variable.DimensionIds[0]].Length == 0;

            /// <summary>The bytes of a variable's data (of one record, for a record variable), before padding.</summary>
            public long DataSize(Variable variable)
                => variable.DimensionIds.Where((id, index) => !(index == 0 && Dimensions[id].Length == 0))
                    .Aggregate((long)TypeSize(variable.Type), (product, id) => product * Dimensions[id].Length);

            /// <summary>
            /// Sum of the record variables' padded VSize, except that a single record variable's
            /// records follow each other without padding. DataSize leaves out the record dimension
            /// and multiplies the type size by the other lengths. For example, a float a over x=3
            /// takes 12 bytes, and a short b over x=3 takes 2 × 3 = 6 bytes, with a VSize of 8.
            /// Together they give 20; b alone gives 6.
            /// </summary>
            public long RecordSize => Variables.Count(IsRecordVariable) == 1
                ? DataSize(Variables.Single(IsRecordVariable))
                : Variables.Where(IsRecordVariable).Sum(v => v.VSize);
        }

        public static int TypeSize(int type) => type switch
        {
            NcByte or NcChar => 1,
            NcShort => 2,
            NcInt or NcFloat => 4,
            NcDouble => 8,
            _ => throw new InvalidDataException("Unknown NetCDF type " + type + ".")
        };

        /// <summary>
        /// NC_BYTE is signed, hence sbyte; unknown codes map to object instead of throwing.
        /// </summary>
        public static Type ClrType(int type) => type switch
        {
            NcByte => typeof(sbyte),
            NcChar => typeof(char),
            NcShort => typeof(short),
            NcInt => typeof(int),
            NcFloat => typeof(float),
            NcDouble => typeof(double),
            _ => typeof(object)
        };

        /// <summary>
        /// Writes a complete file: the header (with the variables' sizes and offsets computed here), then the data that
        /// <paramref name="writeData"/> writes for each variable (and each record of the record variables).
        /// </summary>
        public static void Write(Stream stream, Header header, Action<BinaryWriter, Variable, int> writeData)
        {
            // VSize is set first because the header measured next stores it.
            foreach (var variable in header.Variables)
            {
                variable.VSize = Pad4(header.DataSize(variable));
            }

            // The header's size depends on its names and attributes but not on the Begin values,
            // which take a fixed 4 or 8 bytes for the version. Measuring it while Begin is still
            // unset therefore gives the final size.
            long headerSize = MeasureHeader(header);
            long offset = headerSize;
            // Non-record data follows the header in variable order. Each record variable's Begin
            // then marks its place in the first record, and record k lies at Begin + k ×
            // RecordSize. Example: a 200-byte header, a non-record variable of VSize 24, then
            // record variables a (12) and b (8) give Begin values of 200, 224 and 236. Record 2 of
            // b is at 236 + 2 × 20 = 276.
            foreach (var variable in header.Variables.Where(v => !header.IsRecordVariable(v)))
            {
                variable.Begin = offset;
                offset += variable.VSize;
            }

            foreach (var variable in header.Variables.Where(header.IsRecordVariable))
            {
                variable.Begin = offset;
                offset += variable.VSize;
            }

            // leaveOpen keeps the caller's stream open; at the end the writer is flushed, not
            // disposed.
            var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true);
            WriteHeader(writer, header);
            foreach (var variable in header.Variables.Where(v => !header.IsRecordVariable(v)))
            {
                // For non-record variables the callback gets -1 as the record index, and the data
                // is padded with zeros up to VSize.
                WriteWithPadding(writer, variable, () => writeData(writer, variable, -1));
            }

            var recordVariables = header.Variables.Where(header.IsRecordVariable).ToList();
            // Records are interleaved: each record holds one slice of every record variable, in
            // variable order.
            for (int record = 0; record < header.NumRecs; record++)
            {
                foreach (var variable in recordVariables)
                {
                    int recordIndex = record;
                    // A single record variable is written without padding, which matches the
                    // unpadded RecordSize in that case.
                    if (recordVariables.Count == 1)
                    {
                        writeData(writer, variable, recordIndex);
                        continue;
                    }

                    WriteWithPadding(writer, variable, () => writeData(writer, variable, recordIndex));
                }
            }

            writer.Flush();
        }

        public static Header ReadHeader(BinaryReader reader)
        {
            var magic = reader.ReadBytes(4);
            // The magic is "CDF" followed by the version byte, 1 or 2; a stream shorter than 4
            // bytes also fails here.
            if (magic.Length < 4 || magic[0] != 'C' || magic[1] != 'D' || magic[2] != 'F' || (magic[3] != 1 && magic[3] != 2))
            {
                throw new InvalidDataException("Not a NetCDF classic file.");
            }

            var header = new Header { Version = magic[3], NumRecs = ReadInt(reader) };

            int tag = ReadInt(reader);
            int count = ReadInt(reader);
            // When the tag isn't the dimension tag, as for an absent list, the count is read and
            // not used.
            if (tag == NcDimension)
            {
                for (int i = 0; i < count; i++)
                {
                    header.Dimensions.Add(new Dimension { Name = ReadName(reader), Length = ReadInt(reader) });
                }
            }

            header.Attributes.AddRange(ReadAttributes(reader));

            tag = ReadInt(reader);
            count = ReadInt(reader);
            if (tag == NcVariable)
            {
                for (int i = 0; i < count; i++)
                {
                    var variable = new Variable { Name = ReadName(reader) };
                    int rank = ReadInt(reader);
                    variable.DimensionIds = Enumerable.Range(0, rank).Select(_ => ReadInt(reader)).ToArray();
                    variable.Attributes.AddRange(ReadAttributes(reader));
                    variable.Type = ReadInt(reader);
                    // VSize is read as unsigned, so a 32-bit value above int.MaxValue does not
                    // turn negative. Begin is 32-bit unsigned in version 1 and 64-bit in version
                    // 2.
                    variable.VSize = (uint)ReadInt(reader);
                    variable.Begin = header.Version == 1 ? (uint)ReadInt(reader) : ReadLong(reader);
                    header.Variables.Add(variable);
                }
            }

            return header;
        }

        /// <summary>
        /// Reads all the values of a variable as doubles, the record dimension first (slowest) for a record variable.
        /// </summary>
        public static double[] ReadValues(BinaryReader reader, Header header, Variable variable)
        {
            // The shape uses NumRecs for the record dimension, so total covers every record.
            // Example: a record dimension with NumRecs 5 × x=3 gives 15 values, 3 per record.
            int[] shape = GetShape(header, variable);
            long total = shape.Aggregate(1L, (product, length) => product * length);
            var values = new double[total];
            int size = TypeSize(variable.Type);

            if (header.IsRecordVariable(variable))
            {
                // Each record's slice is read at Begin + record × RecordSize, which skips the
                // other record variables' data between records; the array fills record by record.
                long perRecord = shape.Skip(1).Aggregate(1L, (product, length) => product * length);
                for (int record = 0; record < header.NumRecs; record++)
                {
                    reader.BaseStream.Position = variable.Begin + record * header.RecordSize;
                    for (long i = 0; i < perRecord; i++)
                    {
                        values[record * perRecord + i] = ReadValue(reader, variable.Type);
                    }
                }
            }
            else
            {
                reader.BaseStream.Position = variable.Begin;
                for (long i = 0; i < total; i++)
                {
                    values[i] = ReadValue(reader, variable.Type);
                }
            }

            return values;
        }

        public static int[] GetShape(Header header, Variable variable)
            => variable.DimensionIds.Select(id => header.Dimensions[id].Length == 0 ? header.NumRecs : header.Dimensions[id].Length).ToArray();

        /// <summary>
        /// The value is cast to the target type, so a double loses its fraction for integer types,
        /// and range is not checked. NC_BYTE and NC_CHAR fall to the default and are written as one
        /// byte.
        /// </summary>
        public static void WriteValue(BinaryWriter writer, int type, double value)
        {
            switch (type)
            {
                case NcDouble: WriteBigEndian(writer, BitConverter.GetBytes(value)); break;
                case NcFloat: WriteBigEndian(writer, BitConverter.GetBytes((float)value)); break;
                case NcInt: WriteBigEndian(writer, BitConverter.GetBytes((int)value)); break;
                case NcShort: WriteBigEndian(writer, BitConverter.GetBytes((short)value)); break;
                default: writer.Write((byte)(sbyte)value); break;
            }
        }

        /// <summary>
        /// Reads what WriteValue writes: NC_BYTE, NC_CHAR and any unknown code read one signed
        /// byte.
        /// </summary>
        private static double ReadValue(BinaryReader reader, int type)
        {
            switch (type)
            {
                case NcDouble: return BitConverter.ToDouble(ReadBigEndian(reader, 8), 0);
                case NcFloat: return BitConverter.ToSingle(ReadBigEndian(reader, 4), 0);
                case NcInt: return BitConverter.ToInt32(ReadBigEndian(reader, 4), 0);
                case NcShort: return BitConverter.ToInt16(ReadBigEndian(reader, 2), 0);
                default: return (sbyte)reader.ReadByte();
            }
        }

        /// <summary>
        /// Pads by measuring what the callback wrote; when that is VSize bytes or more, nothing is
        /// added.
        /// </summary>
        private static void WriteWithPadding(BinaryWriter writer, Variable variable, Action write)
        {
            long start = writer.BaseStream.Position;
            write();
            long written = writer.BaseStream.Position - start;
            for (long i = written; i < variable.VSize; i++)
            {
                writer.Write((byte)0);
            }
        }

        /// <summary>
        /// Writes the header to a scratch stream only to count its bytes; Write relies on this
        /// giving the same count as the real header.
        /// </summary>
        private static long MeasureHeader(Header header)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                WriteHeader(writer, header);
                writer.Flush();
                return stream.Length;
            }
        }

        private static void WriteHeader(BinaryWriter writer, Header header)
        {
            writer.Write(new byte[] { (byte)'C', (byte)'D', (byte)'F', (byte)header.Version });
            WriteInt(writer, header.NumRecs);

            if (header.Dimensions.Count == 0)
            {
                WriteInt(writer, 0);
                WriteInt(writer, 0);
            }
            else
            {
                WriteInt(writer, NcDimension);
                WriteInt(writer, header.Dimensions.Count);
                foreach (var dimension in header.Dimensions)
                {
                    WriteName(writer, dimension.Name);
                    WriteInt(writer, dimension.Length);
                }
            }

            WriteAttributes(writer, header.Attributes);

            if (header.Variables.Count == 0)
            {
                WriteInt(writer, 0);
                WriteInt(writer, 0);
                return;
            }

            WriteInt(writer, NcVariable);
            WriteInt(writer, header.Variables.Count);
            foreach (var variable in header.Variables)
            {
                WriteName(writer, variable.Name);
                WriteInt(writer, variable.DimensionIds.Length);
                foreach (int id in variable.DimensionIds)
                {
                    WriteInt(writer, id);
                }

                WriteAttributes(writer, variable.Attributes);
                WriteInt(writer, variable.Type);
                // VSize is capped at int.MaxValue to fit its 4-byte field. Begin takes 4 bytes in
                // version 1 and 8 in version 2, which keeps the header's size independent of the
                // offsets.
                WriteInt(writer, (int)Math.Min(variable.VSize, int.MaxValue));
                if (header.Version == 1)
                {
                    WriteInt(writer, (int)variable.Begin);
                }
                else
                {
                    WriteBigEndian(writer, BitConverter.GetBytes(variable.Begin));
                }
            }
        }

        private static void WriteAttributes(BinaryWriter writer, List<Attribute> attributes)
        {
            if (attributes.Count == 0)
            {
                WriteInt(writer, 0);
                WriteInt(writer, 0);
                return;
            }

            WriteInt(writer, NcAttribute);
            WriteInt(writer, attributes.Count);
            foreach (var attribute in attributes)
            {
                WriteName(writer, attribute.Name);
                WriteInt(writer, attribute.Type);
                // A char attribute stores the UTF-8 bytes of its string (empty for null), and its
                // count is the byte length. Other types need a double[] Value, and WriteValue
                // converts each value to the attribute's type.
                if (attribute.Type == NcChar)
                {
                    var bytes = Encoding.UTF8.GetBytes((string)attribute.Value ?? string.Empty);
                    WriteInt(writer, bytes.Length);
                    writer.Write(bytes);
                    WritePadding(writer, bytes.Length);
                }
                else
                {
                    var values = (double[])attribute.Value;
                    WriteInt(writer, values.Length);
                    foreach (double value in values)
                    {
                        WriteValue(writer, attribute.Type, value);
                    }

                    // Padding counts bytes, not values: three shorts take 6 bytes, followed by 2
                    // zeros.
                    WritePadding(writer, values.Length * TypeSize(attribute.Type));
                }
            }
        }

        private static List<Attribute> ReadAttributes(BinaryReader reader)
        {
            var attributes = new List<Attribute>();
            int tag = ReadInt(reader);
            int count = ReadInt(reader);
            // When the tag isn't the attribute tag, as for an absent list written as two zeros,
            // the count is read and the list is empty.
            if (tag != NcAttribute)
            {
                return attributes;
            }

            for (int i = 0; i < count; i++)
            {
                var attribute = new Attribute { Name = ReadName(reader), Type = ReadInt(reader) };
                int length = ReadInt(reader);
                if (attribute.Type == NcChar)
                {
                    // Trailing NUL characters are trimmed from char attributes. Numeric attributes
                    // come back as double[] whatever their stored type, the same form
                    // WriteAttributes expects.
                    attribute.Value = Encoding.UTF8.GetString(reader.ReadBytes(length)).TrimEnd('\0');
                    SkipPadding(reader, length);
                }
                else
                {
                    attribute.Value = Enumerable.Range(0, length).Select(_ => ReadValue(reader, attribute.Type)).ToArray();
                    SkipPadding(reader, length * TypeSize(attribute.Type));
                }

                attributes.Add(attribute);
            }

            return attributes;
        }

        /// <summary>
        /// A name is its byte length, its UTF-8 bytes, then zeros up to a multiple of 4: "time"
        /// takes 4 + 4 bytes, and "lat2x" takes 4 + 8.
        /// </summary>
        private static void WriteName(BinaryWriter writer, string name)
        {
            var bytes = Encoding.UTF8.GetBytes(name);
            WriteInt(writer, bytes.Length);
            writer.Write(bytes);
            WritePadding(writer, bytes.Length);
        }

        private static string ReadName(BinaryReader reader)
        {
            int length = ReadInt(reader);
            var name = Encoding.UTF8.GetString(reader.ReadBytes(length));
            SkipPadding(reader, length);
            return name;
        }

        /// <summary>
        /// Writes zeros from length up to the next multiple of 4: 5 gives 3 zeros, and 8 gives
        /// none.
        /// </summary>
        private static void WritePadding(BinaryWriter writer, long length)
        {
            for (long i = length; i % 4 != 0; i++)
            {
                writer.Write((byte)0);
            }
        }

        private static void SkipPadding(BinaryReader reader, long length)
        {
            long padding = Pad4(length) - length;
            if (padding > 0)
            {
                reader.ReadBytes((int)padding);
            }
        }

        /// <summary>
        /// Rounds up to a multiple of 4: 0 stays 0, 5 becomes 8, and 8 stays 8.
        /// </summary>
        private static long Pad4(long length) => (length + 3) / 4 * 4;

        private static void WriteInt(BinaryWriter writer, int value) => WriteBigEndian(writer, BitConverter.GetBytes(value));

        private static int ReadInt(BinaryReader reader) => BitConverter.ToInt32(ReadBigEndian(reader, 4), 0);

        private static long ReadLong(BinaryReader reader) => BitConverter.ToInt64(ReadBigEndian(reader, 8), 0);

        private static void WriteBigEndian(BinaryWriter writer, byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            writer.Write(bytes);
        }

        private static byte[] ReadBigEndian(BinaryReader reader, int count)
        {
            var bytes = reader.ReadBytes(count);
            // A short read means the stream ended inside a value, so it throws instead of building
            // a number from too few bytes.
            if (bytes.Length < count)
            {
                throw new EndOfStreamException();
            }

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return bytes;
        }
    }
}
