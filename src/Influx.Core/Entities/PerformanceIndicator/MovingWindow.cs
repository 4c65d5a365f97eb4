/*
 * Decides whether rain samples reach a threshold inside any sliding window of length Duration
 * within the Hindcast period before a time. IsOverThreshold first sums all filtered samples as a
 * quick rejection, then sums the window ending at each sample. Validate requires Hindcast to be
 * longer than Duration.
 */
namespace FendaVia.Influx.Entities.PerformanceIndicator
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	using FendaVia.Em2s;
	using FendaVia.Em2s.Configuration;
	using FendaVia.Em2s.TimeSeries;

	[DataContract(Namespace = "http://schemas.acme.example/influx/1.0.0")]
	[LocalizableDisplayName(typeof(EntitiesResources), Name = "MovingWindow")]
	public class MovingWindow : IContextualValidatableObject
	{
		public MovingWindow()
		{
			// Defaults: a one-day lookback, a two-hour window and a threshold of 2.
			this.Hindcast = TimeSpan.FromDays(1);
			this.Duration = TimeSpan.FromHours(2);
			this.Threshold = 2;
		}

		[DataMember]
		[ConfigurationPersistable]
		[LocalizableDisplayName(typeof(EntitiesResources), Name = "Threshold")]
		public double Threshold { get; set; }

		[DataMember]
		[ConfigurationPersistable]
		[PositiveValue]
		[LocalizableDisplayName(typeof(EntitiesResources), Name = "Hindcast")]
		public TimeSpan Hindcast { get; set; }

		[DataMember]
		[ConfigurationPersistable]
		[PositiveValue]
		[LocalizableDisplayName(typeof(EntitiesResources), Name = "Duration")]
		public TimeSpan Duration { get; set; }

		public bool IsOverThreshold(IEnumerable<DataSample<double>> samples, DateTime time)
		{
			var startTime = time.Add(-this.Hindcast);
			var validSamples = samples.Where(e => e.IsValidAndNotMissing() && e.Time >= startTime);
			if(validSamples.Count() == 0)
			{
				return false;
			}

			var rainOnWindow = validSamples.Sum(e => e.Value);
			// When the whole filtered set sums below the threshold, this returns false without
			// scanning windows.
			if(rainOnWindow < this.Threshold)
			{
				return false;
			}

							foreach(var sample in validSamples)
			{
				// Each window is closed at both ends. With a 2 h Duration, samples of 1.0 at 10:00
				// and 1.2 at 11:30 give 2.2 for the window ending 11:30, so the result is true.
				var validWindow = validSamples.Where(d => d.Time >= (sample.Time - this.Duration) && d.Time <= sample.Time).ToList();
				if(validWindow.Count > 0)
				{
					var validSum = validWindow.Sum(d => d.Value);
					if(validSum >= this.Threshold)
					{
						return true;
					}
				}
			}

			return false;
		}

		public void Validate(IObjectValidationContext context)
		{
			// Equal lengths are also rejected, because Hindcast must be strictly greater.
			if(this.Hindcast.TotalSeconds <= this.Duration.TotalSeconds)
			{
				var message = string.Format(EntitiesResources.GreaterStepError, EntitiesResources.Hindcast, EntitiesResources.Duration);
				context.AddError(new ObjectValidationError(ObjectValidationErrorType.Error, message));
			}
		}
	}
}
