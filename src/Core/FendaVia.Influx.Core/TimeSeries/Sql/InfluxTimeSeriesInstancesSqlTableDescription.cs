namespace FendaVia.Em2s.TimeSeries.Sql
{
  /// <summary>
  /// <see cref="InfluxTimeSeriesInstance" /> sql table description
  /// </summary>
  public class InfluxTimeSeriesInstancesSqlTableDescription
  {
    /// <summary>
    /// (instance) shared <see cref="InfluxTimeSeriesInstancesSqlTableDescription" /> instance
    /// </summary>
    private static readonly InfluxTimeSeriesInstancesSqlTableDescription InnerInstance = new InfluxTimeSeriesInstancesSqlTableDescription();

    /// <summary>
    /// Shared <see cref="InfluxTimeSeriesInstancesSqlTableDescription" /> instance
    /// </summary>
    public static InfluxTimeSeriesInstancesSqlTableDescription Instance => InnerInstance;

    /// <summary>
    /// Instance table name
    /// </summary>
    public string Name => "TimeSeriesInstance";

    /// <summary>
    /// Instance id column name
    /// </summary>
    public string InstanceIdColumnName => "Id";

    /// <summary>
    /// Instance id column index
    /// </summary>
    public int InstanceIdColumnindex => 1;

    /// <summary>
    /// Instance's time series id column name
    /// </summary>
    public string TimeSeriesIdColumnName => "TimeSeriesId";

    /// <summary>
    /// Instance's time series id column index
    /// </summary>
    public int TimeSeriesIdColumnindex => 0;

    /// <summary>
    /// Instance's data container id column name
    /// </summary>
    public string DataContainerIdColumnName => "DataContainerId";
  }
}
