using System.Runtime.Serialization;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Operation;

/// <summary>
/// Base class for each data saver to target data source.
/// </summary>
[DataContract(Name = "DataSaverBaseOf{0}", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public abstract class DataSaverBase<TFormattedData>
{
    /// <summary>
    /// Saves one input.
    /// </summary>
    /// <param name="input">The input to save.</param>
    /// <param name="operationRepository">The operation repository.</param>
    public abstract void Save(TFormattedData input, IOperationRepository operationRepository);
}
