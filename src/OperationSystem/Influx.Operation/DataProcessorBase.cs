using System.Runtime.Serialization;

namespace FendaVia.Influx.Operation;

/// <summary>
/// Base class for each modular process in a workflow.
/// </summary>
/// <typeparam name="TRawData">The type of the input.</typeparam>
/// <typeparam name="TFormattedData">The type of the output.</typeparam>
[DataContract(Name = "DataProcessorBase{0}{1}", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public abstract class DataProcessorBase<TRawData, TFormattedData>
{
    /// <summary>
    /// Processes one input.
    /// </summary>
    /// <param name="input">The input to process.</param>
    /// <returns>The output.</returns>
    public abstract TFormattedData Process(TRawData input);
}
