/*
 * Extension helpers that build or convert a NumericalExtrema range; when there is nothing to
 * compute, they return the given extrema unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;

namespace FendaVia.Influx;

public static class NumericalExtremaExtensions
{
	public static NumericalExtrema ScaleToDisplayUnit(this NumericalExtrema extrema, Quantity quantity)
	{
		if (!extrema.isValid() || quantity == null)
		{
			return extrema;
		}

		// Both bounds are read with .Value only after isValid passes and a Quantity is given.
		double? min = quantity.ScaleToDisplayUnit(extrema.Minimum.Value);
		double? max = quantity.ScaleToDisplayUnit(extrema.Maximum.Value);
		return NumericalExtrema.Create(min, max);
	}


	public static NumericalExtrema FromValues(this NumericalExtrema extrema, IEnumerable<double> values)
		=> extrema.FromValues(values.Select(v => (double?)v));

	public static NumericalExtrema FromValues(this NumericalExtrema extrema, IEnumerable<double?> values)
	{
		if (!values.Any(v => v.HasValue))
		{
			return extrema;
		}

		var nonNullValues = values.Where(v => v.HasValue);
		double? min = null;
		double? max = null;
		if (values.Any((double? v) => v.HasValue))
		{
			min = nonNullValues.Min((double? v) => v.Value);
			max = nonNullValues.Max((double? v) => v.Value);
			double? num = max - min;
			var d = 0;
			// A span of zero or less means all non-null values are equal, so the range is widened
			// by one unit: values 5 and 5 give minimum 5 and maximum 6.
			if (num <= d)
			{
				num = min;
				d = 1;
				max = num + d;
			}
		}

		return NumericalExtrema.Create(min, max);
	}
}
