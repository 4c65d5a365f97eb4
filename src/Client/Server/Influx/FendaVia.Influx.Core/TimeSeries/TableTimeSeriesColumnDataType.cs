namespace FendaVia.Em2s.TimeSeries
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The data type supported by a table serie column.
    /// </summary>
    [System.Serializable]
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public enum TableTimeSeriesColumnDataType
    {
        /// <summary>
        /// The column data sample value type is decimal.
        /// </summary>
        Double = 1,

        /// <summary>
        /// The column data sample value type is NVarchar(MAX).
        /// </summary>
        String = 2
    }
}
