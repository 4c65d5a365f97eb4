using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Indicators
{
    /// <summary>
    /// Wraps one ISamplesComputer and adds the shared rules around it: no samples or no result
    /// yields a missing sample, and post-processing checks run only on a real value.
    /// </summary>
    abstract class AggregationStep
    {
        private readonly ISamplesComputer samplesComputation;

        protected AggregationStep(ISamplesComputer samplesComputation)
        {
            ValidationHelper.IsNotNull(samplesComputation, nameof(samplesComputation));
            this.samplesComputation = samplesComputation;
        }

        /// <summary>
        /// Executes post-processing validation for a computed value
        /// </summary>
        /// <param name="postProcessingValidationFunctions">list of post processing validation functions to execute</param>
        /// <param name="computationResult">computation result to validate</param>
        private static bool ExecutePostProcessingValidation(
            IEnumerable<Func<double?, bool>>? postProcessingValidationFunctions,
            double? computationResult)
        {
            // A null or empty list counts as passing, so contexts without registered checks never
            // mark their output invalid.
            if(postProcessingValidationFunctions == null || !postProcessingValidationFunctions.Any())
            {
                //If there are no postprocessing validation functions, 
                // assume that postprocesing validations are passing
                return true;
            }

            foreach (Func<double?, bool> validationFct in postProcessingValidationFunctions)
            {
                // Stops at the first failing check; later checks are not invoked.
                if(!validationFct(computationResult))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Executes calculations for the given context, also executes validations before calculations and after calculations
        /// if post processing validations return false then this method ends by marking the resulting data as unreliable
        /// </summary>
        /// <param name="context">context on which to execute calculations</param>
        protected DataSample<double> ComputeSamples(IIndicatorComputationContext context, IEnumerable<Func<double?, bool>>? postProcessingValidateFunctions = null)
        {
            ValidationHelper.IsNotNull(context, nameof(context));
            //no need to compute in this case
            

            if (context.Samples == null || !context.Samples.Any())
            {
                // Null or empty samples return a missing sample at the context's time without
                // calling the computer.
                return InfluxDataSampleHelper.CreateMissing<double>(context.TimeForSamples);
            }

            // the calculation itself with its checks
            double? result = samplesComputation.ComputeSamples(context);

            //Check is the calcualtion could not be executed 
            if (!result.HasValue)
            {
                // A null result also yields a missing sample, and post-processing checks are
                // skipped for it.
                return InfluxDataSampleHelper.CreateMissing<double>(context.TimeForSamples);
            }

            //executes post processing validations on the result
            bool postProcessingValidationResult = ExecutePostProcessingValidation(postProcessingValidateFunctions, result);

            //Set values as invalid on the output sample if postprocessing validation fails.
            context.ValidatePostProcessing(postProcessingValidationResult);

            //Create the result of computation
            return context.CreateSample(result);
        }
    }

    /// <summary>
    /// Aggregates per-series results over the whole indicator period, using the context's
    /// registered checks as post-processing validation.
    /// </summary>
    internal sealed class ResultsAggregationStep : AggregationStep
    {
        public ResultsAggregationStep(ISamplesComputer samplesComputation)
            : base(samplesComputation)
        {
        }

        /// <summary>
        /// Executes a results aggregation using given samples and context as source and a DataSample to come
        /// </summary>
        /// <param name="context">context object that holds the global validation and aggregation characteristics of the calculation</param>
        /// <param name="samples">samples on which to execute the aggregation</param>
        public Task<DataSample<double>> AggregateAsync(
            IIndicatorContext context,
            IEnumerable<DataSample<double>> samples,
            CancellationToken cancellationToken = default)
        {
            // These checks run on the calling thread before the task is created.
            ValidationHelper.IsNotNull(context, nameof(context));
            ValidationHelper.IsNotNull(samples, nameof(samples));

            // The token is observed only before the work starts; once running, ComputeSamples does
            // not check it.
            return Task.Run(() =>
            {
                // The period is bounded by the indicator context's StartTime and EndTime.
                IndicatorPeriodComputeContext calculationContext = new IndicatorPeriodComputeContext(context.StartTime, context.EndTime, samples);
                return ComputeSamples(calculationContext, context.ValidationFunctions);
            }, cancellationToken);
        }
    }
}
