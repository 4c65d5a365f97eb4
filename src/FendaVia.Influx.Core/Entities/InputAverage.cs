/*
 * Carries one averaging window: the constructor sets its duration, its ratio and its validity flag
 * (false unless given), while Value starts at zero and is assigned later.
 */
using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities
{
	public class InputAverage
	{
		public InputAverage(TimeSpan timespan, double ratio, bool isValid = false)
		{
			this.Duration = timespan;
			this.Ratio = ratio;
			this.IsValid = isValid;
		}

		public TimeSpan Duration { get; set; }

		public double Value { get; set; }

		public double Ratio { get; set; }

		public bool IsValid { get; set; }
	}
}
