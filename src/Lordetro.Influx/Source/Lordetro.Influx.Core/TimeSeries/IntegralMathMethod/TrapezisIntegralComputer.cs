/*
 * Trapezoidal rule: each segment adds the mean of its end values times its length in seconds, so
 * values 2 and 4 over 10 s give 30.
 */
using System;

using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    internal class TrapezisIntegralComputer : IIntegralComputer
    {
        public double Compute(double previousValue, double nextValue, TimeSpan integrationPeriod)
		{
			return ((previousValue + nextValue) / 2) * integrationPeriod.TotalSeconds;
		}

		public double InterpolateAtTime(DataSample<double> previousSample, DataSample<double> nextSample, DateTime time)
		{
			if(previousSample.IsMissing)
				throw new NotSupportedException();

			if(nextSample.IsMissing)
				return previousSample.Value;

			// Equal timestamps would make the division below divide by zero, so they throw
			// instead.
			if(nextSample.Time == previousSample.Time)
				throw new NotSupportedException($"Impossible to interpolate between two samples with the same timestep : {nextSample.Time}");

			double value = nextSample.Value - previousSample.Value;

			var totalPeriod = (nextSample.Time - previousSample.Time).TotalSeconds;
			var timeInPeriode = (time - previousSample.Time).TotalSeconds;

			// Linear interpolation: 2 at 0 s and 4 at 10 s give 2 + 5 * 0.2 = 3 at 5 s.
			return previousSample.Value + timeInPeriode * (value / totalPeriod);
		}
	}
}
