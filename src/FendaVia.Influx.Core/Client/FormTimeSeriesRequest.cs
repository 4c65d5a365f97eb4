namespace FendaVia.Influx.Client
{
    /// <summary>
    /// The values of one time series of a data edit form the client sends to be saved.
    /// Its members come with the data edit endpoint that fills them (no caller reads any yet).
    /// </summary>
    public partial class FormTimeSeriesRequest
    {
    }
}
