/*
 * Declares a time series of Vector2D values with no members of its own. Each constructor only
 * forwards to the matching TimeSeriesBase constructor: the parameterless one, an instant coded
 * compute method, or a periodic one with its configuration initialization.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.TimeSeries;

[DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
[LocalizableDisplayName(typeof(Em2sExtensionsResources), "Vector2DTimeSeries")]
public class Vector2DTimeSeries : TimeSeriesBase<Vector2D>
{
    public Vector2DTimeSeries()
    {
    }

    public Vector2DTimeSeries(CodedInstantComputeMethod<Vector2D> instantCodedComputeMethod)
        : base(instantCodedComputeMethod)
    {
    }

    public Vector2DTimeSeries(CodedPeriodicComputeMethod<Vector2D> periodicCodedComputeMethod, PeriodicComputeMethodConfigurationInitialization periodicConfigurationInitialization)
        : base(periodicCodedComputeMethod, periodicConfigurationInitialization)
    {
    }
}
