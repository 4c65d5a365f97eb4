/*
 * Supplies one isohyet input from a fixed position and a directly chosen scalar time series, which
 * the isohyet computation reads through GetLocation and GetTimeSeries. The series is held in a
 * persisted reference whose data member is named after TimeSeries, and the public property only
 * reads and writes that reference's instance.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    /// <summary>
    /// An isohyet input given by a time series and the position its values were measured at.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.IsohyetInputTimeSeries))]
    public class IsohyetInputTimeSeries : IsohyetInputBase
    {
        public IsohyetInputTimeSeries()
        {
            // The reference is created here so that the TimeSeries getter and setter always have
            // an object to go through.
            TimeSeriesReference = new EntityReference<ScalarTimeSeries>();
        }

        [DataMember]
        [ConfigurationPersistable]
        public Location Location { get; set; }

        public ScalarTimeSeries TimeSeries
        {
            get => TimeSeriesReference.Instance;
            set => TimeSeriesReference.Instance = value;
        }

        [DataMember(Name = nameof(TimeSeries))]
        [ConfigurationPersistable]
        private EntityReference<ScalarTimeSeries> TimeSeriesReference { get; set; }

        public override Location GetLocation() => Location;

        public override ScalarTimeSeries GetTimeSeries() => TimeSeries;
    }
}
