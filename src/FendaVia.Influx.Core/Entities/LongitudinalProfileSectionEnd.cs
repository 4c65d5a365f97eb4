/*
 * Holds the invert, cope and optional ground level and the location at one end of a longitudinal
 * profile section, plus a water level time series reached through a persisted reference. The
 * public WaterLevelTimeSeries property reads and writes the Instance of the private reference, so
 * the reference is what gets serialized, under the data member name WaterLevelTimeSeries. Validate
 * yields errors lazily in a fixed order: any errors from the reference null check, then cope below
 * invert, then ground below cope.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    [DataContract(
        Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "LongitudinalProfileSectionEnd")]
    public class LongitudinalProfileSectionEnd : IValidatableObject
    {
        public LongitudinalProfileSectionEnd()
        {
            // Created here so the WaterLevelTimeSeries getter and setter do not dereference a null
            // reference on an instance built by this constructor.
            this.WaterLevelTimeSeriesReference = new ScalarTimeSeriesReference();
        }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), "Location")]
        public Location Location { get; set; }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), "InvertLevel")]
        public double InvertLevel { get; set; }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), "CopeLevel")]
        public double CopeLevel { get; set; }

        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), "GroundLevel")]
        public double? GroundLevel { get; set; }

        [ShowTimeSeriesInHierarchy]
        public ScalarTimeSeries WaterLevelTimeSeries
        {
            get { return this.WaterLevelTimeSeriesReference.Instance; }
            set { this.WaterLevelTimeSeriesReference.Instance = value; }
        }

        [DataMember(Name = "WaterLevelTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "WaterLevelTimeSeries")]
        private ScalarTimeSeriesReference WaterLevelTimeSeriesReference { get; set; }

        public IEnumerable<ObjectValidationError> Validate()
        {
            // The helper's errors come first, and the level checks below still run after them, so
            // one call can report a null reference and level errors together.
            foreach (var error in InfluxConfigurationHelper.CheckEntityReferenceIsNotNull(this, new IEntityReference[] { this.WaterLevelTimeSeriesReference }))
            {
                yield return error;
            }
            // Equal levels pass; with invert 10.0, a cope of 10.0 gives no error while a cope of
            // 9.5 gives one.
            if (this.CopeLevel < this.InvertLevel)
            {
                yield return new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.CopeLevelMustBeGreaterThanInvertLevel);
            }

            // An unset ground level skips this check; with cope 12.0, a ground of 11.0 yields an
            // error and a ground of 12.0 does not.
            if (this.GroundLevel != null && this.GroundLevel.Value < this.CopeLevel)
            {
                yield return new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.GroundLevelMustBeGreaterThanCopeLevel);
            }
        }
    }
}
