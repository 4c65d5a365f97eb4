using System.Runtime.Serialization;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Represents the base class for table time series.
/// </summary>
[DataContract(Name = "TableTimeSeries", Namespace = XmlNamespaces.Em2s)]
[LocalizableDisplayName(typeof(Em2sExtensionsResources), nameof(Em2sExtensionsResources.TableTimeSeries))]
public abstract class TableTimeSeries : TimeSeriesBase<TableField>
{
    /// <summary>
    /// This array is handed by reference to every TableField from CreateTableField.
    /// </summary>
    private readonly TableTimeSeriesColumn[] columns;

    /// <summary>
    /// Initializes a new instance of the <see cref="TableTimeSeries"/> class without any associated compute method.
    /// </summary>
    /// <param name="columns">The columns definition.</param>
    public TableTimeSeries(TableTimeSeriesColumn[] columns)
    {
        this.columns = columns;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TableTimeSeries"/> class.
    /// </summary>
    /// <param name="columns">The columns definition.</param>
    /// <param name="instantCodedComputeMethod">The code of the compute method of this instance.</param>
    public TableTimeSeries(TableTimeSeriesColumn[] columns, InstantComputeMethod<TableField> instantCodedComputeMethod) : base(instantCodedComputeMethod)
    {
        this.columns = columns;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TableTimeSeries"/> class.
    /// </summary>
    /// <param name="columns">The columns definition.</param>
    /// <param name="periodicCodedComputeMethod">The compute method that corresponds to the compute process of this time
    /// series.</param>
    /// <param name="periodicConfigurationInitialization">The default attributes value used to instantiate a compute method at
    /// configuration time.</param>
    public TableTimeSeries(TableTimeSeriesColumn[] columns, PeriodicComputeMethod<TableField> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization)
    : base(periodicCodedComputeMethod, periodicConfigurationInitialization)
    {
        this.columns = columns;
    }

    /// <summary>
    /// Gets the columns definition.
    /// </summary>
    public TableTimeSeriesColumn[] Columns => columns;

    /// <summary>
    /// Create a new <see cref="TableField"/> instance with the good columns definition. The caller must fill the
    /// created field rows to make it conform with the table time series definition.
    /// </summary>
    /// <returns>A <see cref="TableField"/> instance.</returns>
    public TableField CreateTableField()
    {
        // Every field shares this column array. Changing an element in it affects all fields
        // already created.
        return new TableField(this.columns);
    }
}
