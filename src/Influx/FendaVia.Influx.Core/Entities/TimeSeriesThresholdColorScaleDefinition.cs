using FendaVia.Em2s.TimeSeries;
using System.Collections.ObjectModel;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Represent the definition of a Threshold color scale, consists on a given timeseries, a threshold color scale, and list of sensorThreshold  
    /// </summary>
    public class TimeSeriesThresholdColorScaleDefinition
    {
        public ScalarTimeSeries TimeSeries { get; set; }

        public ThresholdColorScale ThresholdColorScale { get; set; }

        /// <summary>
        /// No initializer, so this is null until assigned; set it before enumerating.
        /// </summary>
        public Collection<SensorThreshold> SensorThresholds { get; set; }
    }
}
