/*
 * Runs a configured external executable as a scheduled or user-triggered model. Execute picks a
 * forecast time and hindcast/forecast windows, takes overrides from ExternalModelTaskOptions, and
 * may find an earlier execution whose hot-start output files can seed this run. It then runs
 * either one pass, or a hindcast pass followed by a forecast pass. Each pass creates and saves an
 * ExternalModelExecution and writes a run description file, the hot-start copies and one file per
 * input into the execution's RunDirectory (data directory, model name, zero-padded Id). It then
 * starts the process there, polls it until exit, timeout or cancellation, and reads the output
 * files into time series and dispatcher computes. GetUserRunDefaultOptions makes the options
 * object that Execute later reads back.
 */
namespace FendaVia.Influx.Entities
{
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
    using FendaVia.Em2s.Configuration;
    using FendaVia.Em2s.TimeSeries;
    using FendaVia.Influx.Client;
    using FendaVia.Influx.Execution;
    using FendaVia.Influx.Execution.TasksManagement;
    using Lordetro.Em2s.Application.TimeSeries;

    /// <summary>
    /// External model, generic model not listed by Influx
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ExternalModel")]
    public class ExternalModel : Model, IScheduledTask, ITaskWithUserOptions
    {
        /// <summary>
        /// Static, so every ExternalModel instance writes its start, end and per-file messages to
        /// one trace source.
        /// </summary>
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalModel"/> class.
        /// </summary>
        public ExternalModel()
        {
            // Constructor defaults for a new configuration; the Required and range attributes on
            // the properties below are what validation checks against.
            this.InfluxScheduler = new InfluxSchedulerConfiguration();
            // Bounds the polling loop in the private Execute; a process still running after five
            // minutes is killed and the pass fails with a TimeoutException.
            this.ExecutionTimeout = TimeSpan.FromMinutes(5);
            this.RunHistoryRetentionDays = 10;

            // TimeStep sets the grid that the forecast time is rounded to and the sampling step of
            // input queries; Initialization is both the oldest a usable hot-start run may be and
            // the hindcast used on a cold start.
            this.TimeStep = TimeSpan.FromHours(1);
            this.Initialization = TimeSpan.FromHours(6);
            this.Hindcast = TimeSpan.Zero;
            this.Forecast = TimeSpan.Zero;
            // Stored without extension; the private Execute appends ".txt" when writing the file.
            this.RunDescriptionFileName = "RunInformation";

            this.ExternalModelFileFormat = new ExternalModelFileFormat();

            // Collections start empty so a new model can be iterated at once; Execute still guards
            // HotStartupFiles with a null-conditional check.
            this.Inputs = new Collection<ExternalModelInput>();
            this.Outputs = new Collection<ExternalModelOutput>();
            this.HotStartupFiles = new Collection<ExternalModelHotStartup>();
        }

        /// <summary>
        /// Gets or sets the influx scheduler.
        /// </summary>
        /// <value>The influx scheduler.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Scheduler")]
        [Required]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        /// <summary>
        /// Gets or sets the time step.
        /// </summary>
        /// <value>The time step.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "TimeStep")]
        [PositiveValue(false)]
        public TimeSpan TimeStep { get; set; }

        /// <summary>
        /// Gets or sets the hindcast.
        /// </summary>
        /// <value>The hindcast duration.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Hindcast")]
        [PositiveValue(true)]
        public TimeSpan Hindcast { get; set; }

        /// <summary>
        /// Gets or sets the forecast.
        /// </summary>
        /// <value>The forecast duration.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Forecast")]
        [PositiveValue(true)]
        public TimeSpan Forecast { get; set; }

        /// <summary>
        /// Gets or sets the hotstart initialization.
        /// </summary>
        /// <value>The hotstart initialization duration.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Initialization")]
        [PositiveValue(true)]
        public TimeSpan Initialization { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to split hindcast and forecast.
        /// </summary>
        /// <value>
        ///   <c>true</c> if split hindcast and forecast; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "SplitHindcastAndForecastRun")]
        public bool SplitHindcastAndForecastRun { get; set; }

        /// <summary>
        /// Gets or sets the inputs.
        /// </summary>
        /// <value>The inputs.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Inputs")]
        public Collection<ExternalModelInput> Inputs { get; set; }

        /// <summary>
        /// Gets or sets the external model file format.
        /// </summary>
        /// <value>The external model file format.</value>
        [DataMember]
        [ConfigurationPersistable]
        [Required]
        [LocalizableDisplayName(typeof(EntitiesResources), "ExternalModelFileFormat")]
        public ExternalModelFileFormat ExternalModelFileFormat { get; set; }

        /// <summary>
        /// Gets or sets the run history retention in days, used to cleanup results.
        /// </summary>
        /// <value>
        /// The run history retention in days.
        /// </value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "RunHistoryRetentionDays")]
        [Range(1, 10000)]
        public int RunHistoryRetentionDays { get; set; }

        /// <summary>
        /// Gets or sets the outputs.
        /// </summary>
        /// <value>The outputs.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Outputs")]
        public Collection<ExternalModelOutput> Outputs { get; set; }

        /// <summary>
        /// Gets or sets the hot start file definitions.
        /// </summary>
        /// <value>The hot start file definitions.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "HotStartupFiles")]
        public Collection<ExternalModelHotStartup> HotStartupFiles { get; set; }

        /// <summary>
        /// Gets or sets the command line.
        /// </summary>
        /// <value>The command line.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ExternalModelCommandLine")]
        [Required]
        public string CommandLine { get; set; }

        /// <summary>
        /// Gets or sets the command line arguments.
        /// </summary>
        /// <value>The command line arguments.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "CommandLineArguments")]
        public string CommandLineArguments { get; set; }

        /// <summary>
        /// Gets or sets the execution timeout.
        /// </summary>
        /// <value>The execution timeout.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "ExecutionTimeout")]
        [PositiveValue(false)]
        public TimeSpan ExecutionTimeout { get; set; }

        /// <summary>
        /// Gets or sets the name of the run description file.
        /// </summary>
        /// <value>The run description file name.</value>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "RunDescriptionFileName")]
        [Required]
        public string RunDescriptionFileName { get; set; }

        /// <summary>
        /// Execute task with optional extra parameters
        /// </summary>
        /// <param name="context">The context.</param>
        public void Execute(IInfluxTaskExecutionContext context)
        {
            // Runs before anything else, so a failing run still prunes old executions.
            this.CleanupHistory(context);

            // Scheduled runs align the forecast time to the TimeStep grid with RoundDate, so
            // repeated triggers within one step share a forecast time.
            var timeOfForecast = context.CurrentTime.RoundDate(this.TimeStep);
            DateTimeExtensions.IsLowerThanCurrentUtcTime(timeOfForecast);
            var hindcast = this.Hindcast;
            var forecast = this.Forecast;
            // Hot start is considered only when at least one hot-start file pair is configured; a
            // null collection makes the comparison false.
            var supportsHotStart = this.HotStartupFiles?.Count > 0;
            var commandLineArguments = this.CommandLineArguments;

            // A user-triggered run replaces all scheduled values: durations come in whole minutes,
            // the time is converted to UTC, and a requested cold start turns hot start off.
            if (context.Parameters is ExternalModelTaskOptions options)
            {
                timeOfForecast = options.TimeOfForecast.ToUniversalTime();
                hindcast = TimeSpan.FromMinutes(options.HindcastMinutes);
                forecast = TimeSpan.FromMinutes(options.ForecastMinutes);
                supportsHotStart = options.SupportsHotStart && !options.ColdStart;

                commandLineArguments = options.CommandLineArguments;
            }

            ExternalModelExecution previousExecution = null;
            if (supportsHotStart)
            {
                // Search window for a previous execution, e.g. time 12:00 and Initialization 6h:
                // with zero hindcast it is 06:00 to 11:59:59, and with a 2h hindcast it is 06:00
                // to 10:00.
                var minTimeOfForecast = timeOfForecast - this.Initialization;
                var maxTimeOfForecast = hindcast == TimeSpan.Zero ? timeOfForecast.AddSeconds(-1) : timeOfForecast - hindcast;
                var criteria = new ModelExecutionCriteria(this, minTimeOfForecast, maxTimeOfForecast, true);
                // Executions with zero hindcast are excluded, which drops the forecast-only pass
                // of a split run; the last one returned by the repository is taken.
                previousExecution =
                    context.ModelExecutionRepository.GetModelExecution<ExternalModelExecution>(criteria)
                        .Where(r => r.Hindcast != TimeSpan.Zero)
                        .LastOrDefault();
                // With a previous run the hindcast covers the gap since its forecast time, e.g.
                // previous at 09:00 and now 12:00 gives 3h; without one the run spins up over
                // Initialization.
                hindcast = previousExecution != null ? timeOfForecast - previousExecution.ForecastTime : this.Initialization;

                // If any configured hot-start output is missing from the previous run directory,
                // the run falls back to a cold start rather than failing when it copies the files.
                if (previousExecution != null
                    && this.HotStartupFiles.Any(hsf => !File.Exists(Path.Combine(previousExecution.RunDirectory, hsf.Output))))
                {
                    previousExecution = null;
                    hindcast = this.Initialization;
                }
            }

            // In split mode the hindcast pass has zero forecast and the forecast pass has zero
            // hindcast, with the same forecast time. The hindcast execution is passed as the
            // forecast pass's previous run, so its hot-start outputs seed it. If the hindcast pass
            // throws, the forecast pass never runs.
            if (this.SplitHindcastAndForecastRun)
            {
                var hindcastExecution = this.Execute(context, timeOfForecast, hindcast, TimeSpan.Zero, previousExecution, commandLineArguments);
                this.Execute(context, timeOfForecast, TimeSpan.Zero, forecast, hindcastExecution, commandLineArguments);
            }
            else
            {
                this.Execute(context, timeOfForecast, hindcast, forecast, previousExecution, commandLineArguments);
            }
        }

        /// <summary>
        /// Gets the user run default options.
        /// </summary>
        /// <returns>Task to start execution with defaults options</returns>
        public TaskUserParameters GetUserRunDefaultOptions()
        {
            // No task context exists here, so the repository comes from the service provider.
            var repository = this.ServiceProvider.GetService<IModelExecutionRepository>();

            // Uses the current UTC time instead of a context time, rounded to TimeStep as a
            // scheduled run would be.
            var timeOfForecast = DateTime.UtcNow.RoundDate(this.TimeStep);
            var supportsHotStart = this.HotStartupFiles?.Count > 0;
            var hindcast = this.Hindcast;
            ExternalModelExecution previousExecution = null;

            if (supportsHotStart)
            {
                // Same window as in Execute, built from the configured Hindcast. The previous
                // run's hot-start files are not checked here; Execute repeats the search and the
                // file check when the options come back.
                var maxTimeOfForecast = Hindcast == TimeSpan.Zero ? timeOfForecast.AddSeconds(-1) : timeOfForecast - Hindcast;
                var criteria = new ModelExecutionCriteria(this, timeOfForecast - this.Initialization, maxTimeOfForecast, true);
                previousExecution =
                    repository.GetModelExecution<ExternalModelExecution>(criteria)
                        .Where(r => r.Hindcast != TimeSpan.Zero)
                        .LastOrDefault();
                hindcast = previousExecution != null ? (timeOfForecast - previousExecution.ForecastTime) : this.Initialization;
            }

            // Durations are truncated to whole minutes by the int cast, e.g. 90.5 minutes becomes
            // 90; ColdStart is true whenever no previous execution was found.
            return new ExternalModelTaskOptions
            {
                TimeOfForecast = timeOfForecast,
                HindcastMinutes = (int)hindcast.TotalMinutes,
                ForecastMinutes = (int)this.Forecast.TotalMinutes,
                SupportsHotStart = supportsHotStart,
                ColdStart = previousExecution == null,
                CommandLineArguments = this.CommandLineArguments
            };
        }

        /// <summary>
        /// Gets the additional time series to purge.
        /// </summary>
        /// <param name="entityStore">The entity store.</param>
        /// <returns>Additional time series</returns>
        public override IEnumerable<ITimeSeriesBase> GetAdditionalTimeSeriesToPurge(IExecutionEntityStore entityStore)
        {
            // The time series of every configured output are purged along with the model's own
            // data.
            return this.Outputs.Select(x => x.TimeSeries);
        }

        /// <summary>
        /// Gets the output time series.
        /// </summary>
        /// <param name="entityStore">The entity store.</param>
        /// <returns>Time series to purge</returns>
        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
        {
            // Always an empty list, so the outputs are not reported through this method even
            // though they are written during a run.
            return new List<ITimeSeriesBase>();
        }

        private void CleanupHistory(IInfluxTaskExecutionContext context)
        {
            // Cutoff is the task's current time minus the retention days, e.g. with the default of
            // 10, executions older than ten days before CurrentTime are deleted for this model.
            context.ModelExecutionRepository.DeleteHistory<ExternalModelExecution>(context.CurrentTime.AddDays(-this.RunHistoryRetentionDays), this);
        }

        /// <summary>
        /// Runs one pass and returns its saved execution, which the split mode passes to the
        /// forecast pass as the hot-start source.
        /// </summary>
        private ExternalModelExecution Execute(
            IInfluxTaskExecutionContext context,
            DateTime timeOfForecast,
            TimeSpan hindcast,
            TimeSpan forecast,
            ExternalModelExecution previousExecution,
            string commandLineArguments)
        {
            TraceSource.TraceInformation(EntitiesResources.StartingExternalModelRun.FormatCurrentCulture(this.Name, timeOfForecast, hindcast.TotalHours, forecast.TotalHours));
            // The execution is saved at once, so a record exists even if the pass fails; the catch
            // block updates and saves that same object.
            var result = context.ModelExecutionRepository.CreateNewModelExecution<ExternalModelExecution>(this, this.Name, timeOfForecast);
            result.Hindcast = hindcast;
            result.Forecast = forecast;

            context.ModelExecutionRepository.Save(result);

            if (!Directory.Exists(result.RunDirectory))
            {
                Directory.CreateDirectory(result.RunDirectory);
            }

            // The dispatcher is disposed when the pass ends, after both success and failure; both
            // paths also use it to save the fault time series.
            using (var dispatcher = context.ComputeDispatcherFactory.Create(this.Name))
            {
                try
                {
                    // SaveExecutionTime is reached only on the success path, so failed passes
                    // record no execution time.
                    var performanceTimeSeriesScope = new PerformanceTimeSeriesScope(this.PerformanceTimeSeries);
                    using (performanceTimeSeriesScope)
                    {
                        context.Progress.ReportProgress(0);

                        // Data window for the inputs, e.g. time 12:00, hindcast 6h and forecast
                        // 48h span from 06:00 to 12:00 two days later.
                        var minimumTime = timeOfForecast - hindcast;
                        var maximumTime = timeOfForecast + forecast;

                        // Writes the run description as "key: value" lines in invariant culture,
                        // so the external program can read the run name, forecast time and
                        // durations in hours.
                        var builder = new StringBuilder();
                        builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "RunName: {0}", result.Name));
                        builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "TimeOfForecast: {0}", timeOfForecast));
                        builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "HindcastDurationHours: {0}", hindcast.TotalHours));
                        builder.AppendLine(string.Format(CultureInfo.InvariantCulture, "ForecastDurationHours: {0}", forecast.TotalHours));
                        File.WriteAllText(Path.Combine(result.RunDirectory, this.RunDescriptionFileName + ".txt"), builder.ToString());

                        // Each hot-start Output file of the previous run is copied under its Input
                        // name in the new directory. The copy does not overwrite, and a missing
                        // source throws, which sends the pass into the catch block.
                        if (previousExecution != null)
                        {
                            foreach (var hotStartFile in this.HotStartupFiles)
                            {
                                var source = Path.Combine(previousExecution.RunDirectory, hotStartFile.Output);
                                var destination = Path.Combine(result.RunDirectory, hotStartFile.Input);
                                var destinationDir = Path.GetDirectoryName(destination);

                                if (!Directory.Exists(destinationDir))
                                {
                                    Directory.CreateDirectory(destinationDir);
                                }

                                File.Copy(source, destination);
                            }
                        }

                        // Cancellation is checked before each input, so a cancelled run stops
                        // before the process is launched.
                        foreach (var input in this.Inputs)
                        {
                            context.CancellationToken.ThrowIfCancellationRequested();

                            // Observed inputs stop at the forecast time; other inputs extend to
                            // the end of the forecast window.
                            var endTime =
                                input.InputDataType == ModelInputDataSamplesTypes.Observed
                                    ? timeOfForecast
                                    : maximumTime;
                            var datasampleQuery = new ModelInputDataQuery(minimumTime, endTime, this.TimeStep, input.WriteValueAtExactBeginAndEndTime);
                            var dataSamples = input.GetDataSamples(datasampleQuery, input.FileName);

                            TraceSource.TraceVerbose(EntitiesResources.WritingFile.FormatCurrentCulture(input.FileName));
                            input.WriteDataSamples(dataSamples, result.RunDirectory, this.ExternalModelFileFormat);
                        }

                        // Progress: 0 at start, 10 once the inputs are written, 90 after the
                        // process exits.
                        context.Progress.ReportProgress(10);

                        // A relative CommandLine is resolved against the executing directory. The
                        // working directory is the run directory, so the program finds its input
                        // files by relative name.
                        var startInfo = new ProcessStartInfo(
                            Path.IsPathRooted(this.CommandLine) ? this.CommandLine : Path.Combine(InfluxEnvironment.ExecutingDirectory, this.CommandLine),
                            commandLineArguments)
                        {
                            WorkingDirectory = result.RunDirectory,
                            UseShellExecute = true,
                            CreateNoWindow = false
                        };

                        var process = Process.Start(startInfo);

                        // Polls every 100 ms against a local-time deadline, leaving the loop on
                        // exit, cancellation or timeout, e.g. the 5-minute default allows about
                        // 3000 polls.
                        var max = DateTime.Now + this.ExecutionTimeout;
                        while (max > DateTime.Now)
                        {
                            if (process.HasExited)
                            {
                                break;
                            }

                            if (context.CancellationToken.IsCancellationRequested)
                            {
                                break;
                            }

                            System.Threading.Thread.Sleep(100);
                        }

                        // A still-running process is killed. If cancellation caused this, an
                        // OperationCanceledException is thrown; otherwise a TimeoutException is
                        // thrown. Both reach the catch block.
                        if (!process.HasExited)
                        {
                            process.Kill();
                            context.CancellationToken.ThrowIfCancellationRequested();

                            throw new TimeoutException();
                        }

                        // Also catches a cancellation that arrives just as the process exits. The
                        // exit code is not inspected, so a finished process counts as success.
                        context.CancellationToken.ThrowIfCancellationRequested();
                        context.Progress.ReportProgress(90);

                        // Output files that give no samples are skipped. Samples are saved against
                        // the forecast time, then split for computes: an observed compute from the
                        // earliest sample to the forecast time, and a forecast compute from the
                        // forecast time to the latest sample. For example, samples from 06:00 to
                        // 18:00 with forecast time 12:00 queue both.
                        foreach (var output in this.Outputs)
                        {
                            TraceSource.TraceVerbose(EntitiesResources.ProcessingFile.FormatCurrentCulture(output.FileName));
                            var dataSamples = output.ReadDataSamples(result.RunDirectory, this.ExternalModelFileFormat);

                            if (dataSamples.Length != 0)
                            {
                                output.TimeSeries.Source.SaveDataSamples(dataSamples, timeOfForecast);

                                var minDate = dataSamples.Min(d => d.Time);
                                var maxDate = dataSamples.Max(d => d.Time);

                                if (minDate <= timeOfForecast)
                                {
                                    dispatcher.AppendObservedCompute(minDate, timeOfForecast, output.TimeSeries);
                                }

                                if (maxDate > timeOfForecast)
                                {
                                    dispatcher.AppendForecastCompute(timeOfForecast, maxDate, timeOfForecast, output.TimeSeries);
                                }
                            }
                        }

                        performanceTimeSeriesScope.SaveExecutionTime();
                    }

                    // Marks the execution successful and saves it before recording a non-fault
                    // entry for this forecast time.
                    result.ExecutionEnd(true);
                    context.ModelExecutionRepository.Save(result);

                    this.SaveModelFaultTimeSeries(timeOfForecast, false, dispatcher);

                    TraceSource.TraceInformation(EntitiesResources.EndOfExternalModelRun.FormatCurrentCulture(this.Name));
                    return result;
                }
                catch (Exception ex)
                {
                    // On any failure a fault entry is recorded, the exception text is stored on
                    // the execution, and the execution is saved as failed. The exception is
                    // rethrown, so callers see it and the split sequence stops.
                    this.SaveModelFaultTimeSeries(timeOfForecast, true, dispatcher);

                    result.Errors = ex.ToString();
                    result.ExecutionEnd(false);
                    context.ModelExecutionRepository.Save(result);

                    throw;
                }
            }
        }
    }
}
