namespace FendaVia.Influx
{
    /// <summary>
    /// The mode of the application instance.
    /// </summary>
    public enum ApplicationInstanceMode
    {
        /// <summary>
        /// Neither configuration, execution nor simulation mode.
        /// </summary>
        None = 0,

        /// <summary>
        /// Configuration mode.
        /// </summary>
        Configuration = 1,

        /// <summary>
        /// Execution mode.
        /// </summary>
        Execution = 2,

        /// <summary>
        /// Simulation mode.
        /// </summary>
        Simulation = 3,
    }
}
