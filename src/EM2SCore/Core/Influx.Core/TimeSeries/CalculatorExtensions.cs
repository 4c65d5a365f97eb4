/*
 * Fluent helper that appends a named argument bound to a scalar time series to a calculator's
 * inputs and returns the calculator so further inputs can be chained.
 */
using FendaVia.Em2s.ComputeMethods.Calculator;
using FendaVia.Em2s.TimeSeries;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.TimeSeries
{
	public static class CalculatorExtensions
	{
		public static InstantMathematicalExpressionCalculator AddInput(this InstantMathematicalExpressionCalculator method, string argumentName, ScalarTimeSeries timeSeries)
		{
			Collection<InstantCalculatorInput> collection = method.Inputs;
			collection.Add(new InstantCalculatorInput() { Argument = argumentName, Input = timeSeries });
			return method;
		}
	}
}
