/*
 * Computes one flow value for a date from weighted averages of rain, flow and temperature inputs,
 * then saves it to the model's output series and passes it to a compute dispatcher. Run fixes the
 * order: each input is loaded and averaged through ProcessInput, and rain goes through
 * ProcessRainInput, which may add a sum over the last day. The averages are multiplied by their
 * ratios and summed, a dry-weather term is added when a one-day rain average exists, and the
 * result is clamped to the model bounds. Any invalid input makes the model's fallback the result.
 * ComputeDryWeatherMinute saves its dry-weather minutes each run, and the next run builds on that
 * sample.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Data;
using FendaVia.Em2s.Diagnostics;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// Exécution du modèle de débit en régie pour une date donnée
    /// </summary>
    public class SteadyFlowRun
    {
        /// <summary>
        /// Trace source
        /// </summary>
        public static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Both are set once in the constructor and shared by every method of a run.
        /// </summary>
        private readonly IComputeDispatcherFactory dispatcherFactory;
        private readonly SteadyFlowModel model;

        /// <summary>
        /// Constructeur
        /// </summary>
        public SteadyFlowRun(
            SteadyFlowModel model,
            CancellationToken token,
            DateTime date,
            IComputeDispatcherFactory dispatcherFactory)
        {
            CancellationToken = token;
            Date = date;
            this.model = model;
            this.dispatcherFactory = dispatcherFactory;
        }

        /// <summary>
        /// Checked before each rain series is read and passed to every input load and average.
        /// </summary>
        private CancellationToken CancellationToken { get; set; }

        private DateTime Date { get; set; }

        /// <summary>
        /// Calcule le débit en régie et enregistre le résultat
        /// </summary>
        internal void Run(TaskProgress progress)
        {
            progress.ReportOperation(
                StringHelper.FormatCurrentCulture(
                    EntitiesResources.ComputeSteadyFlow,
                    new object[] { model.Name, Date }));

            // Rain has twice the progress weight of flow or temperature; its end is reported
            // inside ProcessRainInput, the others right after processing.
            TaskProgress rainProgress = progress.CreateSubTask(EntitiesResources.Rain, 2d);
            TaskProgress flowProgress = progress.CreateSubTask(EntitiesResources.Flow, 1d);
            TaskProgress temperatureProgress = progress.CreateSubTask(EntitiesResources.Temperature, 1d);

            IEnumerable<InputAverage> rainAverages = ProcessRainInput(model.RainInput, rainProgress);

            IEnumerable<InputAverage> flowAverages = ProcessInput(model.FlowInput, flowProgress);
            flowProgress.ReportEnd();

            IEnumerable<InputAverage> temperatureAverages = ProcessInput(model.TemperatureInput, temperatureProgress);
            temperatureProgress.ReportEnd();

            // Picks out one-day rain averages, whether configured or added by ProcessRainInput.
            IEnumerable<InputAverage> dailyRainAverages =
                rainAverages.Where(e => e.Duration == TimeSpan.FromDays(1d));

            if (dailyRainAverages.Any())
            {
                // The daily rain average only weighs in the result when it is a configured parameter
                if (!model.RainInput.Parameters.Any(e => e.Duration == TimeSpan.FromDays(1d)))
                {
                    // Without a configured one-day parameter, one-day averages are dropped from
                    // the weighted sum but still drive the dry-weather term below.
                    rainAverages = rainAverages.Except(dailyRainAverages);
                }
            }

            var inputs = new List<InputAverage>();
            inputs.AddRange(rainAverages);
            inputs.AddRange(flowAverages);
            inputs.AddRange(temperatureAverages);

            double flow = 0d;

            // A single invalid input makes the fallback the result, skipping the sum, the
            // dry-weather term and the bounds.
            if (inputs.Any(e => !e.IsValid))
            {
                TraceSource.TraceWarning(EntitiesResources.InvalidInput);
                flow = model.Fallback;
            }
            else
            {
                foreach (InputAverage input in inputs)
                {
                    // Example: averages 2 with ratio 10 and 15 with ratio 0.5 give 20 + 7.5 =
                    // 27.5.
                    flow += input.Value * input.Ratio;
                }

                if (dailyRainAverages.Any())
                {
                    double dryWeatherMinutes = ComputeDryWeatherMinute(dailyRainAverages);
                    // Example: coefficient 0.01 and 600 dry minutes add 6 to the flow.
                    flow += model.DryWeatherCoeff * dryWeatherMinutes;
                }

                if (!model.Bounds.IsConditionVerified(flow))
                {
                    // Example: with a maximum of 500, a flow of 620 becomes 500.
                    if (flow >= model.Bounds.Maximum)
                    {
                        flow = model.Bounds.Maximum;
                    }
                    else if (flow <= model.Bounds.Minimum)
                    {
                        flow = model.Bounds.Minimum;
                    }
                }
            }

            // The result is marked valid with default quality and timestamped at the run date,
            // fallback included.
            DataSampleBuilder<double> sample =
                InfluxDataSampleHelper.CreateRawBuilder(Date, flow, true, default(DataSampleQuality));

            using (IComputeDispatcher dispatcher = dispatcherFactory.Create(model.Name))
            {
                // Saved to the output source first, then appended as an observed compute for the
                // same series; the dispatcher is disposed afterwards.
                model.OutputFlowTimeSeries.Source.SaveDataSample((DataSample<double>)sample);
                dispatcher.AppendObservedCompute<double>(
                    new DataSample<double>[] { (DataSample<double>)sample },
                    model.OutputFlowTimeSeries);
            }
        }

        /// <summary>
        /// Traite l'entrée pluie et ajoute la moyenne journalière si elle n'est pas paramétrée
        /// </summary>
        internal IEnumerable<InputAverage> ProcessRainInput(SteadyFlowInput input, TaskProgress progress)
        {
            List<InputAverage> averages = ProcessInput(input, progress).ToList();

            if (!input.Parameters.Any(e => e.Duration == TimeSpan.FromDays(1d)))
            {
                var dailyAverage = new InputAverage(TimeSpan.FromDays(1d), 1d, false);
                // The window is the 24 hours ending at the run date.
                DateTime start = Date.Add(-TimeSpan.FromDays(1d));
                var sums = new List<double>();

                foreach (ScalarTimeSeries timeSeries in input.InputTimeSeries)
                {
                    CancellationToken.ThrowIfCancellationRequested();

                    DataSample<double>[] samples = TimeSeriesExtension.GetValidDataSamples(
                        timeSeries,
                        start,
                        Date,
                        true,
                        TimeSeriesExtensionQueryFlags.Empty,
                        null);

                    // One sum per series over the window; e.g. two gauges summing 4 and 6 give a
                    // daily average of 5 below.
                    sums.Add(samples.Sum(e => e.Value));
                }

                dailyAverage.Value = sums.Average();
                dailyAverage.IsValid = true;
                averages.Add(dailyAverage);
            }

            // Progress ends whether or not a one-day average was added.
            progress.ReportEnd();
            return averages;
        }

        /// <summary>
        /// Charge les échantillons d'une entrée, puis calcule et enregistre ses moyennes
        /// </summary>
        internal IEnumerable<InputAverage> ProcessInput(SteadyFlowInput input, TaskProgress progress)
        {
            // The loaded samples feed AverageAndSaveValues with the same token and date, which
            // produces the averages.
            InputAverage[] samples = input.LoadSamples(CancellationToken, progress, Date);
            return input.AverageAndSaveValues(CancellationToken, progress, samples, Date, dispatcherFactory);
        }

        /// <summary>
        /// Calcule et enregistre la durée de temps sec en minutes
        /// </summary>
        internal double ComputeDryWeatherMinute(IEnumerable<InputAverage> data)
        {
            double minutes = 0d;

            // At or above the threshold the count stays 0, so a rainy day restarts the dry-weather
            // minutes.
            if (data.Average(e => e.Value) < model.DailyRainThreshold)
            {
                DataSample<double> lastRainPeriod =
                    TimeSeriesExtension.GetDataSample(model.LastRainPeriodTimeSeries, Date, null);

                if (lastRainPeriod != null && DataSampleHelper.IsValidAndNotMissing(lastRainPeriod))
                {
                    TimeSpan elapsed = Date - lastRainPeriod.Time;
                    // Example: a stored 120 minutes at 06:00 and a run at 08:00 give 120 + 120 =
                    // 240.
                    minutes = lastRainPeriod.Value + elapsed.TotalMinutes;
                }
            }

            DataSample<double> sample =
                InfluxDataSampleHelper.CreateRaw(Date, minutes, true, default(DataSampleQuality));
            // Saved every run, zero included, so the next run continues from this value.
            model.LastRainPeriodTimeSeries.Source.SaveDataSample(sample);

            return sample.Value;
        }
    }

    /// <summary>
    /// Source de données du modèle de débit en régie
    /// </summary>
    [DataContract(Namespace = Namespaces.Influx)]
    [LocalizableDisplayName(typeof(EntitiesResources), "SteadyFlowSource")]
    public class SteadyFlowSource : ModelScalarDataSource
    {
        /// <summary>
        /// Constructeur parametre vide
        /// </summary>
        public SteadyFlowSource() { }

        /// <summary>
        /// Clé de la source
        /// </summary>
        [ConfigurationPersistable()]
        public string Key { get; set; }

        /// <summary>
        /// Période de temps de la source
        /// </summary>
        [ConfigurationPersistable()]
        public TimeSpan Timespan { get; set; }
    }
}
