using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Represents a time series from a table pattern. This pattern is an array of couple "offset" and "value". Each couple
/// is a distinct key/value pair.
/// </summary>
[DataContract(Namespace = XmlNamespaces.Em2s)]
[LocalizableDisplayName(typeof(Em2sExtensionsResources), nameof(Em2sExtensionsResources.ScalarTablePatternTimeSeries))]
public class ScalarTablePatternTimeSeries : TableTimeSeries
{
    /// <summary>
    /// The array is static, so every instance and every TableField it creates share the same column
    /// objects. Offset comes first and both columns hold doubles, so each row is one offset/value
    /// pair.
    /// </summary>
    private static readonly TableTimeSeriesColumn[] columnsDefinition = new TableTimeSeriesColumn[]
    {
        new TableTimeSeriesColumn("Offset", TableTimeSeriesColumnDataType.Double),
        new TableTimeSeriesColumn("Value", TableTimeSeriesColumnDataType.Double),
    };

    /// <summary>
    /// Initializes a new instance of the <see cref="ScalarTablePatternTimeSeries"/> class without payload nor
    /// associated compute method instance.
    /// </summary>
    public ScalarTablePatternTimeSeries() : base(columnsDefinition)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ScalarTablePatternTimeSeries"/> class with an instant computation
    /// method.
    /// </summary>
    /// <param name="instantCodedComputeMethod">The compute method instance to perform the computation at instant.</param>
    public ScalarTablePatternTimeSeries(InstantComputeMethod<TableField> instantCodedComputeMethod) : base(columnsDefinition, instantCodedComputeMethod)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ScalarTablePatternTimeSeries"/> class with a periodic compute
    /// method.
    /// </summary>
    /// <param name="periodicCodedComputeMethod">The compute method that corresponds to the compute process of this time
    /// series.</param>
    /// <param name="periodicConfigurationInitialization">The default attributes value used to instantiate a compute method at
    /// configuration time.</param>
    public ScalarTablePatternTimeSeries(PeriodicComputeMethod<TableField> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization) : base(columnsDefinition, periodicCodedComputeMethod, periodicConfigurationInitialization)
    {
    }
}
