using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Represents a table time series made of "key" and "value" pairs.
/// </summary>
[DataContract(Namespace = XmlNamespaces.Em2s)]
[LocalizableDisplayName(typeof(Em2sExtensionsResources), nameof(Em2sExtensionsResources.KeyValueTableTimeSeries))]
public class KeyValueTableTimeSeries : TableTimeSeries
{
    /// <summary>
    /// Key must stay the first column, because GetRowFromKey matches against column 0. This one
    /// array is shared by every instance and by every field they create.
    /// </summary>
    private static readonly TableTimeSeriesColumn[] ColumnsDefinition = new TableTimeSeriesColumn[]
    {
        new TableTimeSeriesColumn("Key", TableTimeSeriesColumnDataType.String),
        new TableTimeSeriesColumn("Value", TableTimeSeriesColumnDataType.Double),
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyValueTableTimeSeries"/> class without associated compute method.
    /// </summary>
    public KeyValueTableTimeSeries() : base(ColumnsDefinition)
    {
    }
}
