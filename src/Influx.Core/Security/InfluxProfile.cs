// ReSharper disable once CheckNamespace
namespace FendaVia.Influx.Security
{
    /// <summary>
    ///     List of profiles used by influx per instance or through complete installation process.
    /// </summary>
    /// <remarks>You may use values to build cutom instance role dynamically.</remarks>
    public enum InfluxProfiles
    {
        /// <summary>
        /// Values are implicit, so inserting or reordering members shifts the numbers that follow.
        /// </summary>
        EventsManager,
        /// <summary>Strategy management rights (e.g. scenarios, ...)</summary>
        StrategyManager,
    }
}
