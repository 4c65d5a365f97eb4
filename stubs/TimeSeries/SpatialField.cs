// Stand-in for the Em2s platform's spatial field (FendaVia.Em2s.TimeSeries): a 3D grid of optional double
// values (the value of a spatial time series at one time), DataContract-serialisable as bytes.
using System.Runtime.Serialization;
using FendaVia.Em2s.TimeSeries.DataSamples;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>A 3D grid of values (x, y, z); two-dimensional fields have a z length of 1.</summary>
    [Serializable]
    [DataContract(Name = "SpatialFieldOf{0}", Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class SpatialField<TValue>
    {
        [NonSerialized]
        [IgnoreDataMember]
        private TValue[,,] values;

        public SpatialField(int xLength, int yLength, int zLength)
        {
            if (xLength < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(xLength));
            }
            if (yLength < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(yLength));
            }
            if (zLength < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(zLength));
            }
            values = new TValue[xLength, yLength, zLength];
        }

        public int XLength => values.GetLength(0);

        public int YLength => values.GetLength(1);

        public int ZLength => values.GetLength(2);

        public int Count => values.Length;

        public TValue this[int x, int y, int z]
        {
            get => values[x, y, z];
            set => values[x, y, z] = value;
        }

        public TValue this[int x, int y]
        {
            get => values[x, y, 0];
            set => values[x, y, 0] = value;
        }

        /// <summary>Every cell value, x then y then z.</summary>
        public IEnumerable<TValue> Cells
        {
            get
            {
                for (int x = 0; x < XLength; x++)
                {
                    for (int y = 0; y < YLength; y++)
                    {
                        for (int z = 0; z < ZLength; z++)
                        {
                            yield return values[x, y, z];
                        }
                    }
                }
            }
        }

        /// <summary>Replaces the grid (same lengths or not) by a copy of the given values.</summary>
        protected void SetValues(TValue[,,] newValues) => values = newValues ?? throw new ArgumentNullException(nameof(newValues));

        protected TValue[,,] GetValues() => values;
    }

    /// <summary>
    /// The value of a spatial time series at one time: a grid of optional doubles, DataContract-serialisable
    /// (as the bytes of <see cref="SerializeData"/>).
    /// </summary>
    [Serializable]
    [DataContract(Namespace = TimeSeriesXmlNamespaces.Em2s)]
    public partial class SpatialField : SpatialField<double?>
    {
        public SpatialField(int xLength)
            : this(xLength, 1)
        {
        }

        public SpatialField(int xLength, int yLength)
            : this(xLength, yLength, 1)
        {
        }

        public SpatialField(int xLength, int yLength, int zLength)
            : base(xLength, yLength, zLength)
        {
        }

        [DataMember(Name = "Values")]
        private byte[] SerializedValues
        {
            get => SerializeData();
            set => SetValues(Deserialize(value).GetValues());
        }

        /// <summary>The values of the cells that have one.</summary>
        public IEnumerable<double> AllValues => Cells.Where(c => c.HasValue).Select(c => c.Value);

        public SpatialField Clone()
        {
            var clone = new SpatialField(XLength, YLength, ZLength);
            Array.Copy(GetValues(), clone.GetValues(), Count);
            return clone;
        }

        /// <summary>Lengths (3 ints) then, per cell, a presence byte and the value.</summary>
        public byte[] SerializeData()
        {
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(XLength);
                writer.Write(YLength);
                writer.Write(ZLength);
                foreach (double? value in Cells)
                {
                    writer.Write(value.HasValue);
                    if (value.HasValue)
                    {
                        writer.Write(value.Value);
                    }
                }
            }
            return stream.ToArray();
        }

        public static SpatialField Deserialize(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            using var reader = new BinaryReader(new MemoryStream(data));
            var field = new SpatialField(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            for (int x = 0; x < field.XLength; x++)
            {
                for (int y = 0; y < field.YLength; y++)
                {
                    for (int z = 0; z < field.ZLength; z++)
                    {
                        if (reader.ReadBoolean())
                        {
                            field[x, y, z] = reader.ReadDouble();
                        }
                    }
                }
            }
            return field;
        }
    }

    /// <summary>Binary form of the spatial fields, for the binary time-series repositories.</summary>
    public sealed partial class SpatialFieldBinarySerializer : IDataSampleValueBinarySerializer<SpatialField>
    {
        private SpatialFieldBinarySerializer()
        {
        }

        public static SpatialFieldBinarySerializer Instance { get; } = new SpatialFieldBinarySerializer();

        public byte[] Serialize(SpatialField value) => value?.SerializeData();

        public SpatialField Deserialize(byte[] data) => data == null ? null : SpatialField.Deserialize(data);
    }
}

namespace FendaVia.Em2s.TimeSeries.DataSamples
{
    /// <summary>Turns the values of a series into bytes and back, for the binary repositories.</summary>
    public partial interface IDataSampleValueBinarySerializer<T>
    {
        byte[] Serialize(T value);

        T Deserialize(byte[] data);
    }
}

namespace FendaVia.Em2s.Collections
{
    /// <summary>Writes and reads the elements of an array of values as bytes.</summary>
    public partial interface IArrayElementBinarySerializer<T>
    {
        /// <summary>The value of an element that was never set.</summary>
        T Zero { get; }

        void Serialize(BinaryWriter writer, T element);

        T Deserialize(BinaryReader reader);
    }

    /// <summary>Elements of an enum type, written as their 32-bit value.</summary>
    public sealed partial class EnumArrayElementBinarySerializer<T> : IArrayElementBinarySerializer<T>
        where T : struct, Enum
    {
        private EnumArrayElementBinarySerializer()
        {
        }

        public static EnumArrayElementBinarySerializer<T> Instance { get; } = new EnumArrayElementBinarySerializer<T>();

        public T Zero => default;

        public void Serialize(BinaryWriter writer, T element) => writer.Write(Convert.ToInt32(element));

        public T Deserialize(BinaryReader reader) => (T)Enum.ToObject(typeof(T), reader.ReadInt32());
    }

    /// <summary>Binary form of two-dimensional arrays: the two lengths then the elements row by row.</summary>
    public static partial class ArrayHelper
    {
        public static byte[] BinarySerialize<T>(this T[,] array, IArrayElementBinarySerializer<T> serializer)
        {
            if (array == null)
            {
                return null;
            }
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(array.GetLength(0));
                writer.Write(array.GetLength(1));
                for (int i = 0; i < array.GetLength(0); i++)
                {
                    for (int j = 0; j < array.GetLength(1); j++)
                    {
                        T element = array[i, j];
                        bool isSet = element != null && !EqualityComparer<T>.Default.Equals(element, serializer.Zero);
                        writer.Write(isSet);
                        if (isSet)
                        {
                            serializer.Serialize(writer, element);
                        }
                    }
                }
            }
            return stream.ToArray();
        }

        public static Array BinaryDeserialize<T>(byte[] data, IArrayElementBinarySerializer<T> serializer)
        {
            if (data == null)
            {
                return null;
            }
            using var reader = new BinaryReader(new MemoryStream(data));
            var array = new T[reader.ReadInt32(), reader.ReadInt32()];
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    array[i, j] = reader.ReadBoolean() ? serializer.Deserialize(reader) : serializer.Zero;
                }
            }
            return array;
        }
    }
}
