// Stand-in for the Em2s platform's calculator compute methods (FendaVia.Em2s.ComputeMethods.Calculator): a
// scalar series computed by a formula whose variables are other scalar series.
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s.TimeSeries;
using Lordetro.Em2s.MathematicalExpression.Interpreter;

namespace FendaVia.Em2s.ComputeMethods.Calculator
{
    public partial interface IMathematicalExpressionCalculator
    {
        string Expression { get; }
    }

    /// <summary>A variable of a formula and the series giving its value.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class InstantCalculatorInput
    {
        [DataMember]
        public string Argument { get; set; }

        [DataMember(Name = "Input")]
        private EntityReference<ScalarTimeSeries> inputReference = new EntityReference<ScalarTimeSeries>();

        public ScalarTimeSeries Input
        {
            get => (inputReference ??= new EntityReference<ScalarTimeSeries>()).Instance;
            set => (inputReference ??= new EntityReference<ScalarTimeSeries>()).Instance = value;
        }
    }

    /// <summary>The inputs of an instant calculator (a collection initializer takes argument / series pairs).</summary>
    public partial class InstantCalculatorInputCollection : Collection<InstantCalculatorInput>
    {
        public void Add(string argument, ScalarTimeSeries input) => Add(new InstantCalculatorInput { Argument = argument, Input = input });
    }

    /// <summary>How a periodic calculator reduces the samples of an input over the period.</summary>
    public enum CalculatorInputAggregation
    {
        Average = 0,
        Sum = 1,
        Minimum = 2,
        Maximum = 3,
        First = 4,
        Last = 5,
    }

    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class PeriodicCalculatorInput : InstantCalculatorInput
    {
        [DataMember]
        public CalculatorInputAggregation Aggregation { get; set; }
    }

    public partial class PeriodicCalculatorInputCollection : Collection<PeriodicCalculatorInput>
    {
        public void Add(string argument, ScalarTimeSeries input) => Add(new PeriodicCalculatorInput { Argument = argument, Input = input });

        public void Add(string argument, ScalarTimeSeries input, CalculatorInputAggregation aggregation)
            => Add(new PeriodicCalculatorInput { Argument = argument, Input = input, Aggregation = aggregation });
    }

    internal static class CalculatorEvaluation
    {
        public static DataSample<double> Evaluate(string expression, DateTime time, IReadOnlyList<(string Argument, DataSample<double> Sample)> values, IDataSampleQualityMethod qualityMethod)
        {
            if (values.Any(v => v.Sample == null || v.Sample.IsMissing))
            {
                return DataSample<double>.CreateMissing(time);
            }
            var variables = values.ToDictionary(v => v.Argument, v => v.Sample.Value, StringComparer.OrdinalIgnoreCase);
            double result = CompiledExpression.Parse(expression).Evaluate(variables);
            if (double.IsNaN(result) || double.IsInfinity(result))
            {
                return DataSample<double>.CreateMissing(time);
            }
            List<DataSample<double>> samples = values.Select(v => v.Sample).ToList();
            return new DataSampleBuilder<double>(time, result)
            {
                IsValid = samples.All(s => s.IsValid),
                Quality = samples.Count == 0 ? DataSampleQuality.Computed : qualityMethod.Compute(samples),
                Status = samples.Count == 0 ? DataSampleStatus.Raw : DataSampleStatus.FromPriority(samples.Max(s => s.Status.Priority)),
            }.Build();
        }

        public static void Validate(string expression, IEnumerable<InstantCalculatorInput> inputs, IObjectValidationContext context)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, "The formula of the calculator is empty."));
                return;
            }
            try
            {
                CompiledExpression compiled = CompiledExpression.Parse(expression);
                foreach (string variable in compiled.Variables.Where(v => !inputs.Any(i => string.Equals(i.Argument, v, StringComparison.OrdinalIgnoreCase))))
                {
                    context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, $"The variable '{variable}' of the formula has no input."));
                }
            }
            catch (Lordetro.Em2s.MathematicalExpression.MathematicalExpressionException exception)
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, exception.Message));
            }
            foreach (InstantCalculatorInput input in inputs.Where(i => i.Input == null))
            {
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, $"The input '{input.Argument}' of the formula has no series."));
            }
        }
    }

    /// <summary>Computes, at each time an input has a sample, the formula over the inputs' values at that time.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class InstantMathematicalExpressionCalculator : InstantComputeMethodBase<double>, IMathematicalExpressionCalculator
    {
        [DataMember(Name = "Inputs")]
        private InstantCalculatorInputCollection inputs = new InstantCalculatorInputCollection();

        [DataMember]
        public string Expression { get; set; }

        public InstantCalculatorInputCollection Inputs => inputs ??= new InstantCalculatorInputCollection();

        public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IInstantComputeContext context)
        {
            var values = Inputs.Select(i => (i.Argument, i.Input == null ? null : dataSamples.Get(i.Input, time))).ToList();
            return CalculatorEvaluation.Evaluate(Expression, time, values, DataSampleQualityMethod);
        }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);
            CalculatorEvaluation.Validate(Expression, Inputs, context);
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            dependencies.RegisterInputs(Inputs.Select(i => i.Input).Where(i => i != null));
        }
    }

    /// <summary>Computes, once per period, the formula over the inputs' values reduced over the period.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class PeriodicMathematicalExpressionCalculator : PeriodicComputeMethodBase<double>, IMathematicalExpressionCalculator
    {
        [DataMember(Name = "Inputs")]
        private PeriodicCalculatorInputCollection inputs = new PeriodicCalculatorInputCollection();

        [DataMember]
        public string Expression { get; set; }

        [DataMember]
        public TimeSpan Period { get; set; } = TimeSpan.FromHours(1);

        /// <summary>Cuts the periods at local-time boundaries.</summary>
        [DataMember]
        public bool InLocalTime { get; set; } = true;

        public PeriodicCalculatorInputCollection Inputs => inputs ??= new PeriodicCalculatorInputCollection();

        protected override void OnInitialize(IPeriodicComputeMethodConfiguration configuration)
        {
            var period = configuration.SetupPeriod(Period);
            if (InLocalTime)
            {
                period.InLocalTime(configuration.ServiceProvider?.TryGetService(typeof(ITimeService)) as ITimeService);
            }
            configuration.SetupInputWindow(Inputs.Select(i => i.Input).Where(i => i != null))
                .TakeAfter(Period - TimeSpan.FromSeconds(1));
        }

        public override DataSample<double> Compute(TimeSeriesInputsDataSamples dataSamples, DateTime time, IPeriodicComputeContext context)
        {
            var values = new List<(string, DataSample<double>)>();
            foreach (PeriodicCalculatorInput input in Inputs)
            {
                List<DataSample<double>> samples = input.Input == null ? new List<DataSample<double>>() : dataSamples.Get(input.Input).Where(s => !s.IsMissing).ToList();
                if (samples.Count == 0)
                {
                    values.Add((input.Argument, null));
                    continue;
                }
                double value = input.Aggregation switch
                {
                    CalculatorInputAggregation.Sum => samples.Sum(s => s.Value),
                    CalculatorInputAggregation.Minimum => samples.Min(s => s.Value),
                    CalculatorInputAggregation.Maximum => samples.Max(s => s.Value),
                    CalculatorInputAggregation.First => samples[0].Value,
                    CalculatorInputAggregation.Last => samples[samples.Count - 1].Value,
                    _ => samples.Average(s => s.Value),
                };
                values.Add((input.Argument, new DataSampleBuilder<double>(time, value)
                {
                    IsValid = samples.All(s => s.IsValid),
                    Quality = DataSampleQualityMethod.Compute(samples),
                    Status = DataSampleStatus.FromPriority(samples.Max(s => s.Status.Priority)),
                }.Build()));
            }
            return CalculatorEvaluation.Evaluate(Expression, time, values, DataSampleQualityMethod);
        }

        public override void Validate(IObjectValidationContext context)
        {
            base.Validate(context);
            CalculatorEvaluation.Validate(Expression, Inputs, context);
        }

        protected override void OnInitializeDependencies(IReadOnlyCollection<EntityBase> entities, ITimeSeriesObjectDependencies dependencies)
        {
            base.OnInitializeDependencies(entities, dependencies);
            dependencies.RegisterInputs(Inputs.Select(i => i.Input).Where(i => i != null));
        }
    }
}
