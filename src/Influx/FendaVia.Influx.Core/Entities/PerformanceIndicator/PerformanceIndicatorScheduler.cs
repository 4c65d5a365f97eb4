/*
 * Runs a scheduled performance computation: it prunes old runs, fixes a forecast time, records a
 * new run, then works through every weather indicator whose parent Id is this scheduler's Id. For
 * each one it computes the weather indicator, then its flow meter indicators, then its sector
 * indicators. Each flow meter indicator is first checked for data coverage over the hindcast
 * window, then computed in dry or wet weather mode depending on the time the weather indicator
 * returns. The run record is saved before the work and again at the end, marked as succeeded or
 * failed, and a fault series is written in both cases. Validation rejects a scheduler period that
 * falls strictly inside a flow meter's steady volume window.
 */
namespace FendaVia.Influx.Entities.PerformanceIndicator
{
	#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using FendaVia.Em2s;
using FendaVia.Em2s.Alarms;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.TimeSeries;
	#endregion

	/// <summary>
	/// Scheduler definition of a performance computation executed on events.
	/// </summary>
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.IndicatorScheduler))]
	public sealed class PerformanceIndicatorScheduler : Model, ITaskWithUserOptions, IScheduledTask, IScheduledTaskOptions
	{
		#region Fields

		/// <summary>
		/// Shared by all instances; it receives the data coverage warnings and the
		/// end-of-computation message from Execute.
		/// </summary>
		private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

		/// <summary>
		/// Gets the scheduler definition.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Scheduler))]
		[Required]
		public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

		/// <summary>
		/// Gets the time period used as initialization.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.InitializationHindcast))]
		public TimeSpan InitializationHindcast { get; set; }

		/// <summary>
		/// Gets the time period to move back prior to the run execution. Default value is no offset.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.HindcastOffset))]
		public TimeSpan HindcastOffset { get; set; }

		/// <summary>
		/// Gets the time period keeping the run history.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.KeepRunHistory))]
		[PositiveValue(true)]
		public TimeSpan KeepRunHistory { get; set; }

		/// <summary>
		/// Gets the sample periodicity.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.SamplePeriodicity))]
		[PositiveValue(true)]
		public TimeSpan SamplePeriodicity { get; set; }

		/// <summary>
		/// Gets the rain validity threshold value.
		/// </summary>
		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ValidityThreshold))]
		public double ValidityThreshold { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PerformanceIndicatorScheduler()
		{
			// Defaults: runs every hour with a one-day hindcast and hourly samples. Flow data must
			// cover 80 percent of the hindcast. HindcastOffset and KeepRunHistory stay at zero.
			this.InfluxScheduler = new InfluxSchedulerConfiguration
			{
				Period = new PeriodSpan(1, PeriodSpanUnit.Hour)
			};

			// Also the reference length for the coverage check. With the default 80 percent, at
			// least 19.2 hours of the 24 must be covered.
			this.InitializationHindcast = TimeSpan.FromDays(1);
			this.SamplePeriodicity = TimeSpan.FromHours(1);
			this.ValidityThreshold = 80d;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets a value indicating whether the task shall be executed on startup.
		/// </summary>
		bool IScheduledTaskOptions.RunImmediatelyAfterStartup => false;

		#endregion

		#region Methods

		/// <summary>
		/// Executes the scheduled task.
		/// </summary>
		/// <param name="context">Task execution context.</param>
		public void Execute(IInfluxTaskExecutionContext context)
		{
			// Initialization progress is reported as 0, 20, 50 and 80 and then ended, before the
			// indicator subtask starts.
			var globalProgress = context.Progress.CreateSubTask(EntitiesResources.Initialization, 1);
			var indicatorProgress = context.Progress.CreateSubTask(EntitiesResources.StartingPerformanceIndicatorRun, 100);

			globalProgress.ReportProgress(0d);

#pragma warning disable CA1031		// Do not catch general exception types
			// Deletes this scheduler's runs older than CurrentTime minus KeepRunHistory before a
			// new run is created. With the default zero, the cutoff is the current time itself.
			CleanupHistory(context);

			context.CancellationToken.ThrowIfCancellationRequested();

			// Scheduled runs use the current time rounded to the hour and moved back by
			// HindcastOffset. A user run replaces this below with its own TimeOfForecast, and no
			// offset is applied to it.
			var timeOfForecast = context.CurrentTime.RoundDate(TimeSpan.FromHours(1)).Add(-this.HindcastOffset);
			var hindcast = this.InitializationHindcast;
			if (context.Parameters is RunParameters parameters)
			{
				timeOfForecast = parameters.TimeOfForecast;
			}

			timeOfForecast.IsLowerThanCurrentUtcTime();

			globalProgress.ReportProgress(20d);

			// The run is saved right away, so a record exists even if the computation fails; the
			// catch block then updates this same record.
			var run = context.ModelExecutionRepository.CreateNewModelExecution<PerformanceIndicatorExecutionScheduler>(this, this.Name, timeOfForecast);
			run.Hindcast = hindcast;
			run.Forecast = TimeSpan.Zero;

			context.ModelExecutionRepository.Save(run);

			globalProgress.ReportProgress(50d);

			// The run directory may not exist yet; WriteAllText below needs it.
			if (!Directory.Exists(run.RunDirectory))
			{
				Directory.CreateDirectory(run.RunDirectory);
			}

			// Writes a small text file named after the scheduler into the run directory, giving
			// the run name, forecast time and the hindcast and forecast durations.
			var runInformationText = new StringBuilder();
			runInformationText.AppendLine(string.Format(CultureInfo.InvariantCulture, "RunName: {0}", run.Name));
			runInformationText.AppendLine(string.Format(CultureInfo.InvariantCulture, "TimeOfForecast: {0}", timeOfForecast));
			runInformationText.AppendLine(string.Format(CultureInfo.InvariantCulture, "HindcastDurationHours: {0}", run.Hindcast));
			runInformationText.AppendLine(string.Format(CultureInfo.InvariantCulture, "ForecastDurationHours: {0}", run.Forecast));
			File.WriteAllText(Path.Combine(run.RunDirectory, this.Name + ".txt"), runInformationText.ToString());

			globalProgress.ReportProgress(80d);
			globalProgress.ReportEnd();
			indicatorProgress.ReportProgress(0d);

			var step = 0;
			try
			{
				// The execution time is saved only at the end of the using block, so a run that
				// fails or is cancelled never reaches SaveExecutionTime.
				using (var performanceTimeSeriesScope = new PerformanceTimeSeriesScope(this.PerformanceTimeSeries))
				{
					var weatherIndicators = context.EntityStore.Entities.OfType<WeatherIndicator>().Where(e => e.Parent?.Id == this.Id);
					// Start of the hindcast window. For example, with a forecast time of 12:00 and
					// a one-day hindcast, the window starts at 12:00 the day before.
					var startTime = timeOfForecast.Add(-run.Hindcast);

					foreach (var weatherIndicator in weatherIndicators)
					{
						context.CancellationToken.ThrowIfCancellationRequested();

						// The returned time decides the mode below: if it equals timeOfForecast,
						// dry weather is computed; otherwise wet weather is computed from that
						// time.
						var verificationTime = weatherIndicator.Compute(context, timeOfForecast, run.Hindcast);
						foreach (var flowMeterIndicator in context.EntityStore.Entities.OfType<FlowMeterIndicator>().Where(e => e.Parent == weatherIndicator))
						{
							// Only valid, non-missing flow samples in the window count toward
							// coverage and are passed to the dry and wet weather computations.
							var series = flowMeterIndicator.FlowMeter.FlowTimeSeries.GetDataSamples<double>(startTime, timeOfForecast).Where(e => e.IsValidAndNotMissing());
							// Coverage starts at the full hindcast, and every gap longer than
							// SamplePeriodicity is subtracted from it.
							var hindcastPeriodComputed = this.InitializationHindcast;

							// If no sample lies before startTime, a zero-valued sample at
							// startTime is used, so a late first sample counts as a gap from the
							// window start.
							var previousSample = series.FirstOrDefault(e => e.Time < startTime) ?? InfluxDataSampleHelper.CreateRaw<double>(startTime, 0d, true, default(DataSampleQuality));
							foreach (var sample in series)
							{
								var delta = sample.Time - previousSample.Time;
								if (delta > this.SamplePeriodicity)
								{
									hindcastPeriodComputed -= delta;
								}

								previousSample = sample;
							}

							// The time between the last sample and the forecast time is always
							// subtracted, even when it is shorter than SamplePeriodicity.
							hindcastPeriodComputed -= (timeOfForecast - previousSample.Time);

							// Example: 24 h hindcast and a threshold of 80 gives a minimum of 19.2
							// h. Hourly data with one 6 h gap leaves about 18 h, so the indicator
							// is skipped with a warning.
							if (hindcastPeriodComputed.TotalSeconds < (this.InitializationHindcast.TotalSeconds * this.ValidityThreshold) / 100d)
							{
								var errorMessage = StringHelper.FormatCurrentCulture(EntitiesResources.PerfomanceValidationError, weatherIndicator.Name);
								TraceSource.TraceWarning(errorMessage);
								// Progress is the step count divided by the number of weather
								// indicators, and a warning also advances the step count.
								indicatorProgress.ReportProgress(step++ / (double)weatherIndicators.Count(), errorMessage);
							}
							else if (verificationTime == timeOfForecast)
							{
								// Case where there's no alert
								flowMeterIndicator.ComputeDryWeather(timeOfForecast, run.Hindcast, series.ToArray());
							}
							else
							{
								// Case where there's an alert
								flowMeterIndicator.ComputeWetWeather(timeOfForecast, run.Hindcast, verificationTime, series.ToArray());
							}
						}

						// Sector indicators run after the flow meter indicators, because
						// SectorIndicator.Compute reads flow meter volume series at this same
						// timeOfForecast.
						foreach (var sectorIndicator in context.EntityStore.Entities.OfType<SectorIndicator>().Where(e => e.Parent == weatherIndicator))
						{
							sectorIndicator.Compute(timeOfForecast);
						}

						var infoMessage = StringHelper.FormatCurrentCulture(EntitiesResources.WeatherIndicatorProcessed, weatherIndicator.Name);
						indicatorProgress.ReportProgress(step++ / (double)weatherIndicators.Count(), infoMessage);
					}

					performanceTimeSeriesScope.SaveExecutionTime();
				}

				// A run is marked successful only after every weather indicator has been processed
				// without an exception.
				run.ExecutionEnd(true);
				context.ModelExecutionRepository.Save(run);

				this.SaveModelFaultTimeSeries(context.CurrentTime, false, context.ComputeDispatcherFactory);
				TraceSource.TraceInformation(StringHelper.FormatCurrentCulture(EntitiesResources.EndOfPerformanceComputation, this.Name));
			}
			catch (Exception e)
			{
				// Covers cancellation as well: the run is stored as failed with the exception
				// text, and the exception is rethrown to the caller.
				this.SaveModelFaultTimeSeries(context.CurrentTime, true, context.ComputeDispatcherFactory);
				run.Errors = e.ToString();
				run.ExecutionEnd(false);
				context.ModelExecutionRepository.Save(run);
				throw;
			}

#pragma warning restore CA1031		// Do not catch general exception types
		}

		/// <summary>
		/// Gets the default user run options.
		/// </summary>
		/// <returns>Default options of the user run.</returns>
		public TaskUserParameters GetUserRunDefaultOptions()
		{
			// Default for user runs: the current UTC time rounded to the hour, without the
			// HindcastOffset that scheduled runs apply.
			var roundedDate = DateTime.UtcNow.RoundDate(TimeSpan.FromHours(1));
			var parameters = new RunParameters
			{
				TimeOfForecast = roundedDate,
			};

			return parameters;
		}

		/// <summary>
		/// Provides the output time-series that are computed by this task.
		/// </summary>
		/// <param name="entityStore">The entity store.</param>
		/// <returns>
		/// A collection of output time-series.
		/// An empty enumerable is returned if not time-series is result of task's execution.
		/// </returns>
		public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
		{
			// Always empty; this task declares no output time series.
			return new List<ITimeSeriesBase>();
		}

		/// <inheritdoc />
		protected override void OnValidateVersionContext(ReadOnlyCollection<IEntityBase> entities, ICollection<ObjectValidationError> errors)
		{
			base.OnValidateVersionContext(entities, errors);

			// Matches weather indicators to this scheduler by reference here, while Execute
			// matches them by Id.
			if (this.InfluxScheduler != null && this.InfluxScheduler.Period != null)
			{
				var schedulerPeriodSeconds = this.InfluxScheduler.Period.Offset.TotalSeconds;

				var weatherIndicators = entities.OfType<WeatherIndicator>().Where(e => e.Parent == this);

				foreach (var weatherIndicator in weatherIndicators)
				{
					var flowMeterIndicators = entities.OfType<FlowMeterIndicator>().Where(e => e.Parent != null && e.Parent == weatherIndicator);
					foreach (var flowMeterIndicator in flowMeterIndicators)
					{
						if (flowMeterIndicator.SteadyVolumeWindow != null)
						{
							var steadyVolumeStartTime = flowMeterIndicator.SteadyVolumeWindow.StartTime.TotalSeconds;
							var steadyVolumeEndTime = flowMeterIndicator.SteadyVolumeWindow.EndTime.TotalSeconds;
							// Both bounds are strict. For example, a one-hour period (3600 s) is
							// rejected for a window of 1800 s to 7200 s, but a period exactly
							// equal to a bound passes.
							if ((schedulerPeriodSeconds > steadyVolumeStartTime) && (schedulerPeriodSeconds < steadyVolumeEndTime))
							{
								var message = StringHelper.FormatCurrentCulture(EntitiesResources.IncompatibleWindow, flowMeterIndicator.Name);

								errors.Add(new ObjectValidationError(ObjectValidationErrorType.Error, message));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Validates the configuration.
		/// </summary>
		/// <param name="context">The validation context.</param>
		protected override void OnValidate(IObjectValidationContext context)
		{
			base.OnValidate(context);
		}

		/// <summary>
		/// Cleanups the history of runs.
		/// </summary>
		/// <param name="context">The task execution context.</param>
		private void CleanupHistory(IInfluxTaskExecutionContext context)
		{
			context.ModelExecutionRepository.DeleteHistory<PerformanceIndicatorExecutionScheduler>(context.CurrentTime.Add(-this.KeepRunHistory), this);
		}

		#endregion
	}
}
