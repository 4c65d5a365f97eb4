/*
 * Binds the generic entity reference to ScalarTimeSeries as its own data-contract type; both
 * constructors only forward to the base.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
    /// <summary>
    /// A <see cref="ScalarTimeSeries"/> reference
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class ScalarTimeSeriesReference : EntityReference<ScalarTimeSeries>
    {
        public ScalarTimeSeriesReference()
        {

        }

        /// <summary>
        /// PurgeStrategy and ScalarTimeSeriesWithInitialValue pass true here.
        /// </summary>
        public ScalarTimeSeriesReference(bool isEmbedded) : base(isEmbedded)
        {

        }
    }
}
