using System.Globalization;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Represents a row of a <see cref="TableField"/>.
/// </summary>
[Serializable]
[DataContract(Namespace = XmlNamespaces.Em2s)]
public sealed class TableFieldRow
{
    private readonly TableTimeSeriesColumn[] columns;
    private readonly object[] data;

    internal TableFieldRow(TableTimeSeriesColumn[] columns)
    {
        this.columns = columns;
        // Every cell starts null, which means "no value" to the serializer and to GetDouble.
        this.data = new object[columns.Length];
    }

    /// <summary>
    /// The caller's array becomes the row's storage without a copy. Later changes to that array
    /// show through the row and ColumnRawData.
    /// </summary>
    internal TableFieldRow(TableTimeSeriesColumn[] columns, object[] data)
    {
        // The value count must equal the column count, or ArgumentOutOfRangeException is thrown.
        if (data.Length != columns.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(data));
        }

        this.columns = columns;
        this.data = data;
    }

    /// <summary>
    /// Gets the raw values of the row, one per column.
    /// </summary>
    public object[] ColumnRawData => data;

    /// <summary>
    /// Gets or sets the value of the column at the specified index.
    /// </summary>
    /// <param name="index">The column index.</param>
    public object this[int index]
    {
        // Indexes outside 0 to column count minus one throw ArgumentException on both get and set.
        get
        {
            if (index < 0)
            {
                throw new ArgumentException(nameof(index));
            }

            if (index >= data.Length)
            {
                throw new ArgumentException(nameof(index));
            }

            return data[index];
        }

        set
        {
            if (index < 0)
            {
                throw new ArgumentException(nameof(index));
            }

            if (index >= data.Length)
            {
                throw new ArgumentException(nameof(index));
            }

            data[index] = value;
        }
    }

    /// <summary>
    /// Gets the value of the column at the specified index as a double.
    /// </summary>
    /// <param name="index">The column index.</param>
    /// <returns>The value, or <see langword="null"/> if the column has no value.</returns>
    public double? GetDouble(int index)
    {
        object value = this[index];
        if (value != null)
        {
            // Invariant culture makes a string cell such as "1.5" convert the same way on any
            // machine culture.
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        return null;
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        // Null cells print as empty text between the " , " separators.
        return string.Join(" , ", data.Select(v => v?.ToString()));
    }
}
