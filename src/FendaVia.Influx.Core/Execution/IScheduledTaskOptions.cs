using FendaVia.Em2s;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// This schedule task has the option available via a special UI or by automation to call task with startup option.
    /// </summary>
    public interface IScheduledTaskOptions : IScheduledTask
    {
        /// <summary>
        /// Gets the value indicating that the task should be run automatically at startup or not.
        /// </summary>
        bool RunImmediatelyAfterStartup { get; }
    }
}
