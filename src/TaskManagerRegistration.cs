/*
 * Registration of a trigger-driven task: it adds the TaskConfiguration to the base name, id and
 * task object, and GetInstance returns that same task object.
 */
namespace FendaVia.Influx.Execution
{
    internal class TaskManagerRegistration : TaskManagerRegistrationBase
    {
        public TaskManagerRegistration(string name, ITask task, TaskConfiguration configuration)
            : base(name, task)
        {
            this.Configuration = configuration;
        }

        public TaskConfiguration Configuration { get; private set; }

        public ITask GetInstance()
        {
            return this.TaskInstance;
        }
    }
}
