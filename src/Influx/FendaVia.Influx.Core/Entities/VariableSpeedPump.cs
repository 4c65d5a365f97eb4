/*
 * Models a pump with a rotation-speed time series. The public property reads and writes the series
 * through a private reference object, and that reference is what gets serialized and persisted.
 * Validation runs the base pump checks and then requires both the flow and rotation-speed
 * references.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Represents a variable pump inside Influx.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "VariableSpeedPump")]
    public class VariableSpeedPump : Pump
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public VariableSpeedPump()
        {
            // Created here so the property accessors can use Instance on a constructed pump
            // without a null check.
            RotationSpeedTimeSeriesReference = new ScalarTimeSeriesReference(true);
        }

        /// <summary>
        /// Time series of the rotation speed of the pump.</summary>
        public ScalarTimeSeries RotationSpeedTimeSeries
        {
            get
            {
                return RotationSpeedTimeSeriesReference.Instance;
            }
            set
            {
                RotationSpeedTimeSeriesReference.Instance = value;
            }
        }

        /// <summary>
        /// Serialized under the public property's name, so stored data refers to
        /// RotationSpeedTimeSeries rather than the private reference.
        /// </summary>
        [DataMember(Name = "RotationSpeedTimeSeries")]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "RotationSpeedTimeSeries")]
        [StandardInfluxQuantity(StandardQuantities.RotationSpeed)]
        private ScalarTimeSeriesReference RotationSpeedTimeSeriesReference { get; set; }

        #region object validate overriding

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);

            // FlowTimeSeriesReference comes from Pump and is checked alongside the rotation-speed
            // reference.
            context.CheckEntityReferenceIsNotNull(this, FlowTimeSeriesReference, RotationSpeedTimeSeriesReference);
        }

        #endregion
    }
}
