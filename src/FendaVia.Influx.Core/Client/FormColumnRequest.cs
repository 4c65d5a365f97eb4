namespace FendaVia.Influx.Client
{
    /// <summary>
    /// A column (time) of a data edit form the client asks values for.
    /// Its members come with the data edit endpoint that fills them (no caller reads any yet).
    /// </summary>
    public partial class FormColumnRequest
    {
    }
}
