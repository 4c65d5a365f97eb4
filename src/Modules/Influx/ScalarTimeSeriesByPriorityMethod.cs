namespace FendaVia.Influx.TimeSeries
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Linq.Expressions;
   using System.Runtime.Serialization;
   using FendaVia.Em2s;
   using FendaVia.Em2s.Configuration;
   using FendaVia.Em2s.TimeSeries;

   /// <summary>
   /// Selects the most prioritary time series, e.g. the first non-missing data sample of the collection of series (see also <code>MaximumAgeOfTheData</code>).
   /// </summary>
   [DataContract(Namespace = "http://schemas.example/influx/1.0.0")]
   [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.ScalarTimeSeriesByPriorityMethod))]
   public class ScalarTimeSeriesByPriorityMethod : InstantComputeMethodBase<double>
   {
      /// <summary>
      /// If defined, returns the first non-missing data sample of the collection of series being not older than <code>MaximumAgeOfTheData</code> to <code>time</code>.
      /// If not defined, returns the first non-missing data sample of the collection of series.
      /// If not such a data sample exists in the collection, returns the first missing data sample of the collection.
      /// </summary>
      [DataMember]
      [ConfigurationPersistable]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.MaximumAgeOfTheData))]
      public TimeSpan? MaximumAgeOfTheData { get; set; }

      [DataMember(Name = nameof(Series))]
      [ConfigurationPersistable]
      [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.TimeSeries))]
      private EntityCollection<ScalarTimeSeries> SeriesCollection { get; set; } = new EntityCollection<ScalarTimeSeries>();

      public IList<ScalarTimeSeries> Series => this.SeriesCollection.Collection;

      public override DataSample<double> Compute(TimeSeriesInputsDataSamples inputDataSamples, DateTime time, IInstantComputeContext computeContext)
      {
         // With no maximum age, the minimum time lets every sample pass the age test. The
         // comparison below is strict: at time t with a maximum age of 10 s, a sample stamped
         // exactly t - 10 s is rejected.
         DateTime? minTime = this.MaximumAgeOfTheData == null ? DateTimeHelper.UtcMinValueInSeconds : time - this.MaximumAgeOfTheData;

         // The order of Series is the priority order. Building the list once makes both passes
         // below see the same samples.
         var inputDataSamplesValues = this.Series.Select(ts => inputDataSamples.Get(ts, time)).ToList();

         foreach (var sample in inputDataSamplesValues)
         {
            if (sample.IsValidAndNotMissing() && sample.Time > minTime)
            {
               // The result is stamped at the requested time, not at the sample's own time.
               return DataSampleHelper.CreateRaw(time, sample.Value, true, sample.Quality);
            }
         }

         // Fallback pass: any non-missing sample the first pass rejected, whether for age or
         // validity, is returned with Good quality and the flag false.
         foreach (var sample in inputDataSamplesValues)
         {
            if (sample.IsNotMissing())
            {
               // There is a sample available but too old
               return DataSampleHelper.CreateRaw(time, sample.Value, false, DataSampleQuality.Good);
            }
         }

         // Reached only when every series yields a missing sample, or when Series is empty.
         return DataSampleHelper.CreateMissing<double>(time);
      }

      public override void Validate(IObjectValidationContext context)
      {
         base.Validate(context);

         if (this.Series.Count < 2)
         {
            context.AddPropertyError(() => this.SeriesCollection, TimeSeriesResourcesUI.AtLeastTwoTimeSeriesAreRequired);
         }
      }

      protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
      {
         base.OnInitializeDependencies(entities, dependencies);
         // Unset entries in Series are skipped when registering inputs.
         dependencies.RegisterInputs(this.Series.SelectNonNull());
      }
   }
}
