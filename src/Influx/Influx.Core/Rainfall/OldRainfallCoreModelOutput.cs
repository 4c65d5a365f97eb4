/*
 * Holds the per-subcatchment output entity of the older rainfall model. It links one Catchment and
 * two embedded scalar series for raw and net rain. Each public property forwards to the Instance
 * of a serialized reference, so the references are what get persisted. The explicit interface
 * members expose the catchment and the parent's name to code that works through
 * ISubCatchmentLinkedEntity.
 */
using FendaVia.Em2s.TimeSeries;
using System;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Entities
{
	[DataContract( Namespace = "http://schemas.fendavia.com/influx/1.0.0" )]
	[LocalizableDisplayName( typeof( EntitiesResources ), "RainfallModelOutput" )]
    public class OldRainfallCoreModelOutput : InfluxEntity, ISubCatchmentLinkedEntity
    {
        #region ISubCatchmentLinkedEntity Implementation

        /// <summary>
        /// Exposes the same catchment as the public SubCatchment property to callers that see only
        /// the interface.
        /// </summary>
        Catchment ISubCatchmentLinkedEntity.SubCatchment
        {
            get { return SubCatchment; }
        }

        /// <summary>
        /// The linked name comes from Parent, not from this entity, so it needs a parent to be set;
        /// CompleteRainfallOutputs sets the parent to the owning model.
        /// </summary>
        string ISubCatchmentLinkedEntity.LinkedName
        {
            get { return Parent.Name; }
        }

        #endregion ISubCatchmentLinkedEntity Implementation

        #region Public Properties

        /// <summary>
        /// Reads and writes go through SubCatchmentReference, which is the property that is
        /// actually serialized.
        /// </summary>
        public Catchment SubCatchment
        {
            get
            {
                return SubCatchmentReference.Instance;
            }
            set
            {
                SubCatchmentReference.Instance = value;
            }
        }

        /// <summary>
        /// Returns an empty string instead of null when no catchment is attached.
        /// </summary>
        public string SubCatchmentTag
        {
            get
            {
                if( SubCatchment != null )
                {
                    return SubCatchment.Tag;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Persisted under the data member name "SubCatchment", so the serialized shape uses the
        /// short name rather than the property name.
        /// </summary>
        [LocalizableDisplayName( typeof( EntitiesResources ), nameof( EntitiesResources.SubCatchment ) )]
        [DataMember( Name = "SubCatchment" )]
        [ConfigurationPersistable]
        public EntityReference<Catchment> SubCatchmentReference { get; set; }

        /// <summary>
        /// Forwards to the embedded reference; its Instance may be empty until
        /// CreateOrDeleteEmbeddedTimeSeries has created the series.
        /// </summary>
        public ScalarTimeSeries RawRainTimeSeries
        {
            get { return RawRainTimeSeriesReference.Instance; }
            set { RawRainTimeSeriesReference.Instance = value; }
        }

        public ScalarTimeSeries NetRainTimeSeries
        {
            get { return NetRainTimeSeriesReference.Instance; }
            set { NetRainTimeSeriesReference.Instance = value; }
        }

        /// <summary>
        /// Internal, so only this assembly sets it directly; CompleteRainfallOutputs uses it to
        /// create the embedded series.
        /// </summary>
        [DataMember( Name = "RawRainTimeSeries" )]
        [ConfigurationPersistable]
        [Influx.StandardInfluxQuantity(StandardQuantities.Precipitation)]
        [LocalizableDisplayName(typeof(EntitiesResources), "RawRainTimeSeries")]
        internal ScalarTimeSeriesReference RawRainTimeSeriesReference { get; set; }

        [DataMember( Name = "NetRainTimeSeries" )]
        [ConfigurationPersistable]
        [Influx.StandardInfluxQuantity(StandardQuantities.Precipitation)]
        [LocalizableDisplayName(typeof(EntitiesResources), "NetRainTimeSeries")]
        internal ScalarTimeSeriesReference NetRainTimeSeriesReference { get; set; }
        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// All three references are created here, so the forwarding properties never dereference a
        /// null reference on a new instance. Both series references are marked as embedded.
        /// </summary>
        public OldRainfallCoreModelOutput()
        {
            SubCatchmentReference = new EntityReference<Catchment>();
            RawRainTimeSeriesReference = new ScalarTimeSeriesReference(isEmbedded: true);
            NetRainTimeSeriesReference = new ScalarTimeSeriesReference(isEmbedded: true);
        }

        #endregion Constructor

        #region Protected Methods

        /// <summary>
        /// Validation fails when no catchment reference is set.
        /// </summary>
        protected override void OnValidate( IObjectValidationContext context )
        {
            base.OnValidate( context );

            context.CheckEntityReferenceIsNotNull( this, SubCatchmentReference );
        }

        #endregion Protected Methods
    }
}
