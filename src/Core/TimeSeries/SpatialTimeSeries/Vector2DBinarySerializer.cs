/*
 * Converts a Vector2D to and from 16 bytes: X, then Y, each as an 8-byte double written by
 * BinaryWriter. Because the constructor is private, the single shared Instance is the only way to
 * use it.
 */
using System.IO;
using System.Runtime.InteropServices;
using FendaVia.Em2s.TimeSeries.DataSamples;

namespace FendaVia.Em2s.TimeSeries;

public class Vector2DBinarySerializer : IDataSampleValueBinarySerializer<Vector2D>
{
    private static readonly Vector2DBinarySerializer instance = new();
    private static readonly int VectorMemorySize = Marshal.SizeOf(typeof(double)) * 2;

    private Vector2DBinarySerializer()
    {
    }

    public static Vector2DBinarySerializer Instance => instance;

    public Vector2D Deserialize(byte[] data)
    {
        using (MemoryStream stream = new MemoryStream(data))
        {
            BinaryReader reader = new BinaryReader(stream);
            // Reads the values in the order they were written. Fewer than 16 bytes makes
            // ReadDouble throw EndOfStreamException.
            return new Vector2D { X = reader.ReadDouble(), Y = reader.ReadDouble() };
        }
    }

    public byte[] Serialize(Vector2D value)
    {
        // A null vector gives a null array rather than an empty one.
        if (value == null)
            return null;

        using (MemoryStream stream = new MemoryStream(VectorMemorySize))
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(value.X);
            writer.Write(value.Y);

            // ToArray copies only the bytes written; the initial capacity is just a sizing hint.
            return stream.ToArray();
        }
    }
}
