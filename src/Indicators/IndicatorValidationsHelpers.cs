/*
 * Supplies a predicate that accepts non-null values of zero or more; zero passes and null fails.
 */
namespace FendaVia.Influx.Indicators;

using System;

public static class IndicatorValidationsHelpers
{
    public static Func<double?, bool> IsPositive()
    {
        return (double? value) =>
        {
            return value.HasValue && value.Value >= 0;
        };
    }
}
