/*
 * Turns a set of scalar or spatial time series into one list of data samples for a model query.
 * The two public getters first check whether any input series is spatial. Both then run one fixed
 * pipeline: read the series over a range widened by one step, drop invalid samples, interpolate
 * and/or aggregate, optionally remove repeated values, fill gaps with the default value, resample
 * in discrete mode, pin samples to the query bounds and trim. Subclasses supply the value-specific
 * parts: equality, scalar-to-grid conversion, linear interpolation, aggregation and null
 * replacement.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Spatial;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Entities
{
    /// <summary>
    /// The {0}{1} placeholders in the contract name take the generic argument names, so each closed
    /// type serializes under its own contract name.
    /// </summary>
    [DataContract(
        Namespace = "http://schemas.example/influx/1.0.0",
        Name = "ModelMixedInputOf{0}{1}")]
    [LocalizableDisplayName(typeof(EntitiesResources), "ModelMixedInput")]
    public abstract class ModelMixedInput<TScalar, TSpatial> : IContextualValidatableObject
    {
        /// <summary>
        /// Starts as plain raw data: no aggregation, no interpolation, default filling on,
        /// DefaultValue at default(TScalar) and HoldTime zero.
        /// </summary>
        protected ModelMixedInput()
        {
            this.Aggregation = ModelInputAggregation.None;
            this.InterpolationType = ModelInputTimeSeriesStepType.NonStep;
            this.UseDefaultvalue = true;
        }

        /// <summary>
        /// When true, GetDataSamples fills gaps with DefaultValue. Raw data gets single boundary
        /// samples. Aggregated or interpolated data gets one sample per empty step slot.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), "UseDefaultvalueInCaseOfMissing")]
        public bool UseDefaultvalue { get; set; }

        /// <summary>
        /// Held as a scalar even for spatial output, where each default sample is spread over the
        /// grid through ConvertScalarToSpatial.
        /// </summary>
        [ConfigurationPersistable]
        [DataMember]
        [LocalizableDisplayName(typeof(EntitiesResources), "DefaultValue")]
        public TScalar DefaultValue { get; set; }

        /// <summary>
        /// NonStep means no resampling. The other modes pick how InterpolateDataSamples fills step
        /// slots. LinearSegment also changes how overlapping series are cut in
        /// GetDataSamplesFromTimeSeries.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "InterpolationType")]
        public ModelInputTimeSeriesStepType InterpolationType { get; set; }

        /// <summary>
        /// Integral is treated apart from the other functions: it needs an interpolation mode and
        /// is fed half-step interpolated points before it aggregates.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "Aggregation")]
        public ModelInputAggregation Aggregation { get; set; }

        /// <summary>
        /// How long the last real value stays in force before the default takes over. In raw mode
        /// the default lands at last time + HoldTime, or one second after the last sample when this
        /// is zero. In periodic mode, slots within HoldTime of the last sample repeat it.
        /// </summary>
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), "HoldTime")]
        [PositiveValue(true)]
        public TimeSpan HoldTime { get; set; }

        /// <summary>
        /// Order matters: series are read in sequence, and each later series only adds samples
        /// after the last time already collected.
        /// </summary>
        protected abstract IEnumerable<ModelMixedInputTimeSeries> InputCollection { get; }

        /// <summary>
        /// Read only by GetSpatialDataSamples, after the whole pipeline has run.
        /// </summary>
        protected abstract bool ReplaceGridNullValuesByDefault { get; }

        /// <summary>
        /// True as soon as one input series is a TimeSeriesBase&lt;TSpatial&gt;; this decides which
        /// of the two public getters is allowed to run.
        /// </summary>
        private bool ContainsSpatialTimeSeries
        {
            get
            {
                return this.InputCollection.Select(i => i.TimeSeries).OfType<TimeSeriesBase<TSpatial>>().Count() > 0;
            }
        }

        /// <summary>
        /// Reports Integral aggregation without an interpolation mode as a local error;
        /// GetDataSamples throws for the same combination at run time.
        /// </summary>
        public virtual void Validate(IObjectValidationContext context)
        {
            ValidationHelper.IsNotNull(context);

            if (this.Aggregation == ModelInputAggregation.Integral)
            {
                if (this.InterpolationType == ModelInputTimeSeriesStepType.NonStep)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Local, EntitiesResources.InterpolationMustBeSpecifiedForIntegral));
                }
            }
        }

        /// <summary>
        /// Takes the grid of the first SpatialTimeSeries and falls back to the first
        /// SpatialVector2DTimeSeries only when there is none. A SpatialTimeSeries later in the
        /// collection therefore wins over an earlier vector series. With neither present, null is
        /// passed on to CastToInfluxGrid.
        /// </summary>
        public SpatialGridInflux GetSpatialGrid()
        {
            SpatialGrid spatialGrid = this.InputCollection.Select(i => i.TimeSeries).OfType<SpatialTimeSeries>().Select(t => t.SpatialGrid).FirstOrDefault();
            if (spatialGrid == null)
            {
                spatialGrid = this.InputCollection.Select(i => i.TimeSeries).OfType<SpatialVector2DTimeSeries>().Select(t => t.SpatialGrid).FirstOrDefault();
            }

            return SpatialGridInflux.CastToInfluxGrid(spatialGrid);
        }

        /// <summary>
        /// Allowed only when no input series is spatial; every pipeline sample is then a scalar
        /// sample, and Cast throws InvalidCastException if one is not.
        /// </summary>
        public DataSample<TScalar>[] GetScalarDataSamples(ModelInputDataQuery query)
        {
            if (this.ContainsSpatialTimeSeries)
            {
                throw new NotSupportedException();
            }

            return this.GetDataSamples(query, false).Cast<DataSample<TScalar>>().ToArray();
        }

        /// <summary>
        /// Needs at least one spatial series. Scalar series in the same collection are converted
        /// onto the grid while they are read, so the result is all spatial.
        /// </summary>
        public DataSample<TSpatial>[] GetSpatialDataSamples(ModelInputDataQuery query)
        {
            if (!this.ContainsSpatialTimeSeries)
            {
                throw new NotSupportedException();
            }

            DataSample<TSpatial>[] gridDataSamples = this.GetDataSamples(query, true).Cast<DataSample<TSpatial>>().ToArray();
            // Replacement happens in place on each sample's Value. It also covers default-filled
            // samples, because it runs after the pipeline.
            if (this.ReplaceGridNullValuesByDefault)
            {
                foreach (DataSample<TSpatial> gridDataSample in gridDataSamples)
                {
                    this.ReplaceSpatialNullValuesByDefaultValue(gridDataSample.Value);
                }
            }

            return gridDataSamples;
        }

        /// <summary>
        /// Wraps any failure from the plain overload, including its NotSupportedException, in a
        /// message that carries nameInformation and the inner message; the original stays as
        /// InnerException.
        /// </summary>
        public DataSample<TScalar>[] GetScalarDataSamples(ModelInputDataQuery query, string nameInformation)
        {
            try
            {
                return this.GetScalarDataSamples(query);
            }
            catch (Exception e)
            {
                throw new Exception(StringHelper.FormatCurrentCulture(EntitiesResources.ModelScalarInputErrorGettingDataSamples, nameInformation, e.Message), e);
            }
        }

        private List<DataSample> GetDataSamples(ModelInputDataQuery query, bool spatialData)
        {
            ModelInputAggregation aggregationFunction;
            aggregationFunction = this.Aggregation;

            // A zero or negative step is accepted only for raw data. Interpolation, aggregation
            // and periodic filling all advance a time by TimeStep in a loop, and such a loop would
            // never move forward.
            if (query.TimeStep <= TimeSpan.Zero)
            {
                if (aggregationFunction != ModelInputAggregation.None || this.InterpolationType != ModelInputTimeSeriesStepType.NonStep)
                {
                    throw new NotSupportedException(EntitiesResources.InvalidTimeStep);
                }
            }

            // Same rule as Validate, enforced here because Validate may not have been called.
            if (aggregationFunction == ModelInputAggregation.Integral && this.InterpolationType == ModelInputTimeSeriesStepType.NonStep)
            {
                throw new NotSupportedException(EntitiesResources.InterpolationMustBeSpecifiedForIntegral);
            }

            List<DataSample> dataSamples = this.GetDataSamplesFromTimeSeries(query, spatialData);
            // Invalid and missing samples never enter interpolation or aggregation. Missing
            // samples seen later come only from AggregatedDataSamples.
            dataSamples = dataSamples.Where(d => DataSampleHelper.IsValidAndNotMissing(d)).ToList();

            if (aggregationFunction == ModelInputAggregation.Integral)
            {
                // Integral path: points are interpolated every half step and merged with the raw
                // samples, then aggregated per full step. With a 1 h step, points at StartTime,
                // +30 min, +60 min … up to EndTime join the originals before bucketing.
                TimeSpan holdTime = TimeSpan.FromSeconds(query.TimeStep.TotalSeconds / 2);
                dataSamples = this.InterpolateDataSamples(query, dataSamples, spatialData, holdTime, keepOriginalData: true);
                dataSamples = this.AggregatedDataSamples(query, dataSamples, aggregationFunction, spatialData);
            }
            else
            {
                // Other functions aggregate first and interpolate after. Empty buckets come back
                // as missing samples, which the interpolation filters out and refills from their
                // neighbours.
                if (aggregationFunction != ModelInputAggregation.None)
                {
                    dataSamples = this.AggregatedDataSamples(query, dataSamples, aggregationFunction, spatialData);
                }

                if (this.InterpolationType != ModelInputTimeSeriesStepType.NonStep)
                {
                    // keepOriginalData false: only the step-slot samples survive, so raw samples
                    // between slots and outside the query range are dropped.
                    dataSamples = InterpolateDataSamples(query, dataSamples, spatialData, query.TimeStep, keepOriginalData: false);
                }
            }

            // Runs before default filling, so the default samples added next are never collapsed.
            if (query.RemoveConstantValues)
            {
                dataSamples = RemoveConstantValues(dataSamples, spatialData);
            }

            if (this.UseDefaultvalue)
            {
                // Aggregated or interpolated data lies on a regular step grid, so it is completed
                // slot by slot. Raw data only gets boundary defaults.
                if (this.InterpolationType != ModelInputTimeSeriesStepType.NonStep || aggregationFunction != ModelInputAggregation.None)
                {
                    dataSamples = this.CompleteDataSamplesUsingDefaultValueOnPeriodicData(query, dataSamples, aggregationFunction, spatialData);
                }
                else
                {
                    dataSamples = this.CompleteDataSamplesUsingDefaultValue(query, dataSamples, spatialData);
                }
            }

            if (query.UseDiscreteMode)
            {
                dataSamples = ResamplingDataUsingDiscreteMode(dataSamples, spatialData);
            }

            // Copies the last sample at or before StartTime to exactly StartTime, and throws when
            // there is none. With samples at 08:50 and 09:10 and a 09:00 start, a copy of 08:50
            // stamped 09:00 is inserted at index 0. The trim below then removes 08:50.
            if (query.SynchronizeBeginningDataSample)
            {
                DataSample firstSamplePriorToQuery = dataSamples.LastOrDefault(d => d.Time <= query.StartTime);
                if (firstSamplePriorToQuery == null)
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EntitiesResources.NoDataBefore, query.StartTime, string.Empty));
                }

                if (firstSamplePriorToQuery.Time != query.StartTime)
                {
                    if (spatialData)
                    {
                        dataSamples.Insert(0, (firstSamplePriorToQuery as DataSample<TSpatial>).DuplicateWithTime(query.StartTime));
                    }
                    else
                    {
                        dataSamples.Insert(0, (firstSamplePriorToQuery as DataSample<TScalar>).DuplicateWithTime(query.StartTime));
                    }
                }
            }

            // Appends a copy of the last sample at or before EndTime stamped EndTime. With samples
            // at 17:50 and 18:10 and an 18:00 end, an 18:00 copy of 17:50 is added, and the trim
            // below drops 18:10.
            if (query.SynchronizeEndingDataSample)
            {
                DataSample lastSampleBeforeQuery = dataSamples.LastOrDefault(d => d.Time <= query.EndTime);
                if (lastSampleBeforeQuery == null)
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EntitiesResources.NoDataAfter, query.StartTime, string.Empty));
                }

                if (lastSampleBeforeQuery.Time != query.EndTime)
                {
                    if (spatialData)
                    {
                        dataSamples.Add((lastSampleBeforeQuery as DataSample<TSpatial>).DuplicateWithTime(query.EndTime));
                    }
                    else
                    {
                        dataSamples.Add((lastSampleBeforeQuery as DataSample<TScalar>).DuplicateWithTime(query.EndTime));
                    }
                }
            }

            // Trimming happens only when a sample sits exactly on the bound. Otherwise the samples
            // fetched from the widened range stay outside the query range.
            if (dataSamples.Any(ds => ds.Time == query.StartTime))
            {
                dataSamples = dataSamples.Where(d => d.Time >= query.StartTime).ToList();
            }

            if (dataSamples.Any(ds => ds.Time == query.EndTime))
            {
                dataSamples = dataSamples.Where(d => d.Time <= query.EndTime).ToList();
            }

            return dataSamples;
        }

        /// <summary>
        /// Reads every non-null series over [StartTime − TimeStep, EndTime + TimeStep]. For
        /// 09:00–18:00 with a 1 h step that is 08:00–19:00. The first series that yields data takes
        /// precedence, and later series only extend past its last time.
        /// </summary>
        private List<DataSample> GetDataSamplesFromTimeSeries(ModelInputDataQuery query, bool spatialData)
        {
            SpatialGridInflux grid = null;
            if (spatialData)
            {
                grid = this.GetSpatialGrid();
            }

            List<DataSample> result = new List<DataSample>();
            DateTime rangeStart = query.StartTime - query.TimeStep;
            DateTime rangeEnd = query.EndTime + query.TimeStep;
            // Only reads before any sample has been collected may extrapolate; it is switched off
            // once the result is non-empty.
            bool allowExtrapolate = true;

            DateTime filterStartTime = DateTime.MinValue;

            // The look-back for Best data defaults to the width of the widened range and is
            // replaced only by a positive MaximumLookpPeriodForBestData.
            TimeSpan lookupPeriodForBestData = rangeEnd - rangeStart;
            if (query.MaximumLookpPeriodForBestData.HasValue && query.MaximumLookpPeriodForBestData.Value > TimeSpan.Zero)
            {
                lookupPeriodForBestData = query.MaximumLookpPeriodForBestData.Value;
            }

            foreach (ModelMixedInputTimeSeries input in this.InputCollection.Where(i => i.TimeSeries != null))
            {
                ITimeSeriesBase iTimeSeries = (ITimeSeriesBase)input.TimeSeries;
                // With a zero step and StartTime equal to EndTime the range is empty, so no series
                // is read and the result stays empty.
                if (rangeStart < rangeEnd)
                {
                    // Scalar series; for spatial output each of their samples is spread over the
                    // grid found by GetSpatialGrid.
                    if (iTimeSeries is TimeSeriesBase<TScalar>)
                    {
                        TimeSeriesBase<TScalar> timeSeries = (TimeSeriesBase<TScalar>)iTimeSeries;

                        List<DataSample<TScalar>> dataSamples = new List<DataSample<TScalar>>();
                        // Observed reads valid samples in the range. Best also asks for the
                        // samples just before and after it. Any other data type throws.
                        switch (input.InputDataType)
                        {
                            case ModelInputDataSamplesTypes.Observed:

                                dataSamples = timeSeries.GetValidDataSamples(rangeStart, rangeEnd, allowExtrapolate).ToList();

                                break;
                            case ModelInputDataSamplesTypes.Best:

                                dataSamples = timeSeries.GetBestValidDataSamples(rangeStart, rangeEnd, allowExtrapolate, alsoGetDataSampleBeforeAndAfterRange: true, lookupPeriodForBestData).ToList();

                                break;
                            default:
                                throw new NotSupportedException();
                        }

                        // filterStartTime starts at DateTime.MinValue, so the first contributing
                        // series is taken whole.
                        dataSamples = dataSamples.Where(d => d.Time > filterStartTime).ToList();

                        if (spatialData)
                        {
                            var gridDataSamples = dataSamples.Select(d => this.ConvertScalarToSpatial(d, grid));
                            result.AddRange(gridDataSamples);
                        }
                        else
                        {
                            result.AddRange(dataSamples);
                        }
                    }

                    // Spatial series are added as they are. For scalar output, their samples later
                    // fail the cast in GetScalarDataSamples, which is why that getter refuses
                    // spatial inputs up front.
                    if (iTimeSeries is TimeSeriesBase<TSpatial>)
                    {
                        TimeSeriesBase<TSpatial> timeSeries = (TimeSeriesBase<TSpatial>)iTimeSeries;
                        List<DataSample<TSpatial>> dataSamples = new List<DataSample<TSpatial>>();
                        switch (input.InputDataType)
                        {
                            case ModelInputDataSamplesTypes.Observed:

                                dataSamples = timeSeries.GetValidDataSamples(rangeStart, rangeEnd, allowExtrapolate).ToList();

                                break;
                            case ModelInputDataSamplesTypes.Best:

                                dataSamples = timeSeries.GetBestValidDataSamples(rangeStart, rangeEnd, allowExtrapolate, alsoGetDataSampleBeforeAndAfterRange: true, lookupPeriodForBestData).ToList();

                                break;
                            default:
                                throw new NotSupportedException();
                        }

                        dataSamples = dataSamples.Where(d => d.Time > filterStartTime).ToList();

                        result.AddRange(dataSamples);
                    }

                    // The check is on the whole result, so once any series has contributed, each
                    // later series moves the cut-off to the current last collected time.
                    if (result.Count > 0)
                    {
                        // Last() is the last sample added, which is the latest time only if each
                        // series returns its samples in time order.
                        filterStartTime = result.Last().Time;
                        if (this.InterpolationType == ModelInputTimeSeriesStepType.LinearSegment)
                        {
                            // For linear segments the cut-off moves to one second before the step
                            // that follows the rounded last time. If RoundDate gives 10:00 for
                            // 10:20 with a 1 h step, the cut-off is 10:59:59, and the next series
                            // contributes from 11:00 on.
                            filterStartTime = filterStartTime.RoundDate(query.TimeStep) + query.TimeStep - TimeSpan.FromSeconds(1); // Handle aggregation when filling last sample among two segments...
                        }

                        allowExtrapolate = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Raw-mode filling; it adds into the list it receives and returns it sorted by time. With
        /// no data there is a single default at StartTime. Otherwise a default goes at StartTime
        /// when nothing covers it, and another after the last sample. With the last sample at 12:00
        /// and a 30 min HoldTime the trailing default is at 12:30; with zero HoldTime it is at
        /// 12:00:01.
        /// </summary>
        private List<DataSample> CompleteDataSamplesUsingDefaultValue(ModelInputDataQuery query, List<DataSample> dataSamples, bool spatialData)
        {
            List<DataSample<TScalar>> scalarDataSamples = new List<DataSample<TScalar>>();
            TimeSpan holdTime = this.HoldTime;
            if (dataSamples.Count > 0)
            {
                if (dataSamples.LastOrDefault(d => d.Time <= query.StartTime) == null)
                {
                    scalarDataSamples.Add(InfluxDataSampleHelper.CreateRaw(query.StartTime, this.DefaultValue));
                }

                DataSample lastDataSample = dataSamples.Last();
                if (holdTime != TimeSpan.Zero)
                {
                    scalarDataSamples.Add(InfluxDataSampleHelper.CreateRaw(lastDataSample.Time + holdTime, this.DefaultValue));
                }
                else
                {
                    scalarDataSamples.Add(InfluxDataSampleHelper.CreateRaw(lastDataSample.Time.AddSeconds(1), this.DefaultValue));
                }
            }
            else
            {
                scalarDataSamples.Add(InfluxDataSampleHelper.CreateRaw(query.StartTime, this.DefaultValue));
            }

            // Default values are always built as scalars and converted onto the grid for spatial
            // output, so both cases share the logic above.
            if (spatialData)
            {
                SpatialGridInflux grid = this.GetSpatialGrid();

                var gridDataSamples = scalarDataSamples.Select(d => this.ConvertScalarToSpatial(d, grid));
                dataSamples.AddRange(gridDataSamples);
            }
            else
            {
                dataSamples.AddRange(scalarDataSamples);
            }

            return dataSamples.OrderBy(d => d.Time).ToList();
        }

        /// <summary>
        /// Periodic filling on slots aligned to StartTime. With Start 00:00, End 10:00, a 1 h step,
        /// data 02:00–05:00 and a 2 h HoldTime: defaults at 00:00 and 01:00, the 02:00–05:00
        /// samples kept, 06:00 and 07:00 repeat 05:00, and 08:00 and 09:00 get defaults. EndTime
        /// itself is excluded.
        /// </summary>
        private List<DataSample> CompleteDataSamplesUsingDefaultValueOnPeriodicData(ModelInputDataQuery query, List<DataSample> inputDataSamples, ModelInputAggregation aggregationFunction, bool spatialData)
        {
            List<DataSample<TScalar>> scalarDataSamples = new List<DataSample<TScalar>>();

            List<DataSample> completedDataSamples = new List<DataSample>();

            List<DataSample> validDataSamples = inputDataSamples.Where(d => DataSampleHelper.IsValidAndNotMissing(d)).ToList();
            if (validDataSamples.Count == 0)
            {
                // This path runs only with aggregation or interpolation set, where GetDataSamples
                // has already required a positive TimeStep, so these loops always advance.
                for (DateTime time = query.StartTime; time < query.EndTime; time = time + query.TimeStep)
                {
                    scalarDataSamples.Add(new DataSample<TScalar>(time, this.DefaultValue));
                }
            }
            else
            {
                DateTime timeOfFirstValue = validDataSamples.Min(d => d.Time);
                DataSample lastDataSample = validDataSamples.Last();
                DateTime timeOfLastValue = lastDataSample.Time;

                // Keeps the input samples between the first and last valid times, missing ones
                // included. Samples outside that span are replaced by the slot logic below.
                completedDataSamples.AddRange(inputDataSamples.Where(d => d.Time >= timeOfFirstValue && d.Time <= timeOfLastValue));

                DateTime time = query.StartTime;

                while (time < timeOfFirstValue)
                {
                    scalarDataSamples.Add(new DataSample<TScalar>(time, this.DefaultValue));
                    time = time + query.TimeStep;
                }

                // Skips slots already covered by real data, leaving time on the first slot
                // strictly after the last value.
                while (time <= timeOfLastValue)
                {
                    time = time + query.TimeStep;
                }

                while (time < query.EndTime)
                {
                    if (time - lastDataSample.Time <= this.HoldTime)
                    {
                        if (spatialData)
                        {
                            completedDataSamples.Add((lastDataSample as DataSample<TSpatial>).DuplicateWithTime(time));
                        }
                        else
                        {
                            completedDataSamples.Add((lastDataSample as DataSample<TScalar>).DuplicateWithTime(time));
                        }
                    }
                    else
                    {
                        scalarDataSamples.Add(InfluxDataSampleHelper.CreateRaw(time, this.DefaultValue));
                    }

                    time = time + query.TimeStep;
                }
            }

            if (spatialData)
            {
                SpatialGridInflux grid = this.GetSpatialGrid();

                var gridDataSamples = scalarDataSamples.Select(d => this.ConvertScalarToSpatial(d, grid));
                completedDataSamples.AddRange(gridDataSamples);
            }
            else
            {
                completedDataSamples.AddRange(scalarDataSamples);
            }

            return completedDataSamples.OrderBy(d => d.Time).ToList();
        }

        /// <summary>
        /// Builds one sample per slot from StartTime to EndTime inclusive, spaced by timeStep. A
        /// slot with no usable neighbour gets no sample. With one or no valid sample nothing is
        /// interpolated and the valid samples come back unchanged.
        /// </summary>
        private List<DataSample> InterpolateDataSamples(ModelInputDataQuery query, List<DataSample> inputDataSamples, bool spatialData, TimeSpan timeStep, bool keepOriginalData)
        {
            List<DataSample> validDataSamples = inputDataSamples.Where(d => DataSampleHelper.IsValidAndNotMissing(d)).ToList();
            if (validDataSamples.Count <= 1)
            {
                return validDataSamples;
            }

            List<DataSample> interpolatedResult;
            {
                interpolatedResult = new List<DataSample>();

                DateTime startTime = query.StartTime;
                DateTime endTime = query.EndTime;

                for (DateTime startInterval = startTime; startInterval <= endTime; startInterval = startInterval + timeStep)
                {
                    // An exact hit is reused, not rebuilt. With keepOriginalData it is skipped
                    // here because the originals are merged in at the end anyway.
                    DataSample sameTimeSample = validDataSamples.FirstOrDefault(d => d.Time == startInterval);
                    if (sameTimeSample != null)
                    {
                        if (!keepOriginalData)
                        {
                            interpolatedResult.Add(sameTimeSample);
                        }

                        continue;
                    }

                    switch (this.InterpolationType)
                    {
                        // ForwardStep repeats the nearest earlier sample. Samples 08:40=5 and
                        // 09:20=7 with 30 min slots from 09:00 give 09:00=5 and 09:30=7.
                        case ModelInputTimeSeriesStepType.ForwardStep:
                            {
                                DataSample sampleBeforeTarget = validDataSamples.LastOrDefault(d => d.Time < startInterval);
                                if (sampleBeforeTarget != null)
                                {
                                    if (spatialData)
                                    {
                                        interpolatedResult.Add((sampleBeforeTarget as DataSample<TSpatial>).DuplicateWithTime(startInterval));
                                    }
                                    else
                                    {
                                        interpolatedResult.Add((sampleBeforeTarget as DataSample<TScalar>).DuplicateWithTime(startInterval));
                                    }
                                }

                                break;
                            }

                        // BackwardStep takes the nearest later sample, so slots after the last
                        // sample stay empty.
                        case ModelInputTimeSeriesStepType.BackwardStep:
                            {
                                DataSample sampleAfterTarget = validDataSamples.FirstOrDefault(d => d.Time > startInterval);
                                if (sampleAfterTarget != null)
                                {
                                    if (spatialData)
                                    {
                                        interpolatedResult.Add((sampleAfterTarget as DataSample<TSpatial>).DuplicateWithTime(startInterval));
                                    }
                                    else
                                    {
                                        interpolatedResult.Add((sampleAfterTarget as DataSample<TScalar>).DuplicateWithTime(startInterval));
                                    }
                                }

                                break;
                            }

                        // Needs samples strictly before and after the slot; slots at or beyond
                        // either end of the data get nothing.
                        case ModelInputTimeSeriesStepType.LinearSegment:
                            {
                                DataSample sampleBeforeTarget = validDataSamples.LastOrDefault(d => d.Time < startInterval);
                                DataSample sampleAfterTarget = validDataSamples.FirstOrDefault(d => d.Time > startInterval);

                                if (sampleBeforeTarget != null && sampleAfterTarget != null)
                                {
                                    if (spatialData)
                                    {
                                        DataSample<TSpatial> interpolatedValue = this.LinearInterpolationSpatialData(
                                            startInterval,
                                            sampleBeforeTarget as DataSample<TSpatial>,
                                            sampleAfterTarget as DataSample<TSpatial>);

                                        interpolatedResult.Add(interpolatedValue);
                                    }
                                    else
                                    {
                                        DataSample<TScalar> interpolatedValue = this.LinearInterpolationScalarData(
                                            startInterval,
                                            sampleBeforeTarget as DataSample<TScalar>,
                                            sampleAfterTarget as DataSample<TScalar>);
                                        interpolatedResult.Add(interpolatedValue);
                                    }
                                }

                                break;
                            }
                    }
                }
            }

            // With keepOriginalData, all valid inputs are kept, including those outside the query
            // range, and merged in time order with the slot samples.
            if (keepOriginalData)
            {
                validDataSamples.AddRange(interpolatedResult);
                return validDataSamples.OrderBy(d => d.Time).ToList();
            }

            return interpolatedResult.OrderBy(d => d.Time).ToList();
        }

        /// <summary>
        /// Gives the series a step shape by placing a copy of the previous sample one second before
        /// each later sample. 10:00=1 and 11:00=2 become 10:00=1, 10:59:59=1 and 11:00=2. No copy
        /// is made when that second is already taken.
        /// </summary>
        private List<DataSample> ResamplingDataUsingDiscreteMode(List<DataSample> dataSamples, bool spatialData)
        {
            Dictionary<DateTime, DataSample> result = new Dictionary<DateTime, DataSample>();
            DataSample lastSample = null;
            foreach (DataSample sample in dataSamples)
            {
                if (lastSample != null)
                {
                    DateTime timeOfPreviousSample = sample.Time.AddSeconds(-1);
                    if (!result.ContainsKey(timeOfPreviousSample))
                    {
                        if (spatialData)
                        {
                            result.Add(timeOfPreviousSample, (lastSample as DataSample<TSpatial>).DuplicateWithTime(timeOfPreviousSample));
                        }
                        else
                        {
                            result.Add(timeOfPreviousSample, (lastSample as DataSample<TScalar>).DuplicateWithTime(timeOfPreviousSample));
                        }
                    }
                }

                // Keys are sample times, so two input samples with the same time make
                // Dictionary.Add throw.
                result.Add(sample.Time, sample);
                lastSample = sample;
            }

            return result.Values.ToList();
        }

        /// <summary>
        /// Cuts time into TimeStep windows from the rounded earliest time, never before StartTime,
        /// up to the rounded latest time plus one step. Every window yields exactly one sample,
        /// either the aggregate or a missing sample.
        /// </summary>
        private List<DataSample> AggregatedDataSamples(ModelInputDataQuery query, List<DataSample> dataSamples, ModelInputAggregation aggregationFunction, bool spatialData)
        {
            if (aggregationFunction == ModelInputAggregation.None || dataSamples.Count == 0)
            {
                return dataSamples;
            }

            List<DataSample> filledList = new List<DataSample>();

            DateTime startTime = dataSamples.Min(d => d.Time).RoundDate(query.TimeStep);
            DateTime endTime = dataSamples.Max(d => d.Time).RoundDate(query.TimeStep) + query.TimeStep;
            var timeStep = query.TimeStep;

            if (startTime < query.StartTime)
            {
                startTime = query.StartTime;
            }

            // Output times land on startTime + k·TimeStep in every mode; the position only chooses
            // which window feeds each time. With 1 h steps, the 09:00 output comes from [09:00,
            // 10:00) for Start, [08:30, 09:30) for Middle and [08:00, 09:00) for End, provided the
            // subclass stamps its result with the window start.
            TimeSpan samplePositionAdjustment = TimeSpan.Zero;
            if (query.AggregatedDataSampleTimePosition == AggregatedDataSampleTimePositions.Middle)
            {
                samplePositionAdjustment = TimeSpan.FromSeconds(timeStep.TotalSeconds / 2);
            }
            else if (query.AggregatedDataSampleTimePosition == AggregatedDataSampleTimePositions.End)
            {
                samplePositionAdjustment = timeStep;
            }

            DateTime time = startTime - samplePositionAdjustment;

            DateTime endPeriod = time - samplePositionAdjustment;

            while (time < endTime)
            {
                endPeriod = time + timeStep;
                // Windows are half-open, so a sample exactly on a boundary belongs to the later
                // window.
                DataSample[] samplesToAggregated = dataSamples.Where(d => DataSampleHelper.IsValidAndNotMissing(d)).Where(d => d.Time >= time && d.Time < endPeriod).ToArray();
                if (samplesToAggregated.Length != 0)
                {
                    DataSample resultSample = null;
                    if (spatialData)
                    {
                        List<DataSample<TSpatial>> similarDataSample = samplesToAggregated.Cast<DataSample<TSpatial>>().ToList();
                        DataSample<TSpatial> spatialDataSample = this.AggregateSpatialDataSamples(time, aggregationFunction, similarDataSample);
                        if (spatialDataSample != null)
                        {
                            resultSample = spatialDataSample.DuplicateWithTime(spatialDataSample.Time + samplePositionAdjustment);
                        }
                    }
                    else
                    {
                        List<DataSample<TScalar>> similarDataSample = samplesToAggregated.Cast<DataSample<TScalar>>().ToList();
                        DataSample<TScalar> scalarDataSample = this.AggregateScalarDataSamples(time, aggregationFunction, similarDataSample);
                        if (scalarDataSample != null)
                        {
                            resultSample = scalarDataSample.DuplicateWithTime(scalarDataSample.Time + samplePositionAdjustment);
                        }
                    }

                    if (resultSample != null)
                    {
                        filledList.Add(resultSample);
                    }
                    else
                    {
                        // A null aggregate is recorded as a missing sample at the same output time
                        // as an empty window.
                        filledList.Add(CreateMissing(time + samplePositionAdjustment, spatialData));
                    }
                }
                else
                {
                    filledList.Add(CreateMissing(time + samplePositionAdjustment, spatialData));
                }

                time = endPeriod;
            }

            return filledList;
        }

        /// <summary>
        /// Builds the missing sample with the element type of the requested output, so the final
        /// casts in the public getters succeed.
        /// </summary>
        private DataSample CreateMissing(DateTime time, bool spatialData)
        {
            if (spatialData)
            {
                return InfluxDataSampleHelper.CreateMissing<TSpatial>(time);
            }

            return InfluxDataSampleHelper.CreateMissing<TScalar>(time);
        }

        /// <summary>
        /// Keeps the first sample and then each sample that differs from the last kept one in
        /// value, IsMissing or IsValid. Values 1, 1, 2, 2, 1 become 1, 2, 1. OfType drops samples
        /// that do not match the requested shape.
        /// </summary>
        private List<DataSample> RemoveConstantValues(List<DataSample> dataSamples, bool spatialData)
        {
            List<DataSample> result = new List<DataSample>();
            if (spatialData)
            {
                DataSample<TSpatial> lastSample = null;
                foreach (DataSample<TSpatial> currentSample in dataSamples.OfType<DataSample<TSpatial>>())
                {
                    if (lastSample == null)
                    {
                        lastSample = currentSample;
                        result.Add(currentSample);
                    }
                    else
                    {
                        bool addSample = true;
                        if (this.ValuesAreEqual(lastSample.Value, currentSample.Value)
                            && currentSample.IsMissing == lastSample.IsMissing
                            && currentSample.IsValid == lastSample.IsValid)
                        {
                            addSample = false;
                        }

                        if (addSample)
                        {
                            lastSample = currentSample;
                            result.Add(currentSample);
                        }
                    }
                }
            }
            else
            {
                DataSample<TScalar> lastSample = null;
                foreach (DataSample<TScalar> currentSample in dataSamples.OfType<DataSample<TScalar>>())
                {
                    if (lastSample == null)
                    {
                        lastSample = currentSample;
                        result.Add(currentSample);
                    }
                    else
                    {
                        bool addSample = true;
                        if (this.ValuesAreEqual(lastSample.Value, currentSample.Value)
                            && currentSample.IsMissing == lastSample.IsMissing
                            && currentSample.IsValid == lastSample.IsValid)
                        {
                            addSample = false;
                        }

                        if (addSample)
                        {
                            lastSample = currentSample;
                            result.Add(currentSample);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Used only by RemoveConstantValues to detect repeats.
        /// </summary>
        protected abstract bool ValuesAreEqual(TScalar value1, TScalar value2);

        protected abstract bool ValuesAreEqual(TSpatial value1, TSpatial value2);

        /// <summary>
        /// Applied to scalar series samples and to default-value samples whenever spatial output is
        /// built; the grid comes from GetSpatialGrid.
        /// </summary>
        protected abstract DataSample<TSpatial> ConvertScalarToSpatial(DataSample<TScalar> scalarDataSample, SpatialGridInflux grid);

        /// <summary>
        /// Called only with non-null neighbours strictly before and after time.
        /// </summary>
        protected abstract DataSample<TScalar> LinearInterpolationScalarData(DateTime time, DataSample<TScalar> previousDataSample, DataSample<TScalar> nextDataSample);

        protected abstract DataSample<TSpatial> LinearInterpolationSpatialData(DateTime time, DataSample<TSpatial> previousDataSample, DataSample<TSpatial> nextDataSample);

        /// <summary>
        /// Receives only the valid, non-missing samples of one window, never an empty set.
        /// Returning null makes the window a missing sample.
        /// </summary>
        protected abstract DataSample<TScalar> AggregateScalarDataSamples(DateTime time, ModelInputAggregation aggregationFunction, IEnumerable<DataSample<TScalar>> dataSamples);

        protected abstract DataSample<TSpatial> AggregateSpatialDataSamples(DateTime time, ModelInputAggregation aggregationFunction, IEnumerable<DataSample<TSpatial>> dataSamples);

        /// <summary>
        /// Its return is void and the result is used right after, so it must change the value in
        /// place.
        /// </summary>
        protected abstract void ReplaceSpatialNullValuesByDefaultValue(TSpatial value);
    }
}
