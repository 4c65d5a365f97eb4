/*
 * Defines the base for rainfall models whose subclasses supply rainfall inputs, while the base
 * works out which time series the model owns. GetModelAreas finds every rain area that is also a
 * geographic area and whose RainSetting is linked to this model; it throws when none is found.
 * GetAttachedSeries walks those areas and collects their raw rain and weather series, per-input
 * intermediate series when the setting asks to save them, and net rain for catchments that have it
 * enabled. Those series are added to the model's output series and are also purged with it.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Entities
{
    [DataContract( Name = "RainfallModel", Namespace = "http://schemas.fendavia.com/influx/1.0.0" )]
    [LocalizableDisplayName( typeof( EntitiesResources ), nameof( EntitiesResources.RainfallModel ) )]
    public abstract class InfluxRainfallModel : Model
    {
        /// <summary>
        /// Two overloads give the inputs either while changes are being saved or during execution.
        /// GetAttachedSeries uses only the execution-store overload, to name the intermediate
        /// series.
        /// </summary>
        public abstract RainfallInput[] GetInputs( IInfluxEntitySaveChangesContext context );

        public abstract RainfallInput[] GetInputs( IExecutionEntityStore entityStore );

        /// <summary>
        /// Pairs a rain area with the RainSetting read from it, so that callers need not look the
        /// setting up again.
        /// </summary>
        protected record RainAreaWithSettings
        {
            public RainArea RainArea { get; init; }

            public RainSetting RainSetting { get; init; }
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( EntitiesResources ), nameof( EntitiesResources.ResultStep ) )]
        [PositiveTimeSpan( AllowZero = false )]
        public TimeSpan ResultStep { get; set; }


        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName( typeof( EntitiesResources ), nameof( EntitiesResources.ComputeStep ) )]
        [PositiveTimeSpan( AllowZero = false )]
        public TimeSpan ComputeStep { get; set; }

        public virtual bool SupportOptimizedStorage => false;

        /// <summary>
        /// Both steps default to five minutes; the attributes on the properties reject a zero
        /// value.
        /// </summary>
        protected InfluxRainfallModel()
        {
            ComputeStep = TimeSpan.FromMinutes( 5 );
            ResultStep = TimeSpan.FromMinutes( 5 );
        }

        /// <summary>
        /// The purge set is exactly the attached series, so a model with no linked rain area throws
        /// here through GetModelAreas.
        /// </summary>
        public override IEnumerable<ITimeSeriesBase> GetAdditionalTimeSeriesToPurge( IExecutionEntityStore entityStore )
        {
            return GetAttachedSeries( entityStore );
        }

        /// <summary>
        /// Starts with the descendant series of this model and then appends the per-area attached
        /// series. No de-duplication is done between the two sources.
        /// </summary>
        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries( IExecutionEntityStore entityStore )
        {
            var list = EntitiesHelper.GetDescendantTimeSeries( this, entityStore ).ToList();
            list.AddRange( GetAttachedSeries( entityStore ) );

            return list;
        }

        protected IReadOnlyList<ITimeSeriesBase> GetAttachedSeries( IExecutionEntityStore entityStore )
        {

            var rainAreaSettings = GetModelAreas( entityStore.Entities );

            var outputTimeSeries = new List<ITimeSeriesBase>();

            foreach( var rs in rainAreaSettings )
            {
                var setting = rs.RainSetting;
                var area = rs.RainArea;
                // The property pattern also skips a null setting, not only a disabled flag.
                if( setting is { SaveIntermediateResults: true } )
                {
                    // input timeseries which are not the original ones.
                    foreach( var input in GetInputs( entityStore ) )
                    {
                        // GetInputs is called again for each area, and one attached series is
                        // fetched per input name.
                        outputTimeSeries.Add( setting.GetAttachedScalarTimeSeries( area, input.Name ) );
                    }
                }

                // Raw rain and weather series are added for every linked area, whether or not
                // intermediate results are saved.
                outputTimeSeries.Add( area.GetRawRainTimeSeries() );
                outputTimeSeries.Add( area.GetWeatherTimeSeries() );

                if( area is Catchment catchment )
                {
                    // Net rain is added only for areas that are Catchment instances and have a
                    // NetRainSetting with Enable set to true.
                    var netrainSetting = catchment.GetAttachedProperty<NetRainSetting>();
                    if( netrainSetting is { Enable: true } )
                    {
                        outputTimeSeries.Add( catchment.GetAttachedScalarTimeSeries( "NetRain" ) );
                    }
                }
            }

            return outputTimeSeries.SelectNonNull( ts => ts ).ToList();
        }

        protected List<RainAreaWithSettings> GetModelAreas( IEnumerable<EntityBase> entities )
        {
            List<RainAreaWithSettings> result = new();

            // An entity must be both a RainArea and an IGeographicArea to be considered.
            foreach( var rainArea in entities.OfType<RainArea>().Where( e => e is IGeographicArea ) )
            {
                RainSetting setting = rainArea.GetAttachedProperty<RainSetting>();
                // Each area's own RainSetting decides whether it belongs to this model.
                if( setting.IsLinkedWithRainfallModel( this ) )
                {
                    result.Add( new RainAreaWithSettings { RainArea = rainArea, RainSetting = setting } );
                }
            }

            // An empty result is an error, so every caller of GetModelAreas gets an
            // InvalidOperationException that names the model.
            if( !result.Any() )
            {
                throw new InvalidOperationException( "No Rain Area has been configured for " + Name );
            }

            return result;
        }
    }
}
