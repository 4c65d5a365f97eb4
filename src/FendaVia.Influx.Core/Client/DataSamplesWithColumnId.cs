namespace FendaVia.Influx.Client
{
    /// <summary>
    /// The samples of a time series for one column of a data edit form.
    /// Its members come with the data edit endpoint that fills them (no caller reads any yet).
    /// </summary>
    public partial class DataSamplesWithColumnId<T>
    {
    }
}
