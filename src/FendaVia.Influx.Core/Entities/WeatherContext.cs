/*
 * Classifies the weather as dry, rain, heavy rain or unknown from a set of precipitation inputs,
 * and writes the state as an integer into a precipitation context time series. Execute and
 * ExecuteOffline both call Compute. Compute runs every input's threshold detection twice: once
 * with the high rule and the heavy-rain threshold, then with the low rule and the rain threshold.
 * The combined answers choose the state, which is saved and dispatched only when it differs from
 * the sample already stored at that time. Saving the entity makes sure the context series exists,
 * and simulation start stores an unknown state when none exists for the current time.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.Serialization;
using Lordetro.Em2s.Application.TimeSeries;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.Sql;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.Operation;
using FendaVia.Influx.Execution;
using FendaVia.Influx.OfflineSimulation;


namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = Consts.XmlNamespace)]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.WeatherContext))]
    public class WeatherContext : InfluxEntity, IWeatherContext, IScheduledTask
    {
        /// <summary>
        /// One trace source shared by all instances. It records whether each computation produced a
        /// known state.
        /// </summary>
        static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /***************************************************/
        /****                  Constructors             ****/
        /***************************************************/

        public WeatherContext()
        {
            // Everything is created up front, so a new context has no null rule, scheduler or
            // input list.
            InfluxScheduler = new InfluxSchedulerConfiguration();
            PrecipitationContextTimeSeriesReference = new ScalarTimeSeriesReference(true);
            PrecipitationInputs = new Collection<WeatherContextPrecipitationInput>();
            LowPrecipitationRule = new WeatherContextDetectionRule();
            HighPrecipitationRule = new WeatherContextDetectionRule();
        }


        /***************************************************/
        /****                  Properties               ****/
        /***************************************************/
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Scheduler))]
        [Required]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PrecipitationInputs))]
        public Collection<WeatherContextPrecipitationInput> PrecipitationInputs { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.LowPrecipitationRule))]
        public WeatherContextDetectionRule LowPrecipitationRule { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HighPrecipitationRule))]
        public WeatherContextDetectionRule HighPrecipitationRule { get; set; }

        #region Calculated

        /// <summary>
        /// Wraps the reference's Instance. The reference is what gets serialized, under this
        /// property's name.
        /// </summary>
        public ScalarTimeSeries PrecipitationContextTimeSeries
        {
            get => PrecipitationContextTimeSeriesReference.Instance;
            set => PrecipitationContextTimeSeriesReference.Instance = value;
        }

        /// <summary>
        /// The series stores WeatherState values as numbers, as ListOfValueQuantity declares.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember(Name = nameof(PrecipitationContextTimeSeries))]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PrecipitationContextTimeSeries))]
        [ListOfValueQuantity(typeof(WeatherState))]
        internal ScalarTimeSeriesReference PrecipitationContextTimeSeriesReference { get; set; }
        #endregion

        /***************************************************/
        /****               Public Methods               ****/
        /***************************************************/
        #region Execution

        public void Execute(IInfluxTaskExecutionContext context)
        {
            Compute(context, context.CurrentTime);
        }

        /// <summary>
        /// In single step mode it replays every step from InitializationStartTime to EndTime, both
        /// included, one scheduler period apart. For example, 00:00 to 01:00 with a 15 minute
        /// period gives five computations. Otherwise it computes once, at the current time.
        /// </summary>
        public void ExecuteOffline(IOfflineSimulationExecutionContext context)
        {
            if (context.SingleStepMode)
            {
                DateTime current = context.InitializationStartTime;
                TimeSpan period = InfluxScheduler.Period.TimeSpan;
                // A zero period would never advance current, so the loop could not end. This is
                // rejected with an exception instead.
                if (period == TimeSpan.Zero)
                {
                    throw new InvalidOperationException();
                }

                while (current <= context.EndTime)
                {
                    Compute(context, current);
                    current = current + period;
                }
            }
            else
            {
                Compute(context, context.CurrentTime);
            }
        }

        #endregion

        /***************************************************/
        /****              Private Methods              ****/
        /***************************************************/
        #region Private mMethods

        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            // Makes sure the context series exists when the entity is saved, and supplies a
            // ModelScalarDataSource factory for creating it.
            PrecipitationContextTimeSeriesReference.CreateTimeSeriesWithSourceIfNotExists(() => new ModelScalarDataSource());
        }

        protected override void OnInitializeSimulation(SimulationInitializationContext context)
        {
            DateTime now = DateTimeHelper.UtcNowInSeconds;

            // If there is no sample at the current time, it stores Unknow there, so the series
            // starts the simulation with a value.
            DataSample<double>? dataSample = PrecipitationContextTimeSeries.GetDataSample(now);
            if (dataSample == null)
            {
                dataSample = new DataSample<double>(now, WeatherParser.ToInt(WeatherState.Unknow));
                PrecipitationContextTimeSeries.Source.SaveDataSample(dataSample);
            }
        }

        private void Compute(IInfluxTaskExecutionContext context, DateTime time)
        {
            ComputePrecipitation(context, time);
        }


        /// <summary>
        /// Computes the precipitation.
        /// </summary>
        /// <param name="time">The computation time.</param>
        private void ComputePrecipitation(IInfluxTaskExecutionContext context, DateTime time)
        {
            // Combines the inputs: the first true stops the loop, a null answer is ignored, and
            // otherwise the last false is kept. Example: answers null, false, true give true.
            // Answers null, false give false. No inputs, or only null answers, leave the result
            // null.
            bool? isHeavyRaining = null;
            //Test if is heavy raining first
            foreach (WeatherContextPrecipitationInput input in PrecipitationInputs)
            {
                bool? result = input.DetectThreshold(time, input.TimeSeriesInput, HighPrecipitationRule, input.HeavyRainThreshold);
                if (result.HasValue)
                {
                    isHeavyRaining = result;
                    if (result.Value == true)
                    {
                        break;
                    }
                }
            }

            // Same combination as above, but uses the low rule and each input's RainThreshold.
            bool? isRaining = null;
            //Test if is raining
            foreach (WeatherContextPrecipitationInput input in PrecipitationInputs)
            {
                bool? result = input.DetectThreshold(time, input.TimeSeriesInput, LowPrecipitationRule, input.RainThreshold);
                if (result.HasValue)
                {
                    isRaining = result;
                    if (result == true)
                    {
                        break;
                    }
                }
            }

            // The state stays Unknow unless both checks gave an answer, even when heavy rain was
            // detected.
            WeatherState weatherState = WeatherState.Unknow;

            if (isHeavyRaining.HasValue && isRaining.HasValue)
            {
                // Heavy rain wins over rain, and dry is chosen only when both checks are false.
                if (isHeavyRaining.Value)
                {
                    weatherState = WeatherState.HeavyRain;
                }
                else if (isRaining.Value)
                {
                    weatherState = WeatherState.Rain;
                }
                else
                {
                    weatherState = WeatherState.Dry;
                }
            }

            //Write precipitation context
            int weather = Convert.ToInt32(weatherState);

            //Check if value exist already
            DataSample<double>? dataSample = PrecipitationContextTimeSeries.GetDataSample(time);

            // Writes only when no sample exists at this time or its value differs, so repeated
            // runs with the same state do not save or dispatch again.
            if (dataSample == null || dataSample.Value != weather)
            {
                // The dispatcher is disposed at the end of the using block, after the sample is
                // saved and the compute is appended.
                using (IComputeDispatcher dispatcher = context.ComputeDispatcherFactory.Create($"Weather context {Name}"))
                {
                    //Force weather state
                    PrecipitationContextTimeSeries.Source.SaveDataSample(DataSampleHelper.CreateRaw<double>(time, weather));
                    // Passes the same instant as both bounds, so only the written time is covered.
                    dispatcher.AppendObservedCompute(time, time, PrecipitationContextTimeSeries);
                }
            }

            if (weatherState == WeatherState.Unknow)
            {
                // An unknown state is logged as an error and a known state as information. Either
                // way, the state is still written to the series above.
                TraceSource.TraceError(EntitiesResources.UnableToComputePrecipitationContext);
            }
            else
            {
                TraceSource.TraceInformation(StringHelper.FormatCurrentCulture(EntitiesResources.PrecipitationContextComputed, weatherState));
            }
        }
        #endregion
    }
}
