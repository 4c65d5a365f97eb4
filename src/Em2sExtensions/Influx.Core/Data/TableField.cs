/*
 * TableField holds a column schema plus a list of rows, and converts itself to and from a compact
 * binary form used by its binary serializer. Rows added through AddRow share the field's columns
 * array by reference, while AddRange appends rows as given without checking them against the
 * schema. The binary layout is a leading byte, a 16-bit column count, each column's name and type,
 * a 16-bit row count, then per cell a presence flag followed by a type-dependent value.
 * SerializeToBinary and DeserializeFromBinary must read and write this layout in the same order.
 */
using System.IO;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Represents a table value made of typed columns and rows.
/// </summary>
[Serializable]
[DataContract(Namespace = XmlNamespaces.Em2s)]
public sealed class TableField
{
    private TableTimeSeriesColumn[] columns;
    private readonly List<TableFieldRow> rows = new List<TableFieldRow>();

    /// <summary>
    /// Initializes a new instance of the <see cref="TableField"/> class.
    /// </summary>
    /// <param name="columns">The columns definition.</param>
    public TableField(TableTimeSeriesColumn[] columns)
    {
        this.columns = columns;
    }

    /// <summary>
    /// Columns stay unset here until DeserializeFromBinary assigns them, so a deserialized field's
    /// schema comes entirely from the bytes.
    /// </summary>
    internal TableField(byte[] data)
    {
        ValidationHelper.IsNotNull(data);
        this.DeserializeFromBinary(data);
    }

    /// <summary>
    /// Gets the columns definition.
    /// </summary>
    public TableTimeSeriesColumn[] Columns => columns;

    /// <summary>
    /// Gets the row at the specified index.
    /// </summary>
    /// <param name="index">The row index.</param>
    public TableFieldRow this[int index]
    {
        get
        {
            if (index < 0)
            {
                throw new ArgumentException(nameof(index));
            }

            // Valid indexes run from 0 to Count - 1; with 3 rows, index 3 throws.
            if (index >= rows.Count)
            {
                throw new ArgumentException(nameof(index));
            }

            return rows[index];
        }
    }

    /// <summary>
    /// Gets the rows of the table.
    /// </summary>
    public IReadOnlyList<TableFieldRow> Rows => rows;

    /// <summary>
    /// Adds a row with the given column values.
    /// </summary>
    /// <param name="columnsValues">The values, one per column.</param>
    public void AddRow(params object[] columnsValues)
    {
        // TableFieldRow throws ArgumentOutOfRangeException when the value count differs from the
        // column count, so with two columns AddRow(1.0) fails.
        rows.Add(new TableFieldRow(columns, columnsValues));
    }

    /// <summary>
    /// Removes all the rows.
    /// </summary>
    public void Clear()
    {
        rows.Clear();
    }

    /// <summary>
    /// Adds the given rows.
    /// </summary>
    /// <param name="rows">The rows to add.</param>
    public void AddRange(IEnumerable<TableFieldRow> rows)
    {
        this.rows.AddRange(rows);
    }

    internal byte[] SerializeData()
    {
        return this.SerializeToBinary();
    }

    private byte[] SerializeToBinary()
    {
        using (var stream = new MemoryStream())
        {
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)1);
                // Convert.ToInt16 throws OverflowException above 32767, which caps both the column
                // count and the row count.
                writer.Write(Convert.ToInt16(columns.Length));
                foreach (var column in columns)
                {
                    writer.Write(column.ColumnName);
                    writer.Write(Convert.ToInt16(column.DataType));
                }

                writer.Write(Convert.ToInt16(rows.Count));
                foreach (var row in rows)
                {
                    for (int i = 0; i < columns.Length; i++)
                    {
                        object value = row[i];
                        // A null cell writes only this false flag, so the reader knows to skip it
                        // and read no value.
                        writer.Write(value != null);
                        if (value == null)
                        {
                            continue;
                        }

                        switch (columns[i].DataType)
                        {
                            case TableTimeSeriesColumnDataType.Double:
                                writer.Write(Convert.ToDouble(value));
                                break;
                            case TableTimeSeriesColumnDataType.String:
                                writer.Write((string)value);
                                break;
                        }
                    }
                }
            }

            // The writer's disposal has already flushed and closed the stream, and
            // MemoryStream.ToArray still works on a closed stream.
            return stream.ToArray();
        }
    }

    private void DeserializeFromBinary(byte[] data)
    {
        using (var stream = new MemoryStream(data))
        using (var reader = new BinaryReader(stream))
        {
            // The leading byte is read only to move past it; its value is not checked.
            reader.ReadByte();
            short columnCount = reader.ReadInt16();
            var readColumns = new List<TableTimeSeriesColumn>();
            for (int i = 0; i < columnCount; i++)
            {
                readColumns.Add(new TableTimeSeriesColumn(reader.ReadString(), (TableTimeSeriesColumnDataType)reader.ReadInt16()));
            }

            // The columns must be in place before reading rows, because each row is built from
            // this schema and its cell types drive how values are read.
            columns = readColumns.ToArray();

            short rowCount = reader.ReadInt16();
            for (int r = 0; r < rowCount; r++)
            {
                // A new row starts with every cell null, so a cell whose flag is false stays null,
                // as it was when written.
                var row = new TableFieldRow(columns);
                for (int i = 0; i < columns.Length; i++)
                {
                    if (!reader.ReadBoolean())
                    {
                        continue;
                    }

                    switch (columns[i].DataType)
                    {
                        case TableTimeSeriesColumnDataType.Double:
                            row[i] = reader.ReadDouble();
                            break;
                        case TableTimeSeriesColumnDataType.String:
                            row[i] = reader.ReadString();
                            break;
                    }
                }

                rows.Add(row);
            }
        }
    }
}
