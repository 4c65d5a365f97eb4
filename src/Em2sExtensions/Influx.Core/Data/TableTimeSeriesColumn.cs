using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Defines a column for an instance of <see cref="TableTimeSeries"/>.
/// </summary>
/// <remarks>
/// This type is used to define the signature of a table time series.
/// </remarks>
[Serializable]
[DataContract(Namespace = XmlNamespaces.Em2s)]
public class TableTimeSeriesColumn
{
    /// <summary>
    /// The private fields carry DataMember so the data contract serializer can restore the
    /// read-only properties.
    /// </summary>
    [DataMember(Name = "ColumnName")]
    private string columnName;
    [DataMember(Name = "DataType")]
    private TableTimeSeriesColumnDataType dataType;

    /// <summary>
    /// Initializes an instance of this class.
    /// </summary>
    /// <param name="columnName">The column name.</param>
    /// <param name="dataType">The column data type.</param>
    public TableTimeSeriesColumn(string columnName, TableTimeSeriesColumnDataType dataType)
    {
        this.columnName = columnName;
        this.dataType = dataType;
    }

    /// <summary>
    /// Gets the column name of the column.
    /// </summary>
    public string ColumnName => columnName;

    /// <summary>
    /// Gets the data type of the column.
    /// </summary>
    public TableTimeSeriesColumnDataType DataType => dataType;
}
