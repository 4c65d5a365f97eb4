/*
 * Declares a double-valued time series source with no members of its own, made serializable and
 * given a localized display name.
 */
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "EmptyDataSource")]
    public class EmptyDataSource : TimeSeriesSource<double>
    {
    }
}
