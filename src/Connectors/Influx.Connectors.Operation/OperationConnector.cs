using FendaVia.Influx.Operation.Connector;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Operation;

/// <summary>
/// A connector to a Operation System.
/// </summary>
[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(OperationConnectorResources), "OperationConnector")]
public class OperationConnector : InfluxDataConnector, IInfluxConnector
{
    /// <summary>
    /// Gets a workflow to execute for this operation.
    /// </summary>
    [DataMember]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(OperationConnectorResources), "Workflow")]
    internal WorkflowBase Workflow { get; set; }

    /// <summary>
    /// Does nothing: this connector is not supported.
    /// </summary>
    /// <param name="context">The task execution context.</param>
    public void Execute(IInfluxTaskExecutionContext context)
    {
    }

    /// <inheritdoc />
    protected override void OnValidate(IConfigurationVersionObjectValidationContext context)
    {
        // Base errors are collected first, then this error is always added, so a configuration
        // using this connector never passes validation.
        base.OnValidate(context);
        context.AddError(OperationConnectorResources.NotSupportedConnector);
    }
       

    /// <inheritdoc />
    ConnectorStatus IInfluxConnector.Status => this.Status;
}
