using FendaVia.Influx.Execution;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.Operation;

/// <summary>
/// A worflow definition from loading data to saving in Operation System.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public abstract class WorkflowBase
{
    /// <summary>
    /// Concrete workflows are stored through OperationConnector's Workflow data member, so each
    /// subclass must itself be a data contract to persist.
    /// </summary>
    public WorkflowBase()
    {
    }

    /// <summary>
    /// Run the workflow: get data from source, process data and save data to target source.
    /// </summary>
    /// <param name="systemTimeZone">The system time zone.</param>
    /// <param name="context">The execution context.</param>
    public abstract void Run(SystemTimeZone systemTimeZone, IInfluxTaskExecutionContext context);
}
