// Stand-in for the Em2s platform's compression helpers (byte and array compression, bitmap colour reduction for PNG output).
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using FendaVia.Em2s.Collections;
using IOCompressionLevel = System.IO.Compression.CompressionLevel;

namespace FendaVia.Em2s.Collections
{
    /// <summary>Compression format of a compressed block.</summary>
    public enum CompressionAlgorithm
    {
        None = 0,
        Deflate = 1,
        GZip = 2,
        Brotli = 3,
    }

    /// <summary>Effort spent compressing.</summary>
    public enum CompressionLevel
    {
        None = 0,
        Fastest = 1,
        Optimal = 2,
        Maximum = 3,
    }
}

namespace FendaVia.Em2s
{
    /// <summary>
    /// Compresses bytes and arrays. A compressed block is one byte naming the <see cref="CompressionAlgorithm"/> followed by
    /// the compressed data, so the readers need not be told the algorithm.
    /// </summary>
    public static partial class CompressionHelper
    {
        public static byte[] Compress(byte[] data, CompressionAlgorithm algorithm, Collections.CompressionLevel level)
        {
            if (data == null)
            {
                return null;
            }
            using var output = new MemoryStream();
            output.WriteByte((byte)algorithm);
            using (Stream compressor = CreateCompressor(output, algorithm, level))
            {
                compressor.Write(data, 0, data.Length);
            }
            return output.ToArray();
        }

        /// <summary>Compresses a two-dimensional array written element by element with the serializer.</summary>
        public static byte[] Compress<T>(T[,] array, CompressionAlgorithm algorithm, Collections.CompressionLevel level, IArrayElementBinarySerializer<T> serializer)
            => array == null ? null : Compress(ArrayHelper.BinarySerialize(array, serializer), algorithm, level);

        /// <summary>Reads back a block written by <see cref="Compress(byte[], CompressionAlgorithm, Collections.CompressionLevel)"/>.</summary>
        public static byte[] DecompressBytes(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            if (data.Length == 0)
            {
                return Array.Empty<byte>();
            }
            var algorithm = (CompressionAlgorithm)data[0];
            using var input = new MemoryStream(data, 1, data.Length - 1);
            using Stream decompressor = CreateDecompressor(input, algorithm);
            using var output = new MemoryStream();
            decompressor.CopyTo(output);
            return output.ToArray();
        }

        /// <summary>Reads back an array written by <see cref="Compress{T}(T[,], CompressionAlgorithm, Collections.CompressionLevel, IArrayElementBinarySerializer{T})"/>.</summary>
        public static Array DecompressArray<T>(byte[] data, IArrayElementBinarySerializer<T> serializer)
            => data == null ? null : ArrayHelper.BinaryDeserialize(DecompressBytes(data), serializer);

        /// <summary>
        /// A copy of the bitmap with its colours reduced (each channel kept on 5 bits, transparency kept on 4 levels) so that
        /// PNG output of smooth colour ramps is much smaller; the size of the image is unchanged.
        /// </summary>
        public static Bitmap Compress(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            var result = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    Color color = bitmap.GetPixel(x, y);
                    result.SetPixel(x, y, Color.FromArgb(Reduce(color.A, 64), Reduce(color.R, 8), Reduce(color.G, 8), Reduce(color.B, 8)));
                }
            }
            bitmap.Dispose();
            return result;
        }

        private static int Reduce(byte value, int step)
        {
            if (value == 0 || value == 255)
            {
                return value;
            }
            return Math.Min(255, value / step * step + step / 2);
        }

        private static Stream CreateCompressor(Stream output, CompressionAlgorithm algorithm, Collections.CompressionLevel level)
        {
            IOCompressionLevel ioLevel = level switch
            {
                Collections.CompressionLevel.None => IOCompressionLevel.NoCompression,
                Collections.CompressionLevel.Fastest => IOCompressionLevel.Fastest,
                Collections.CompressionLevel.Maximum => IOCompressionLevel.SmallestSize,
                _ => IOCompressionLevel.Optimal,
            };
            return algorithm switch
            {
                CompressionAlgorithm.None => new NonClosingStream(output),
                CompressionAlgorithm.Deflate => new DeflateStream(output, ioLevel, leaveOpen: true),
                CompressionAlgorithm.GZip => new GZipStream(output, ioLevel, leaveOpen: true),
                CompressionAlgorithm.Brotli => new BrotliStream(output, ioLevel, leaveOpen: true),
                _ => throw new ArgumentOutOfRangeException(nameof(algorithm), algorithm, null),
            };
        }

        private static Stream CreateDecompressor(Stream input, CompressionAlgorithm algorithm)
        {
            return algorithm switch
            {
                CompressionAlgorithm.None => input,
                CompressionAlgorithm.Deflate => new DeflateStream(input, CompressionMode.Decompress),
                CompressionAlgorithm.GZip => new GZipStream(input, CompressionMode.Decompress),
                CompressionAlgorithm.Brotli => new BrotliStream(input, CompressionMode.Decompress),
                _ => throw new InvalidDataException("Unknown compression algorithm " + (int)algorithm + "."),
            };
        }

        /// <summary>Writes through to a stream without closing it.</summary>
        private sealed class NonClosingStream : Stream
        {
            private readonly Stream inner;

            public NonClosingStream(Stream inner)
            {
                this.inner = inner;
            }

            public override bool CanRead => false;

            public override bool CanSeek => false;

            public override bool CanWrite => true;

            public override long Length => inner.Length;

            public override long Position
            {
                get => inner.Position;
                set => throw new NotSupportedException();
            }

            public override void Flush() => inner.Flush();

            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

            public override void SetLength(long value) => throw new NotSupportedException();

            public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        }
    }
}
