using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Execution.TasksManagement
{
    /// <summary>
    /// Base of the parameters a user gives to a task run (time of forecast, per-task options of a scheduler...).
    /// The derived parameter classes of the module are known types, so that a
    /// <c>TaskServiceExecutionOptions</c> carries any of them.
    /// </summary>
    [DataContract(Namespace = Consts.DataContractNamespace)]
    [KnownType(nameof(GetKnownTypes))]
    public abstract class TaskUserParameters
    {
        private static readonly Lazy<Type[]> KnownTypes = new Lazy<Type[]>(() =>
            typeof(TaskUserParameters).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(TaskUserParameters).IsAssignableFrom(t))
                .ToArray());

        private static IEnumerable<Type> GetKnownTypes()
        {
            return KnownTypes.Value;
        }
    }
}
