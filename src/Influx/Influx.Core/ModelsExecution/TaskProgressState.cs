#region Using Directives


#endregion

namespace FendaVia.Influx.Execution
{
    /// <summary>
    ///     Describes the progression states of the tasks managed by the task manager.
    /// </summary>
    public enum TaskProgressState
    {
        /// <summary>The task is still waiting it's turn to be executed.</summary>
        Pending,

        /// <summary>The task is currently executing.</summary>
        Running,

        /// <summary>The task is done, without errors.</summary>
        Ended
    }
}
