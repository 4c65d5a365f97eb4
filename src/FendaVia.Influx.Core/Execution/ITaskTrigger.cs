namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents the control over the task execution;
    /// </summary>
    public interface ITaskTrigger
    {
        /// <summary>
        /// Gets a value indicating whether the trigger has been raised.
        /// </summary>
        bool IsRaised { get; }

        /// <summary>
        /// Gets a value indicating whether the trigger is a periodic execution trigger or not
        /// </summary>
        bool IsPeriodicTrigger { get; }

        /// <summary>
        /// Clear the trigger raising.
        /// </summary>
        void ClearTrigger();
    }
}
