namespace FendaVia.Influx.Client
{
    /// <summary>
    /// Base of the client data sources: the module's data source, serialized in the dashboards' configuration by its
    /// type name and its XML configuration (see <see cref="FendaVia.Influx.DataSources.AreaDataSources.DataSource"/>).
    /// </summary>
    public abstract class DataSource : FendaVia.Influx.DataSources.AreaDataSources.DataSource
    {
    }
}
