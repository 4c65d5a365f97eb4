/*
 * Rain gauge whose precipitation comes directly from a configured series. The series is held in a
 * persisted, required reference created in the constructor. The override exposes that reference's
 * Instance, and validation reports when the reference is unset.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = NamespaceConstant.Value)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(RainGaugeWithoutIndex))]
    public class RainGaugeWithoutIndex : RainGauge
    {
        public RainGaugeWithoutIndex()
        {
            this.PrecipitationTimeSeriesReference = new ScalarTimeSeriesReference(true);
        }

        public override ScalarTimeSeries PrecipitationTimeSeries
        {
            get => this.PrecipitationTimeSeriesReference.Instance;
            set => this.PrecipitationTimeSeriesReference.Instance = value;
        }
        
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PrecipitationTimeSeries))]
        [ConfigurationPersistable]
        [DataMember(Name = nameof(EntitiesResources.PrecipitationTimeSeries))]
        [StandardInfluxQuantity(StandardQuantities.Precipitation)]
        [RequiredEntityReference]
        private ScalarTimeSeriesReference PrecipitationTimeSeriesReference { get; set; } 

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            // Adds a check, on top of the base checks, that the precipitation reference is set.
            context.CheckEntityReferenceIsNotNull(this, this.PrecipitationTimeSeriesReference);
        }
    }
}
