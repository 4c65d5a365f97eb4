/*
 * Classifies each time step of a set of aggregated input series into a weather type and writes the
 * result to WeatherTypeTimeSeries. Execute wraps ExecuteTask, which asks the tracker for the
 * changes recorded under this model's Id, runs Run over the whole span of those changes, and then
 * commits the change set. Run collects the valid input values for each timestamp and projects that
 * vector onto a 2D point through the eigenvector matrix. It stores the GroupType of the first
 * group containing the point, or a missing sample. The matrix is parsed from SerializedEigenVector
 * on deserialization or on first use, and OnValidate checks that the vectors, groups and matrix
 * agree in size and content.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.TimeSeries;
using FendaVia.Influx.TimeSeries.SpatialToSpatial;
using Lordetro.Em2s.Application.TimeSeries;
using StringHelper = FendaVia.Em2s.StringHelper;

namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0")]
    [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.PCAModel))]
    public class PCAModel : Model, ITask
    {
        private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

        /// <summary>
        /// Null until DeserializeEigenVector parses a square SerializedEigenVector; Run fills it on
        /// first use if deserialization left it null.
        /// </summary>
        internal Matrix eigenVector; // Only used for indices computation

        public PCAModel()
        {
            // Every collection and reference is created here, so later code can read Count or
            // Instance without null checks on the containers themselves.
            AggregatedInputsCollection = new EntityCollection<ScalarTimeSeries>();
            WeatherTypeTimeSeriesReference = new ScalarTimeSeriesReference(true);

            CenteredVector = new List<double>();
            ScalingVector = new List<double>();
            Groups = new List<PCAGroup>();
        }

        public IList<ScalarTimeSeries> AggregatedInputs => AggregatedInputsCollection.Collection;

        public ScalarTimeSeries WeatherTypeTimeSeries
        {
            get => WeatherTypeTimeSeriesReference.Instance;
            set => WeatherTypeTimeSeriesReference.Instance = value;
        }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.CenteredVector))]
        public List<double> CenteredVector { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.ScalingVector))]
        public List<double> ScalingVector { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.Groups))]
        public List<PCAGroup> Groups { get; set; }

        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.EigenVector))]
        public string SerializedEigenVector { get; set; }

        /// <summary>
        /// Private so that callers go through AggregatedInputs; the DataMember name keeps the
        /// stored name equal to the public property name.
        /// </summary>
        [DataMember(Name = nameof(AggregatedInputs))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.AggregatedInputs))]
        private EntityCollection<ScalarTimeSeries> AggregatedInputsCollection { get; set; }

        [DataMember(Name = nameof(WeatherTypeTimeSeries))]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(EntitiesResources), nameof(EntitiesResources.RainTypeTimeSeries))]
        private ScalarTimeSeriesReference WeatherTypeTimeSeriesReference { get; set; }

        public void Execute(IInfluxTaskExecutionContext context)
        {
            TaskExecutionHelper.ExecuteModelAndSaveExecutionAndFaultTimeSeries(this, context, c =>
            {
                ExecuteTask(context);
            });
        }

        public void ExecuteTask(IInfluxTaskExecutionContext context)
        {
            var tracker = context.ServiceProvider.GetService<ITimeSeriesTrackerManager>();
            var changes = tracker.GetChanges(Id);
            // Run is only entered with at least one change, which keeps the Min and Max calls in
            // Run from throwing on an empty list.
            if (changes.Changes.Count > 0)
            {
                Run(context, changes.Changes);
            }
            // The change set is committed even when it is empty.
            tracker.CommitChangeSet(changes);
        }

        public override IReadOnlyList<ITimeSeriesBase> GetOutputTimeSeries(IExecutionEntityStore entityStore)
        {
            return (new List<ITimeSeriesBase>());
        }

        internal void Run(IInfluxTaskExecutionContext context, IReadOnlyList<TimeSeriesTrackerChange> changes)
        {
            // One window covers all changes, from the earliest start to the latest end, so
            // separate changed ranges are recomputed together.
            var tStart = changes.Min(e => e.StartTime);
            var tEnd = changes.Max(e => e.EndTime);

            var pointInputsByTime = new Dictionary<DateTime, List<double>>();

            // Values are appended in AggregatedInputs order, so each position in a timestamp's
            // list lines up with the same position in CenteredVector, ScalingVector and the
            // eigenvector columns.
            foreach (var ts in AggregatedInputs)
            {
                var samples = ts.GetDataSamples(tStart, tEnd);
                foreach (var sample in samples)
                {
                    if (sample != null && sample.IsValidAndNotMissing())
                    {
                        if (pointInputsByTime.ContainsKey(sample.Time))
                        {
                            pointInputsByTime[sample.Time].Add(sample.Value);
                        }
                        else
                        {
                            pointInputsByTime.Add(sample.Time, new List<double> { sample.Value });
                        }
                    }
                }
            }

            var indexes = new List<DataSample<double>>();
            foreach (var time in pointInputsByTime.Keys.ToList())
            {
                context.CancellationToken.ThrowIfCancellationRequested();

                // A timestamp where any input had no valid sample cannot form a full vector, so it
                // becomes a missing output sample instead of a classification.
                if (pointInputsByTime[time].Count != AggregatedInputs.Count)
                {
                    TraceSource.TraceError(StringHelper.FormatInvariantCulture(EntitiesResources.InvalidValueForPAC, time));
                    indexes.Add(InfluxDataSampleHelper.CreateMissing<double>(time));
                    continue;
                }

                if (eigenVector == null)
                {
                    DeserializeEigenVector();
                }
                var point = ComputePoint(pointInputsByTime[time]);

                var indexFound = false;
                // Groups are tested in list order and the first one that contains the point wins.
                foreach (var group in Groups)
                {
                    context.CancellationToken.ThrowIfCancellationRequested();
                    if (group.IsPointInsideGroup(point))
                    {
                        TraceSource.TraceError(StringHelper.FormatCurrentCulture(EntitiesResources.PCACategorized, time, group.Name));
                        indexFound = true;
                        // The group's GroupType, cast to double, is the stored weather type value.
                        indexes.Add(InfluxDataSampleHelper.CreateRaw<double>(time, (double)group.GroupType, true));
                        break;
                    }
                }

                if (!indexFound)
                {
                    indexes.Add(InfluxDataSampleHelper.CreateMissing<double>(time));
                    TraceSource.TraceError(StringHelper.FormatCurrentCulture(EntitiesResources.PCACategorizationImpossible, time));
                }
            }

            // The samples are saved first and the computed range is then appended to the
            // dispatcher; the dispatcher is disposed when the block ends.
            using (var pool = context.ComputeDispatcherFactory.Create(Name))
            {
                WeatherTypeTimeSeries.Source.SaveDataSamples(indexes);
                pool.AppendObservedCompute(tStart, tEnd, WeatherTypeTimeSeries);
            }
        }

        internal Vector2D ComputePoint(List<double> inputs)
        {
            // The input column vector is centered by CenteredVector and divided by ScalingVector,
            // so those lists must have one entry per input. Validation rejects a zero scaling
            // entry.
            var unitInputs = (ConvertToMatrix(inputs) - CenteredVector.ToArray()) / ScalingVector.ToArray();
            // With 3 inputs and a 3×3 eigenVector the product is a 3×1 column. Only its first two
            // rows are used, as x and y.
            var points = eigenVector * unitInputs;
            var x = points[0, 0];
            var y = points[1, 0];
            return (new Vector2D(x, y));
        }

        public void RegisterTrackerDependencies(ITimeSeriesTrackerManager tracker)
        {
            // Declares the inputs as dependencies of this model's Id, which lets ExecuteTask find
            // their changes through GetChanges(Id).
            tracker.RegisterDependencies(Id, AggregatedInputs, false);
        }

        protected override void OnSaveInfluxEntity(IInfluxEntitySaveChangesContext context)
        {
            base.OnSaveInfluxEntity(context);

            // Makes sure the output series exists, named from resources, before the model is
            // saved.
            WeatherTypeTimeSeriesReference.CreateTimeSeriesIfNotExists(ts => ts.Name = EntitiesResources.WeatherTypeTimeSeries).AssignModelSourceIfNotConfigured();
        }

        protected override void OnValidate(IObjectValidationContext context)
        {
            base.OnValidate(context);
            // Any exception raised while checking is turned into a validation error instead of
            // escaping the validation call.
            try
            {
                context.CheckCollectionIsNotEmpty(this, AggregatedInputsCollection);

                if (ScalingVector.Count != CenteredVector.Count)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentCulture(EntitiesResources.DimensionMismatch, EntitiesResources.ScalingVector, EntitiesResources.CenteredVector)));
                }

                // A zero scale would divide by zero in ComputePoint.
                if (ScalingVector.Any(e => e == 0))
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.ZeroScalingVector));

                }

                // GroupType is the output value, so two groups sharing a type could not be told
                // apart. For types {1, 2, 2} the distinct count 2 differs from 3 and an error is
                // added.
                if (Groups.Select(e => e.GroupType).Distinct().Count() != Groups.Count)
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.PCAGroupDuplicate));
                }

                if (!string.IsNullOrWhiteSpace(SerializedEigenVector))
                {
                    // The invariant list separator is a comma, so "a,b,c,d" gives 4 entries and a
                    // matrix size of 2. Five entries give about 2.24, which is not whole and is
                    // reported as not square.
                    var eigenVectorParsed = SerializedEigenVector.Split(new[] { CultureInfo.InvariantCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);
                    var matrixSize = Math.Sqrt(eigenVectorParsed.Length);

                    if (matrixSize % 1 != 0)
                    {
                        context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, EntitiesResources.EigenVectorIsNotSquared));
                    }
                    else
                    {
                        foreach (var eigenVectorParsedValue in eigenVectorParsed)
                        {
                            if (!double.TryParse(eigenVectorParsedValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var _))
                            {
                                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatInvariantCulture(EntitiesResources.NotNumeric, eigenVectorParsedValue)));
                            }
                        }

                        // The matrix side must equal the number of scaling entries, since it
                        // multiplies the scaled input vector.
                        if (ScalingVector.Count != matrixSize)
                        {
                            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentCulture(EntitiesResources.DimensionMismatch, EntitiesResources.ScalingVector, EntitiesResources.EigenVector)));
                        }

                        if (ScalingVector.Count != matrixSize)
                        {
                            context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, StringHelper.FormatCurrentCulture(EntitiesResources.DimensionMismatch, EntitiesResources.ScalingVector, EntitiesResources.EigenVector)));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                context.AddValidationExceptionError(this, e);
            }
        }

        /// <summary>
        /// Builds an n×1 column vector from the inputs so that it can be used in matrix arithmetic.
        /// </summary>
        private static Matrix ConvertToMatrix(List<double> input)
        {
            var result = new Matrix(input.Count, 1);
            for (var i = 0; i < input.Count; i++)
            {
                result[i, 0] = input[i];
            }
            return result;
        }

        /// <summary>
        /// Copies a 2D array element by element into a Matrix of the same shape.
        /// </summary>
        private static Matrix ConvertToMatrix(double[,] input)
        {
            var result = new Matrix(input.GetLength(0), input.GetLength(1));
            for (var i = 0; i < input.GetLength(0); i++)
            {
                for (var j = 0; j < input.GetLength(1); j++)
                {
                    result[i, j] = input[i, j];
                }
            }
            return result;
        }

        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            // Clears the string form once it has been written; the parsed eigenVector field is not
            // touched.
            SerializedEigenVector = null;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Parses the matrix as soon as the entity is loaded, so Run normally finds eigenVector
            // already set.
            DeserializeEigenVector();
        }

        private void DeserializeEigenVector()
        {
            if (!string.IsNullOrWhiteSpace(SerializedEigenVector))
            {
                var eigenVectorParsed = SerializedEigenVector.Split(new[] { CultureInfo.InvariantCulture.TextInfo.ListSeparator }, StringSplitOptions.RemoveEmptyEntries);
                var matrixSize = Math.Sqrt(eigenVectorParsed.Length);

                // A count that is not a perfect square leaves eigenVector unchanged.
                if (matrixSize % 1 == 0)
                {
                    var ev = new double[(int)matrixSize, (int)matrixSize];
                    for (var i = 0; i < matrixSize; i++)
                    {
                        for (var j = 0; j < matrixSize; j++)
                        {
                            // The values are read in row-major order: entry (i, j) is at index n·i
                            // + j. For n = 3, entry (1, 2) is value index 5.
                            ev[i, j] = double.Parse(eigenVectorParsed[(int)matrixSize * i + j], CultureInfo.InvariantCulture);
                        }
                    }
                    eigenVector = ConvertToMatrix(ev);
                }
            }
        }
    }
}
