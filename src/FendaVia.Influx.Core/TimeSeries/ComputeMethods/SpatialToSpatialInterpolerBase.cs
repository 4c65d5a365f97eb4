using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// Base class for all spatial to spatial interpolers.
    /// </summary>
    [DataContract(Namespace = Consts.InfluxNamespace)]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SpatialToSpatialInterpolerBase")]
    public abstract class SpatialToSpatialInterpolerBase<TValue>
    {
        /// <summary>
        /// Computes interpolation from the given compute inputs.
        /// </summary>
        /// <param name="computeInputs">The input data of computation.</param>
        /// <param name="time">The time of computation.</param>
        /// <returns>The computed data sample.</returns>
        public abstract DataSample<TValue> Compute(InterpolationMethodInputs<TValue> computeInputs, DateTime time);
    }
}
