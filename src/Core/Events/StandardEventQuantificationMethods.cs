using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;

#pragma warning disable S2931 // Classes with "IDisposable" members should implement "IDisposable"
namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Contains methods to create instances of the predefined quantification methods.
    /// </summary>
    public static class StandardEventQuantificationMethods
    {
        private static readonly IEventQuantificationMethod average;
        private static readonly IEventQuantificationMethod min;
        private static readonly IEventQuantificationMethod max;
        private static readonly IEventQuantificationMethod sum;
        private static readonly IEventQuantificationMethod weightedMean;
        private static readonly IEventQuantificationMethod count;

        /// <summary>
        /// Gets an instance of an average quantification method that only accounts for occurrences with quantification
        /// </summary>
        public static IEventQuantificationMethod Average => average;

        /// <summary>
        /// Gets an instance of a minimum quantification method that only accounts for occurrences with quantification
        /// </summary>
        public static IEventQuantificationMethod Min => min;

        /// <summary>
        /// Gets an instance of a maximum quantification method that only accounts for occurrences with quantification
        /// </summary>
        public static IEventQuantificationMethod Max => max;

        /// <summary>
        /// Gets an instance of a sum quantification method that only accounts for occurrences with quantification
        /// </summary>
        public static IEventQuantificationMethod Sum => sum;

        /// <summary>
        /// Gets an instance of a weighted average quantification method
        /// </summary>
        public static IEventQuantificationMethod WeightedMean => weightedMean;

        /// <summary>
        /// Gets an instance of a literal counting quantification method (total number of occurrences)
        /// </summary>
        public static IEventQuantificationMethod Count => count;

        /// <summary>
        /// Computes the weighted mean quantification of several occurrences
        /// </summary>
        /// <param name="occurrences">The occurrences that will be aggregated</param>
        /// <returns>The weighted mean quantification</returns>
        private static double ComputeWeightedMean(IEnumerable<EventOccurrence> occurrences)
        {
            // Materialized once so the input is not enumerated again by the steps below.
            IReadOnlyList<EventOccurrence> occurrenceList = occurrences.ToArray();

            // A single occurrence is returned as is, even when it has no EndTime yet.
            if (occurrenceList.Count == 1)
            {
                return occurrenceList[0].Quantification;
            }

            // With several occurrences only those with an EndTime are weighted. Example: three
            // occurrences, two of them open, give the quantification of the one closed occurrence.
            occurrenceList = occurrenceList.Where(occurrence => occurrence.EndTime != null).ToArray();

            if (occurrenceList.Count == 1)
            {
                return occurrenceList[0].Quantification;
            }

            if (occurrenceList.Count > 0)
            {
                return occurrenceList.WeightedAverage();
            }

            // Every occurrence is open, so there is nothing to weight.
            return 0;
        }

        private sealed class StandardEventQuantificationMethod : IEventQuantificationMethod
        {
            private readonly Func<IEnumerable<EventOccurrence>, double> method;

            public StandardEventQuantificationMethod(Func<IEnumerable<EventOccurrence>, double> method)
            {
                ValidationHelper.IsNotNull(method, null);

                this.method = method;
            }

            /// <summary>
            /// Null items and empty input are rejected here, so Average, Min and Max in the
            /// delegates never see an empty sequence.
            /// </summary>
            public double Compute(IEnumerable<EventOccurrence> occurrences)
            {
                ValidationHelper.AllItemsAreNotNull(occurrences, null);
                ValidationHelper.IsGreaterThan(occurrences.Count(), 0, null);

                return this.method(occurrences);
            }
        }

        static StandardEventQuantificationMethods()
        {
            average = new StandardEventQuantificationMethod(
                occurrences => occurrences
                .Average(occurrence => occurrence.Quantification)
            );

            min = new StandardEventQuantificationMethod(
                occurrences => occurrences
                .Min(occurrence => occurrence.Quantification)
            );

            max = new StandardEventQuantificationMethod(
                occurrences => occurrences
                .Max(occurrence => occurrence.Quantification)
            );

            sum = new StandardEventQuantificationMethod(
                occurrences => occurrences
                .Sum(occurrence => occurrence.Quantification)
            );

            weightedMean = new StandardEventQuantificationMethod(ComputeWeightedMean);

            // Counts every occurrence, whatever its quantification.
            count = new StandardEventQuantificationMethod(
                occurrences => occurrences
                .Count()
            );
        }
    }
}
#pragma warning restore S2931 // Classes with "IDisposable" members should implement "IDisposable"
