/*
 * Computes rainfall totals or other aggregates per subcatchment and writes one value per scheduled
 * run into each configured aggregation series. On save, OnSaveInfluxEntity matches the stored
 * outputs (one per subcatchment) and their ScalarTimeSeries children to the catchment and the
 * Aggregations list, adding, updating and deleting as needed. At run time, ExecuteTask walks those
 * same outputs and pairs each with the rainfall model output that has the same subcatchment tag.
 * It reads each series' RainFallAggregationSource to pick a time window and a query, then
 * aggregates the raw rain and saves one sample. Series exist only after a save, so a run before
 * any save has nothing to compute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Diagnostics;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    [DataContract(Name = nameof(RainFallAggregationModel), Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(RainFallAggregationModel))]
    public class RainFallAggregationModel : Model, IScheduledTask
    {
        /// <summary>
        /// Both references start empty and the aggregation list starts empty, so a new model fails
        /// validation until the rainfall model and the catchment are set.
        /// </summary>
        public RainFallAggregationModel()
        {
            this.RainfallModelReference = new EntityReference<OldRainfallModel>();
            this.CatchmentReference = new EntityReference<CatchmentCollection>();
            // Default schedule: the task runs every five minutes.
            this.InfluxScheduler = new InfluxSchedulerConfiguration
            {
                Period = new PeriodSpan(5, PeriodSpanUnit.Minute)
            };
            this.Aggregations = new();
        }

        [DataMember]
        [System.ComponentModel.DataAnnotations.Required]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Scheduler))]
        public InfluxSchedulerConfiguration InfluxScheduler { get; set; }

        /// <summary>
        /// Reads and writes go through CatchmentReference, which is the member that gets persisted.
        /// </summary>
        public CatchmentCollection Catchment
        {
            get => this.CatchmentReference.Instance;
            set => this.CatchmentReference.Instance = value;
        }

        /// <summary>
        /// Each entry becomes one ScalarTimeSeries under every subcatchment output when the model
        /// is saved. Editing this list has no effect on execution until the next save.
        /// </summary>
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(Aggregations))]
        [DataMember]
        [ConfigurationPersistable]
        public List<RainFallAggregation> Aggregations { get; set; }

        public OldRainfallModel RainfallModel
        {
            get => this.RainfallModelReference.Instance;
            set => this.RainfallModelReference.Instance = value;
        }

        /// <summary>
        /// Serialized under the public property's name, so the stored data reads as "RainfallModel"
        /// and not as the reference wrapper.
        /// </summary>
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(RainfallModel))]
        [DataMember(Name = nameof(RainfallModel))]
        [ConfigurationPersistable]
        protected EntityReference<OldRainfallModel> RainfallModelReference { get; set; }

        [LocalizableDisplayName(typeof(EntitiesResources), nameof(Catchment))]
        [DataMember(Name = nameof(Catchment))]
        [ConfigurationPersistable]
        private EntityReference<CatchmentCollection> CatchmentReference { get; set; }

        public void Execute(IInfluxTaskExecutionContext context)
        {
            // The helper records execution and fault series around ExecuteTask.
            TaskExecutionHelper.ExecuteModelAndSaveExecutionAndFaultTimeSeries(this, context, _ => this.ExecuteTask(context));
        }

        public void ExecuteTask(IInfluxTaskExecutionContext context)
        {
            DateTime time = context.CurrentTime;
            var outputs = this.GetModelOutputs(context.EntityStore.Entities);
            var rainfallOutputs = this.RainfallModel.GetModelOutputs(context.EntityStore.Entities);
            foreach (var output in outputs)
            {
                // If the rainfall model has no output for this subcatchment tag, the exception
                // ends the whole run, and any remaining outputs are not computed.
                var rainfallOutput = rainfallOutputs.FirstOrDefault(e => e.SubCatchmentTag == output.SubCatchment.Tag) ?? throw new ArgumentNullException("No matching output found for subcatchment tag " + output.SubCatchment.Tag);
                // Only children whose source is a RainFallAggregationSource are aggregated. The
                // list is copied before saving starts.
                foreach (var aggregation in context.EntityStore.GetEntities<ScalarTimeSeries>().Where(e => e.Parent == output && e.Source is RainFallAggregationSource).ToList())
                {
                    DataSample<double>[] datas = new DataSample<double>[0];
                    // Stays a missing sample at the current time unless aggregation yields exactly
                    // one value.
                    var target = InfluxDataSampleHelper.CreateMissing<double>(time);
                    var src = (RainFallAggregationSource)aggregation.Source;
                    var startTime = time;
                    var endTime = time;
                    // Past-looking types use a window that ends TimeShift before now. Forecast
                    // types use a window that starts TimeShift after now. With now at 12:00, a 1 h
                    // period and a 15 min shift, the past window is 10:45–11:45 and the forward
                    // window is 12:15–13:15.
                    if (src.InputDataType is DataSamplesTypes.Hindcast or DataSamplesTypes.Best or DataSamplesTypes.Observed)
                    {
                        startTime = time.Add(-src.AggregationPeriod).Add(-src.TimeShift);
                        endTime = time.Add(-src.TimeShift);
                    }
                    else
                    {
                        startTime = time.Add(src.TimeShift);
                        endTime = time.Add(src.AggregationPeriod).Add(src.TimeShift);
                    }

                    // Best uses the backward window but the best-data query. HindcastAndForecast
                    // uses the forward window with that same query.
                    switch (src.InputDataType)
                    {
                        case DataSamplesTypes.Observed:
                        case DataSamplesTypes.Hindcast:
                            datas = rainfallOutput.RawRainTimeSeries.GetDataSamples(startTime, endTime, true, TimeSeriesExtensionQueryFlags.Empty);
                            break;
                        case DataSamplesTypes.Best:
                        case DataSamplesTypes.HindcastAndForecast:
                            datas = rainfallOutput.RawRainTimeSeries.GetBestDataSamples(startTime, endTime, true, false, TimeSeriesExtensionQueryFlags.Empty);
                            break;
                        case DataSamplesTypes.LastForecast:
                            // The current time is passed as the forecast reference time.
                            datas = rainfallOutput.RawRainTimeSeries.GetLastForecastDataSamples(startTime, endTime, time, TimeSeriesExtensionQueryFlags.Empty);
                            break;
                        case DataSamplesTypes.PreciseForecast:
                            datas = rainfallOutput.RawRainTimeSeries.GetForecastDataSamples(startTime, endTime, time, TimeSeriesExtensionQueryFlags.Empty);
                            break;
                        // Any other input type ends the run with NotSupportedException.
                        default:
                            throw new NotSupportedException();
                    }

                    // Keeps valid, non-missing samples in the half-open range [startTime,
                    // endTime), so a sample stamped exactly at endTime is excluded.
                    var inval = datas.Where(e => FendaVia.Em2s.TimeSeries.DataSampleHelper.IsValidAndNotMissing(e) && e.Time >= startTime && e.Time < endTime);
                    // The window length equals the aggregation period, so a single bucket is
                    // expected.
                    var aggreagtions = InfluxDataSampleHelper.AggregateDataSamples(startTime, endTime, src.AggregationPeriod, src.AggregationFunction, inval);
                    if (aggreagtions.Length == 1)
                    {
                        // Scale is applied before offset. An aggregate of 40 with scale 0.1 and
                        // offset 2 gives 6. Validity comes from the aggregate, and quality is
                        // always set to Good.
                        target = InfluxDataSampleHelper.CreateRaw(time, aggreagtions[0].Value * src.DataScale + src.DataOffset, aggreagtions[0].IsValid, DataSampleQuality.Good);
                    }

                    // Saved even when it is still the missing sample, so every run writes a value
                    // at the current time.
                    src.SaveDataSample(target);
                }
            }
        }

        /// <summary>
        /// Filters in-memory entities by parent id. The repository query equivalent is GetOutputs.
        /// </summary>
        public RainFallAggregationOutput[] GetModelOutputs(System.Collections.Generic.IEnumerable<IEntityBase> entities)
        {
            return entities.OfType<RainFallAggregationOutput>().Where(o => o.Parent.Id == this.Id).ToArray();
        }

        /// <summary>
        /// Returns an empty list, so the aggregation series are not reported as output series
        /// through this method.
        /// </summary>
        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
        {
            return new List<ITimeSeriesBase>();
        }

        /// <summary>
        /// Queries the repository for outputs whose Parent equals this model's id. Used while
        /// saving, when entities are not loaded in memory.
        /// </summary>
        internal RainFallAggregationOutput[] GetOutputs
        (IConfigurationRepository repository)
        {
            ObjectCriteria criteria = new ObjectCriteria();
            criteria.Types.Add(typeof(RainFallAggregationOutput));
            criteria.Properties.Add(new ObjectPropertyCriteria(nameof(EntityBase.Parent), ObjectPropertyOperatorCriteria.EqualTo, this.Id));
            return repository.Get(criteria).Cast<RainFallAggregationOutput>().ToArray();
        }

        /// <summary>
        /// Both the rainfall model and the catchment must be set. ExecuteTask and
        /// OnSaveInfluxEntity dereference them.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            context.CheckEntityReferenceIsNotNull(this, RainfallModelReference);
            context.CheckEntityReferenceIsNotNull(this, CatchmentReference);
        }

        protected override void OnValidateVersionContext(System.Collections.ObjectModel.ReadOnlyCollection<IEntityBase> entities, System.Collections.Generic.ICollection<ObjectValidationError> errors)
        {
            base.OnValidateVersionContext(entities, errors);
        }

        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);
            var repository = context.Repository;
            List<RainFallAggregationOutput> existingOutputs = new(this.GetOutputs(repository));

            // Outputs with no subcatchment are deleted and dropped from the working list, so later
            // matching ignores them. A copy is enumerated because the list is changed inside the
            // loop.
            foreach (var output in existingOutputs.Where(o => o.SubCatchmentReference.Id is null).ToList())
            {
                existingOutputs.Remove(output);
                repository.Delete(output);
            }

            //recived catchment
            if (this.CatchmentReference.Id is { } catchmentId)
            {
                // Runs only when a catchment is referenced. Without one, only the step above is
                // applied.
                var subCatchments = repository.Get<CatchmentCollection>(catchmentId).GetCatchments(context);
                // Iterates a copy because matching outputs are removed from existingOutputs inside
                // the loop.
                foreach (var output in existingOutputs.ToArray())
                {
                    // The output's subcatchment is no longer in the catchment, so its series are
                    // deleted first and then the output itself.
                    if (subCatchments.FirstOrDefault(c => c.Id == output.SubCatchmentReference.Id.Value) is null)
                    {
                        ObjectCriteria outputTimeSeriesCriteria = new();
                        outputTimeSeriesCriteria.Types.Add(typeof(ScalarTimeSeries));
                        outputTimeSeriesCriteria.Properties.Add(new ObjectPropertyCriteria(nameof(EntityBase.Parent), ObjectPropertyOperatorCriteria.EqualTo, output.Id));
                        var outputtss = repository.Get(outputTimeSeriesCriteria).Cast<ScalarTimeSeries>().ToList();
                        repository.Delete(outputtss);
                        existingOutputs.Remove(output);
                        repository.Delete(output);
                    }
                }

                foreach (var subCatchment in subCatchments)
                {
                    // Each subcatchment gets exactly one output. An existing output is reused by
                    // subcatchment id, and otherwise one is created and added.
                    var output = existingOutputs.FirstOrDefault(c => c.SubCatchmentReference.Id == subCatchment.Id);
                    if (output is null)
                    {
                        // A new output takes the subcatchment's name and has this model as parent.
                        output = new RainFallAggregationOutput() { SubCatchment = subCatchment, Parent = this, Name = subCatchment.Name };
                        existingOutputs.Add(output);
                        repository.Add(output);
                    }

                    ObjectCriteria outputTimeSeriesCriteria = new();
                    outputTimeSeriesCriteria.Types.Add(typeof(ScalarTimeSeries));
                    outputTimeSeriesCriteria.Properties.Add(new ObjectPropertyCriteria(nameof(EntityBase.Parent), ObjectPropertyOperatorCriteria.EqualTo, output.Id));
                    // Working list of existing series for this output. Whatever is left in it
                    // after matching gets deleted.
                    var outputtss = repository.Get(outputTimeSeriesCriteria).Cast<ScalarTimeSeries>().ToList();
                    foreach (var aggregation in this.Aggregations)
                    {
                        // Matching uses all six settings but not the name. Renaming an aggregation
                        // keeps its series and data. Changing any setting creates a new series,
                        // and the old one falls through to deletion below.
                        var ts = outputtss.FirstOrDefault(e => e.Parent == output && e.Source is RainFallAggregationSource && ((RainFallAggregationSource)e.Source).TimeShift == aggregation.TimeShift && ((RainFallAggregationSource)e.Source).DataScale == aggregation.DataScale && ((RainFallAggregationSource)e.Source).DataOffset == aggregation.DataOffset && ((RainFallAggregationSource)e.Source).AggregationFunction == aggregation.AggregationFunction && ((RainFallAggregationSource)e.Source).AggregationPeriod == aggregation.AggregationPeriod && ((RainFallAggregationSource)e.Source).InputDataType == aggregation.InputDataType);
                        if (ts is null)
                        {
                            ts = new ScalarTimeSeries() { Name = aggregation.Name, Parent = output, Source = new RainFallAggregationSource() { AggregationFunction = aggregation.AggregationFunction, AggregationPeriod = aggregation.AggregationPeriod, DataOffset = aggregation.DataOffset, DataScale = aggregation.DataScale, TimeShift = aggregation.TimeShift, InputDataType = aggregation.InputDataType } };
                            repository.Add(ts);
                        }
                        else
                        {
                            // Only the name and parent change here, because the settings already
                            // matched.
                            ts.Name = aggregation.Name;
                            ts.Parent = output;
                            ((RainFallAggregationSource)ts.Source).AggregationFunction = aggregation.AggregationFunction;
                            ((RainFallAggregationSource)ts.Source).AggregationPeriod = aggregation.AggregationPeriod;
                            ((RainFallAggregationSource)ts.Source).DataOffset = aggregation.DataOffset;
                            ((RainFallAggregationSource)ts.Source).DataScale = aggregation.DataScale;
                            ((RainFallAggregationSource)ts.Source).TimeShift = aggregation.TimeShift;
                            ((RainFallAggregationSource)ts.Source).InputDataType = aggregation.InputDataType;
                            repository.Update(ts);
                            // Removing the matched series protects it from the cleanup below. It
                            // also stops a second aggregation with identical settings from
                            // matching the same series.
                            outputtss.Remove(ts);
                        }
                    }

                    // Series left over match no configured aggregation and are deleted with their
                    // data.
                    if (outputtss.Count > 0)
                    {
                        repository.Delete(outputtss);
                    }
                }
            }
        }
    }

    /// <summary>
    /// One per subcatchment. It is the parent of that subcatchment's aggregation series and is
    /// matched to rainfall output by subcatchment tag at run time.
    /// </summary>
    [DataContract(Name = nameof(RainFallAggregationOutput), Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(RainFallAggregationOutput))]
    public class RainFallAggregationOutput : InfluxEntity, ISubCatchmentLinkedEntity
    {
        public RainFallAggregationOutput()
        {
            this.SubCatchmentReference = new EntityReference<Catchment>();
        }

        Catchment ISubCatchmentLinkedEntity.SubCatchment => this.SubCatchment;

        /// <summary>
        /// The linked name is the parent model's name, not this output's own name.
        /// </summary>
        string ISubCatchmentLinkedEntity.LinkedName => this.Parent.Name;

        public Catchment SubCatchment
        {
            get => this.SubCatchmentReference.Instance;
            set => this.SubCatchmentReference.Instance = value;
        }

        [LocalizableDisplayName(typeof(EntitiesResources), nameof(SubCatchment))]
        [DataMember(Name = nameof(SubCatchment))]
        [ConfigurationPersistable]
        public EntityReference<Catchment> SubCatchmentReference { get; set; }

        /// <summary>
        /// A subcatchment is required. OnSaveInfluxEntity deletes outputs that lack one.
        /// </summary>
        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            context.CheckEntityReferenceIsNotNull(this, SubCatchmentReference);
        }
    }

    /// <summary>
    /// Stored settings of one aggregation series, copied from a RainFallAggregation entry on save.
    /// Scale, offset and SaveDataSample come from the base type.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(RainFallAggregationSource))]
    public class RainFallAggregationSource : ModelScalarDataSource
    {
        /// <summary>
        /// Both the window length and the aggregation bucket size, which is why one aggregate is
        /// expected per run.
        /// </summary>
        [ConfigurationPersistable]
        public TimeSpan AggregationPeriod { get; set; }

        /// <summary>
        /// Moves the window away from the current time, backward for past types and forward for
        /// forecast types.
        /// </summary>
        [ConfigurationPersistable]
        public TimeSpan TimeShift { get; set; }

        /// <summary>
        /// Selects both the window direction and the time series query used in ExecuteTask.
        /// </summary>
        [ConfigurationPersistable]
        public DataSamplesTypes InputDataType { get; set; }

        [ConfigurationPersistable]
        public AggregationFunction AggregationFunction { get; set; }
    }
}
