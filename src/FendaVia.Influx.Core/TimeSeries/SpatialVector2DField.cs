using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Representation of a spatial vector field, composed of vectors of 2 components (e.g. wind), at multiple points.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontracts.example/timeseries/1.0.0")]
    public class SpatialVector2DField
    {
        // Field that will be actually serialized during remoting (the array cannot be serialized because it is
        // multidimensional).
        [DataMember(Name = "Values")]
        private byte[] valuesSerialized;

        // Actual field, not serialized.
        [NonSerialized]
        [IgnoreDataMember]
        private Vector2D[,,] values;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpatialVector2DField"/> class.
        /// </summary>
        /// <param name="xLength">Length of the X.</param>
        public SpatialVector2DField(int xLength)
            : this(xLength, 1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpatialVector2DField"/> class.
        /// </summary>
        /// <param name="xLength">Length of the X.</param>
        /// <param name="yLength">Length of the Y.</param>
        public SpatialVector2DField(int xLength, int yLength)
            : this(xLength, yLength, 1)
        {
        }

        /// <summary>
        /// Every length must be at least 1, so index 0 is always valid on each axis and the shorter
        /// indexers cannot fail on it.
        /// </summary>
        public SpatialVector2DField(int xLength, int yLength, int zLength)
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

            // All cells start null. AllValues skips them, and serialization writes them as a
            // single flag byte.
            values = new Vector2D[xLength, yLength, zLength];
        }

        internal SpatialVector2DField(byte[] data)
        {
            ValidationHelper.IsNotNull(data, null);
            DeserializeFromBinary(data);
        }

        /// <summary>
        /// Gets the length of the X dimension.
        /// </summary>
        /// <value>
        /// The length of the X dimension.
        /// </value>
        public int XLength
        {
            get
            {
                return this.values.GetLength(0);
            }
        }

        /// <summary>
        /// Gets the length of the Y dimension.
        /// </summary>
        /// <value>
        /// The length of the Y dimension.
        /// </value>
        public int YLength
        {
            get
            {
                return this.values.GetLength(1);
            }
        }

        /// <summary>
        /// Gets the length of the Z dimension.
        /// </summary>
        /// <value>
        /// The length of the Z dimension.
        /// </value>
        public int ZLength
        {
            get
            {
                return this.values.GetLength(2);
            }
        }

        /// <summary>
        /// Gets the values as a readonly IEnumerable.
        /// </summary>
        /// <value>
        ///  The non-null values.
        /// </value>
        public IEnumerable<Vector2D> AllValues
        {
            // Null cells are skipped, so the count can be lower than XLength × YLength × ZLength.
            // Cells are read lazily in x, y, z order during enumeration.
            get
            {
                for (var x = 0; x < this.XLength; x++)
                {
                    for (var y = 0; y < this.YLength; y++)
                    {
                        for (var z = 0; z < this.ZLength; z++)
                        {
                            if (this.values[x, y, z] != null)
                            {
                                yield return this.values[x, y, z];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="Vector2D"/> at the specified x, y and z index.
        /// </summary>
        /// <value>
        /// The <see cref="Vector2D"/>.
        /// </value>
        public Vector2D this[int x, int y, int z]
        {
            get
            {
                // These explicit checks report which index is out of range, instead of the array's
                // IndexOutOfRangeException.
                if ((x < 0) || (x >= this.XLength))
                {
                    throw new ArgumentOutOfRangeException("x");
                }

                if ((y < 0) || (y >= this.YLength))
                {
                    throw new ArgumentOutOfRangeException("y");
                }

                if ((z < 0) || (z >= this.ZLength))
                {
                    throw new ArgumentOutOfRangeException("z");
                }

                return this.values[x, y, z];
            }

            set
            {
                if ((x < 0) || (x >= this.XLength))
                {
                    throw new ArgumentOutOfRangeException("x");
                }

                if ((y < 0) || (y >= this.YLength))
                {
                    throw new ArgumentOutOfRangeException("y");
                }

                if ((z < 0) || (z >= this.ZLength))
                {
                    throw new ArgumentOutOfRangeException("z");
                }

                this.values[x, y, z] = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="Vector2D"/> at the specified x and y index (z index is zero).
        /// </summary>
        /// <value>
        /// The <see cref="Vector2D"/>.
        /// </value>
        public Vector2D this[int x, int y]
        {
            get
            {
                return this[x, y, 0];
            }

            set
            {
                this[x, y, 0] = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="Vector2D"/> at the specified x index (y and z indexes are zero).
        /// </summary>
        /// <value>
        /// The <see cref="Vector2D"/>.
        /// </value>
        public Vector2D this[int x]
        {
            get
            {
                return this[x, 0, 0];
            }

            set
            {
                this[x, 0, 0] = value;
            }
        }

        /// <summary>
        /// Produces the same format that the byte[] constructor reads back.
        /// </summary>
        internal byte[] SerializeData()
        {
            return this.SerializeToBinary();
        }

        /// <summary>
        /// The multidimensional array cannot be a data member, so a flat byte copy is built just
        /// before writing.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            this.valuesSerialized = this.SerializeToBinary();
        }

        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            // The byte copy is only needed while writing and is cleared afterwards rather than
            // kept alongside the array.
            this.valuesSerialized = null;
        }

        /// <summary>
        /// The array is not serialized and no constructor runs on deserialization, so values stays
        /// null until it is rebuilt here from the byte copy.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.DeserializeFromBinary(this.valuesSerialized);
            // The byte copy is dropped once the array is rebuilt, so only one form of the data is
            // kept.
            this.valuesSerialized = null;
        }

        private byte[] SerializeToBinary()
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    writer.Write(this.XLength);
                    writer.Write(this.YLength);
                    writer.Write(this.ZLength);

                    for (int x = 0; x < this.XLength; x++)
                    {
                        for (int y = 0; y < this.YLength; y++)
                        {
                            for (int z = 0; z < this.ZLength; z++)
                            {
                                if (this.values[x, y, z] == null)
                                {
                                    writer.Write(true);
                                }
                                else
                                {
                                    writer.Write(false);
                                    writer.Write(this.values[x, y, z].X);
                                    writer.Write(this.values[x, y, z].Y);
                                }
                            }
                        }
                    }
                }

                // Disposing the writer also closes the stream, but MemoryStream.ToArray still
                // works on a closed stream.
                return memoryStream.ToArray();
            }
        }

        private void DeserializeFromBinary(byte[] data)
        {
            using (var memoryStream = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(memoryStream))
                {
                    // The layout must match SerializeToBinary exactly: three Int32 lengths, then
                    // per cell in x, y, z order a flag (true for null) followed by X and Y doubles
                    // only when the flag is false.
                    int xLength = reader.ReadInt32();
                    int yLength = reader.ReadInt32();
                    int zLength = reader.ReadInt32();

                    // Every cell takes at least one byte, so the dimensions cannot describe more cells than remain.
                    long remaining = memoryStream.Length - memoryStream.Position;
                    // Checking x * y before x * y * z keeps the product in range: short-circuiting
                    // means the triple product is only computed when x * y is at most the
                    // remaining byte count, so multiplying by a z below 2^31 cannot overflow a
                    // long.
                    if (xLength < 1 || yLength < 1 || zLength < 1
                        || (long)xLength * yLength > remaining
                        || (long)xLength * yLength * zLength > remaining)
                    {
                        throw new SerializationException("The serialized field dimensions are invalid.");
                    }

                    this.values = new Vector2D[xLength, yLength, zLength];

                    for (int x = 0; x < xLength; x++)
                    {
                        for (int y = 0; y < yLength; y++)
                        {
                            for (int z = 0; z < zLength; z++)
                            {
                                // Each cell takes 1 byte when null and 17 when set, so a 2×3×1
                                // field is between 12 + 6 = 18 and 12 + 6 × 17 = 114 bytes. Data
                                // shorter than the flags require makes the reader throw
                                // EndOfStreamException.
                                if (!reader.ReadBoolean())
                                {
                                    this.values[x, y, z] = new Vector2D(
                                        reader.ReadDouble(),
                                        reader.ReadDouble());
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
