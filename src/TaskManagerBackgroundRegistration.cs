namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// A task the task manager starts once in the background when it starts, and that runs until the manager stops
    /// (no schedule, no trigger).
    /// </summary>
    internal class TaskManagerBackgroundRegistration : TaskManagerRegistrationBase
    {
        public TaskManagerBackgroundRegistration(string name, ITask task)
            : base(name, task)
        {
        }
    }
}
