using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// A point feeding an isohyet interpolation: where it is and the time series of its values.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public abstract class IsohyetInputBase
    {
        /// <summary>Gets the position of the point (null when unknown: the point is left out).</summary>
        public abstract Location GetLocation();

        /// <summary>Gets the time series of the point's values (null when none: the point is left out).</summary>
        public abstract ScalarTimeSeries GetTimeSeries();
    }
}
