using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Events
{
    /// <summary>
    /// Computations over <see cref="IWeightedValue{TValue}"/> sequences.
    /// </summary>
    public static class WeightedValueExtensions
    {
        /// <summary>
        /// Returns the mean of the values, each weighted by its weight (the plain mean when all weights are zero).
        /// </summary>
        public static double WeightedAverage(this IEnumerable<IWeightedValue<double>> values)
        {
            var list = values.ToList();
            if (list.Count == 0)
            {
                return 0;
            }

            double totalWeight = list.Sum(v => v.Weight);
            if (totalWeight == 0)
            {
                return list.Average(v => v.Value);
            }

            return list.Sum(v => v.Value * v.Weight) / totalWeight;
        }
    }
}
