/*
 * Defines a time series whose values are SpatialField and ties it to a SpatialGrid through an
 * entity reference. Every constructor creates an empty reference, so the SpatialGrid property can
 * be read and set right away; it forwards to the reference's Instance. Data-contract serialization
 * and configuration persistence see only the private reference, stored under the member name
 * SpatialGrid, and not the public property.
 */
using System.Runtime.Serialization;

using System.Resources;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Em2s.TimeSeries;

[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
[LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialTimeSeries")]
public class SpatialTimeSeries : TimeSeriesBase<SpatialField>
{
    public SpatialTimeSeries()
    {
        this.SpatialGridReference = new EntityReference<SpatialGrid>();
    }

    public SpatialTimeSeries(CodedInstantComputeMethod<SpatialField> instantCodedComputeMethod)
        : base(instantCodedComputeMethod)
    {
        this.SpatialGridReference = new EntityReference<SpatialGrid>();
    }

    public SpatialTimeSeries(CodedPeriodicComputeMethod<SpatialField> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization)
        : base(periodicCodedComputeMethod, periodicConfigurationInitialization)
    {
        this.SpatialGridReference = new EntityReference<SpatialGrid>();
    }

    public SpatialGrid SpatialGrid
    {
        get => this.SpatialGridReference.Instance;
        set => this.SpatialGridReference.Instance = value;
    }

    [DataMember(Name = "SpatialGrid")]
    [ConfigurationPersistable]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialGridReference")]
    private EntityReference<SpatialGrid> SpatialGridReference { get; set; }
}
