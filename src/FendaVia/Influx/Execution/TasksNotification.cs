/*
 * Wraps a set of task records in a serializable notification and sorts them by name when it is
 * built, so readers get a predictable order.
 */
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using FendaVia.Diagnostics;
using FendaVia.Em2s;
using FendaVia.Em2s.Connectors;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Execution;

[DataContract(Namespace = "http://schemas.acme.example/influx/1.0.0")]
public class TasksNotificationDetails : Notification
{
    internal TasksNotificationDetails(TaskInformation[] tasks)
    {
        // OrderBy is a stable sort, so tasks with equal names keep their input order.
        Tasks = tasks.OrderBy(t => t.Name).ToArray();
    }

    [DataMember]
    public TaskInformation[] Tasks { get; set; }
}
