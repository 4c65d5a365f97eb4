using System.Runtime.Serialization;

using FendaVia.Em2s.Configuration;

namespace FendaVia.Em2s.TimeSeries;

/// <summary>
/// Represents a time series based on <see cref="SpatialVector2DField"/> type.
/// </summary>
[DataContract(Namespace = XmlNamespaces.Em2s)]
[LocalizableDisplayName(typeof(Em2sExtensionsResources), nameof(Em2sExtensionsResources.SpatialVector2DTimeSeries))]
public class SpatialVector2DTimeSeries : TimeSeriesBase<SpatialVector2DField>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SpatialVector2DTimeSeries"/> class without payload nor associated
    /// compute method instance.
    /// </summary>
    public SpatialVector2DTimeSeries() : base()
    {
        // Every constructor creates an empty reference, so the SpatialGrid getter and setter never
        // dereference null.
        this.SpatialGridReference = new EntityReference<SpatialGrid>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SpatialVector2DTimeSeries"/> class.
    /// </summary>
    /// <param name="instantCodedComputeMethod">A compute method instance.</param>
    public SpatialVector2DTimeSeries(CodedInstantComputeMethod<SpatialVector2DField> instantCodedComputeMethod)
    : base(instantCodedComputeMethod)
    {
        this.SpatialGridReference = new EntityReference<SpatialGrid>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SpatialVector2DTimeSeries"/> class.
    /// </summary>
    /// <param name="periodicCodedComputeMethod">The compute method that corresponds to the compute process of this time
    /// series.</param>
    /// <param name="periodicConfigurationInitialization">The default attributes value used to instantiate a compute method at
    /// configuration time.</param>
    public SpatialVector2DTimeSeries(CodedPeriodicComputeMethod<SpatialVector2DField> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization)
    : base(periodicCodedComputeMethod, periodicConfigurationInitialization)
    {
        this.SpatialGridReference = new EntityReference<SpatialGrid>();
    }

    /// <summary>Gets or sets the associated <see cref="SpatialGrid"/>.</summary>
    /// <value>An instance of a <see cref="SpatialGrid"/>.</value>
    public SpatialGrid SpatialGrid
    {
        // Reads and writes go through the reference. The reference, not the grid itself, is what
        // gets persisted under the member name "SpatialGrid".
        get { return SpatialGridReference.Instance; }
        set { SpatialGridReference.Instance = value; }
    }

    /// <summary>Gets the <see cref="EntityReference{T}"/> of the associated <see
    /// cref="SpatialGrid"/>.</summary> <value>An instance of a <see cref="EntityReference{T}"/>.</value>
    [DataMember(Name = "SpatialGrid")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(Em2sExtensionsResources), nameof(Em2sExtensionsResources.SpatialGrid))]
    private EntityReference<SpatialGrid> SpatialGridReference { get; set; }
}
