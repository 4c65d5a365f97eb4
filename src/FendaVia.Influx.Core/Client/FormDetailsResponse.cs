namespace FendaVia.Influx.Client
{
    /// <summary>
    /// The time series of a data edit form, with their values (answer to the form's read).
    /// Its members come with the data edit endpoint that fills them (no caller reads any yet).
    /// </summary>
    public partial class FormDetailsResponse
    {
    }
}
