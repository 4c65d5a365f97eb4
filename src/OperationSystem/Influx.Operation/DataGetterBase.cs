using System.Runtime.Serialization;
using FendaVia.Influx.Execution;
using FendaVia.Em2s;

namespace FendaVia.Influx.Operation;

/// <summary>
/// Base class for each raw data getter from data source.
/// </summary>
/// <typeparam name="TRawData">The type of the raw data output.</typeparam>
[DataContract(Name = "DataGetterBase{0}", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
public abstract class DataGetterBase<TRawData>
{
    /// <summary>
    /// Gets the raw data.
    /// </summary>
    /// <param name="systemTimeZone">The system time zone.</param>
    /// <param name="entityStore">The execution entity store.</param>
    /// <returns>The raw data.</returns>
    public abstract TRawData Get(SystemTimeZone systemTimeZone, IExecutionEntityStore entityStore);
}
