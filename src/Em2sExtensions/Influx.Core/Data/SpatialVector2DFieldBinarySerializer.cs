using FendaVia.Em2s.TimeSeries.DataSamples;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Define a binary serializer object for instances of <see cref="SpatialVector2DField"/> type.
/// </summary>
public class SpatialVector2DFieldBinarySerializer : IDataSampleValueBinarySerializer<SpatialVector2DField>
{
    /// <summary>
    /// This is a stateless singleton. The private constructor keeps Instance as the only way in.
    /// </summary>
    private static readonly SpatialVector2DFieldBinarySerializer instance = new SpatialVector2DFieldBinarySerializer();

    private SpatialVector2DFieldBinarySerializer()
    {
    }

    /// <summary>
    /// Gets an instance of this class.
    /// </summary>
    public static SpatialVector2DFieldBinarySerializer Instance => instance;

    /// <summary>
    /// The byte layout is owned by SpatialVector2DField. Serialize and Deserialize must use its
    /// matching pair.
    /// </summary>
    public byte[] Serialize(SpatialVector2DField value)
    {
        return value.SerializeData();
    }

    public SpatialVector2DField Deserialize(byte[] data)
    {
        return new SpatialVector2DField(data);
    }
}
