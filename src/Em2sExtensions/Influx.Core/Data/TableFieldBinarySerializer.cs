using FendaVia.Em2s.TimeSeries.DataSamples;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Defines a binary serializer object for instances of <see cref="TableField"/> type.
/// </summary>
public class TableFieldBinarySerializer : IDataSampleValueBinarySerializer<TableField>
{
    /// <summary>
    /// This is a stateless singleton reached through Instance.
    /// </summary>
    private static readonly TableFieldBinarySerializer instance = new TableFieldBinarySerializer();

    private TableFieldBinarySerializer()
    {
    }

    /// <summary>
    /// Gets an instance of this class.
    /// </summary>
    public static TableFieldBinarySerializer Instance => instance;

    public byte[] Serialize(TableField value)
    {
        return value.SerializeData();
    }

    /// <summary>
    /// The columns are taken from the bytes, not from any TableTimeSeries definition.
    /// </summary>
    public TableField Deserialize(byte[] data)
    {
        return new TableField(data);
    }
}
