namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents a service for influx execution
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// Starts the influx service
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the influx service
        /// </summary>
        void Stop();
    }
}
