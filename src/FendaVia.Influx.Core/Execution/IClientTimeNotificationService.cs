namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Service pushing the current client time (rounded to the time slider's step) to the clients, started and
    /// stopped with the module's custom services.
    /// </summary>
    public interface IClientTimeNotificationService : IService
    {
    }
}
