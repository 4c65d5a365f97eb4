using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.TimeSeries;

#pragma warning disable S2931 // Classes with "IDisposable" members should implement "IDisposable"
namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Contains methods to create instances of the predefined standard quantification methods.
    /// </summary>
    public static class StandardEventOccurrenceQuantificationMethods
    {
        /// <summary>
        /// Set once in the static constructor; every caller shares these instances.
        /// </summary>
        private static readonly IEventOccurrenceQuantificationMethod average;
        private static readonly IEventOccurrenceQuantificationMethod min;
        private static readonly IEventOccurrenceQuantificationMethod max;
        private static readonly IEventOccurrenceQuantificationMethod sum;
        private static readonly IEventOccurrenceQuantificationMethod weightedMean;
        private static readonly IEventOccurrenceQuantificationMethod count;
        private static readonly IEventOccurrenceQuantificationMethod integral;

        /// <summary>
        /// Gets an instance of an average quantification method that only accounts data with values
        /// </summary>
        public static IEventOccurrenceQuantificationMethod Average => average;

        /// <summary>
        /// Gets an instance of a minimum quantification method that only accounts data with values
        /// </summary>
        public static IEventOccurrenceQuantificationMethod Min => min;

        /// <summary>
        /// Gets an instance of a maximum quantification method that only accounts data with values
        /// </summary>
        public static IEventOccurrenceQuantificationMethod Max => max;

        /// <summary>
        /// Gets an instance of a sum quantification method that only accounts data with values
        /// </summary>
        public static IEventOccurrenceQuantificationMethod Sum => sum;

        /// <summary>
        /// Gets an instance of a weighted average quantification method
        /// </summary>
        public static IEventOccurrenceQuantificationMethod WeightedMean => weightedMean;

        /// <summary>
        /// Gets an instance of a literal counting quantification method
        /// </summary>
        public static IEventOccurrenceQuantificationMethod Count => count;

        /// <summary>
        /// Gets an instance of a integral quantification method
        /// </summary>
        public static IEventOccurrenceQuantificationMethod Integral => integral;

        /// <summary>
        /// Computes the weighted mean quantification
        /// </summary>
        /// <param name="data">The occurrences that will be aggregated</param>
        /// <returns>The weighted mean quantification</returns>
        private static double ComputeWeightedMean(IEnumerable<EventData> data)
        {
            double quantification = 0;

            // The window spans all samples, including those without a value; Compute has already
            // ensured data is not empty.
            var timeMin = data.Min(d => d.Time);
            var timeMax = data.Max(d => d.Time);

            List<DataSample<double>> rawData = data
                .Where(d => d.Value != null)
                .Select(d => InfluxDataSampleHelper.CreateRaw(d.Time, d.Value.Value, true, DataSampleQuality.Good))
                .ToList();

            double? mean = null;

            // A single valued sample has no span to weight, so its value is the mean; with no
            // valued samples the mean stays null and 0 is returned.
            if (rawData.Count == 1)
            {
                mean = rawData[0].Value;
            }
            else if (rawData.Count > 1)
            {
                mean = ScalarMathMethods.WeightedMean(timeMin, timeMax, rawData);
            }

            // A null or NaN result becomes 0.
            if (mean != null && !double.IsNaN(mean.Value))
            {
                quantification = mean.Value;
            }

            return quantification;
        }

        /// <summary>
        /// Computes the integral quantification. All NaN value data in the quantification will be ignored.
        /// </summary>
        /// <param name="data">The occurrences that will be aggregated</param>
        /// <returns>The integral quantification</returns>
        private static double ComputeIntegral(IEnumerable<EventData> data)
        {
            double quantification = 0;

            var timeMin = data.Min(d => d.Time);
            var timeMax = data.Max(d => d.Time);

            List<DataSample<double>> rawData = data
                .Where(d => d.Value != null)
                .Select(d => InfluxDataSampleHelper.CreateRaw(d.Time, d.Value.Value, true, DataSampleQuality.Good))
                .ToList();

            // The integration period is the whole span of the samples. With no valued samples
            // rawData is empty; a null or NaN result becomes 0.
            double? integral = ScalarMathMethods.Integral(timeMin, timeMax, rawData, timeMax - timeMin, IntegralOrder.Rectangle, true);

            if (integral != null && !double.IsNaN(integral.Value))
            {
                quantification = integral.Value;
            }

            return quantification;
        }

        private sealed class StandardEventOccurrenceQuantificationMethod : IEventOccurrenceQuantificationMethod
        {
            private readonly Func<IEnumerable<EventData>, double> method;

            public StandardEventOccurrenceQuantificationMethod(Func<IEnumerable<EventData>, double> method)
            {
                ValidationHelper.IsNotNull(method, null);

                this.method = method;
            }

            /// <summary>
            /// Null items and empty input are rejected before the delegate runs; the delegates
            /// enumerate data more than once.
            /// </summary>
            public double Compute(IEnumerable<EventData> data)
            {
                ValidationHelper.AllItemsAreNotNull(data, null);
                ValidationHelper.IsGreaterThan(data.Count(), 0, null);

                return this.method(data);
            }
        }

        static StandardEventOccurrenceQuantificationMethods()
        {
            // DefaultIfEmpty makes the result 0 instead of an exception when every sample is
            // empty; the same holds for Min and Max below.
            average = new StandardEventOccurrenceQuantificationMethod(
                dataList => dataList
                .Where(data => !data.IsEmpty)
                .Select(data => data.Value.Value)
                .DefaultIfEmpty()
                .Average()
            );

            min = new StandardEventOccurrenceQuantificationMethod(
                dataList => dataList
                .Where(data => !data.IsEmpty)
                .Select(data => data.Value.Value)
                .DefaultIfEmpty()
                .Min()
            );

            max = new StandardEventOccurrenceQuantificationMethod(
                dataList => dataList
                .Where(data => !data.IsEmpty)
                .Select(data => data.Value.Value)
                .DefaultIfEmpty()
                .Max()
            );

            // Sum of an empty sequence is already 0, so no default is needed here.
            sum = new StandardEventOccurrenceQuantificationMethod(
                dataList => dataList
                .Where(data => !data.IsEmpty)
                .Sum(data => data.Value.Value)
            );

            weightedMean = new StandardEventOccurrenceQuantificationMethod(ComputeWeightedMean);

            // Only samples with a value are counted, so the result can be 0.
            count = new StandardEventOccurrenceQuantificationMethod(
                dataList => dataList
                .Where(data => !data.IsEmpty)
                .Count()
            );

            integral = new StandardEventOccurrenceQuantificationMethod(ComputeIntegral);
        }
    }
}
#pragma warning restore S2931 // Classes with "IDisposable" members should implement "IDisposable"
