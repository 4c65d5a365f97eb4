/*
 * Declares an abstract, generic acquired-data source over InfluxTimeSeriesSource, plus a concrete
 * variant fixed to double values.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// The data contract serializer fills the {0} placeholder with the generic argument's name, so
    /// each closed type gets its own contract name.
    /// </summary>
    [DataContract(Name = "AcquiredDataSourceOf{0}", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "AcquiredDataSource")]
    public abstract class AcquiredDataSource<T> : InfluxTimeSeriesSource<T>
    {
        protected AcquiredDataSource()
        {
        }
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "AcquiredDataSource")]
    public class AcquiredScalarDataSource : AcquiredDataSource<double>
    {
    }
}
