/*
 * Legend settings that map a value range to a color scale, with a range of 0 to 1 by default.
 * Validate requires a color scale and a maximum that is not below the minimum.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Legend))]
    public class RainfallLegend : IContextualValidatableObject
    {
        public RainfallLegend()
        {
            // The reference wrapper always exists, but it has no color scale until one is
            // assigned; Validate reports the missing instance.
            ColorScaleReference = new EntityReference<ColorScale>();
            Minimum = 0;
            Maximum = 1;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Minimum))]

        public double Minimum { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Maximum))]
        public double Maximum { get; set; }

        public ColorScale ColorScale
        {
            get => ColorScaleReference.Instance;
            set => ColorScaleReference.Instance = value;
        }

        [DataMember(Name = nameof(ColorScale))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ColorScale))]
        private EntityReference<ColorScale> ColorScaleReference { get; set; }

        public void Validate(IObjectValidationContext context)
        {
            context.CheckEntityReferenceIsNotNull(this, ColorScaleReference);

            // Only a strictly lower maximum is an error; Minimum equal to Maximum, such as 0 and
            // 0, passes.
            if (Maximum < Minimum)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.MaximumMustBeGreater));
            }
        }
    }
}
