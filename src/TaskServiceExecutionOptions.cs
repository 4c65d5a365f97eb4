/*
 * Serializable wrapper for user run options. The manager returns task defaults through it and
 * passes Options as the parameter of a manual run.
 */
using System.Runtime.Serialization;
using FendaVia.Influx.Execution.TasksManagement;

namespace FendaVia.Influx.Execution
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class TaskServiceExecutionOptions
    {
        public TaskServiceExecutionOptions()
        {
        }

        [DataMember]
        public TaskUserParameters Options { get; set; }
    }
}
