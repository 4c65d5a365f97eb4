/*
 * Left-point rule: each segment adds its start value times its length in seconds, so 2.0 over 30 s
 * gives 60, and interpolation holds the previous value.
 */
using System;

using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    internal class RectangleIntegralComputer : IIntegralComputer
    {
        public double Compute(double previousValue, double nextValue, TimeSpan integrationPeriod)
		{
			return previousValue * integrationPeriod.TotalSeconds;
		}

		public double InterpolateAtTime(DataSample<double> previousSample, DataSample<double> nextSample, DateTime time)
		{
			if(time == nextSample.Time)
			{
				if(!nextSample.IsMissing)
					return nextSample.Value;
			}

			// A missing previous sample has no value to hold, so it throws.
			if(previousSample.IsMissing)
			{
				throw new NotSupportedException();
			}

			return previousSample.Value;
		}
	}
}
