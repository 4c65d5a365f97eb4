namespace FendaVia.Influx
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using FendaVia.Em2s;

	/// <summary>
	/// A period cut into consecutive intervals (the aggregation steps of a computation), in time order.
	/// </summary>
	public sealed class ComputePeriod
	{
		private ComputePeriod( InfluxPeriodInterval[] intervals, DateTime startTime, DateTime endTime )
		{
			this.Intervals = intervals;
			this.StartTime = startTime;
			this.EndTime = endTime;
		}

		public DateTime StartTime { get; }

		public DateTime EndTime { get; }

		/// <summary>
		/// Gets the intervals, consecutive and in time order.
		/// </summary>
		public InfluxPeriodInterval[] Intervals { get; }

		/// <summary>
		/// Cuts the period from <paramref name="startTime"/> to <paramref name="endTime"/> in steps of
		/// <paramref name="timeStep"/> from the start (the last interval ends at the end time).
		/// </summary>
		public static ComputePeriod Create( DateTime startTime, DateTime endTime, TimeSpan timeStep )
		{
			if ( timeStep <= TimeSpan.Zero )
			{
				throw new ArgumentOutOfRangeException( nameof( timeStep ), timeStep, "The time step must be positive." );
			}

			var intervals = new List<InfluxPeriodInterval>();
			for ( DateTime start = startTime; start < endTime; start += timeStep )
			{
				DateTime end = start + timeStep;
				intervals.Add( new InfluxPeriodInterval( start, end > endTime ? endTime : end ) );
			}

			return new ComputePeriod( intervals.ToArray(), startTime, endTime );
		}

		/// <summary>
		/// Cuts the period in whole calendar periods of <paramref name="periodSpan"/>, from the one holding
		/// <paramref name="startTime"/> to the one holding the end time.
		/// </summary>
		public static ComputePeriod CreateFullIntervals( DateTime startTime, DateTime endTime, InfluxPeriodSpan periodSpan )
		{
			var intervals = periodSpan.GetIntervals( startTime, endTime );
			if ( intervals.Length == 0 )
			{
				return new ComputePeriod( intervals, startTime, endTime );
			}

			return new ComputePeriod( intervals, intervals[ 0 ].StartTime, intervals[ intervals.Length - 1 ].EndTime );
		}

		/// <summary>
		/// Gets the calendar period matching a duration: whole days, hours, minutes, or else seconds.
		/// </summary>
		public static InfluxPeriodSpan GetComputePeriodUnitFromTimeSpan( TimeSpan timeSpan )
		{
			if ( timeSpan <= TimeSpan.Zero )
			{
				throw new ArgumentOutOfRangeException( nameof( timeSpan ), timeSpan, "The duration must be positive." );
			}

			if ( timeSpan.Ticks % TimeSpan.TicksPerDay == 0 )
			{
				return new InfluxPeriodSpan( ( int )( timeSpan.Ticks / TimeSpan.TicksPerDay ), InfluxPeriodSpanUnit.Days );
			}

			if ( timeSpan.Ticks % TimeSpan.TicksPerHour == 0 )
			{
				return new InfluxPeriodSpan( ( int )( timeSpan.Ticks / TimeSpan.TicksPerHour ), InfluxPeriodSpanUnit.Hours );
			}

			if ( timeSpan.Ticks % TimeSpan.TicksPerMinute == 0 )
			{
				return new InfluxPeriodSpan( ( int )( timeSpan.Ticks / TimeSpan.TicksPerMinute ), InfluxPeriodSpanUnit.Minutes );
			}

			return new InfluxPeriodSpan( Math.Max( 1, ( int )Math.Round( timeSpan.TotalSeconds ) ), InfluxPeriodSpanUnit.Seconds );
		}

		/// <summary>
		/// Converts a period expressed in local time into UTC with the time service's time zone.
		/// </summary>
		public ComputePeriod ToUniversalTime( ITimeService timeService )
		{
			if ( timeService == null )
			{
				throw new ArgumentNullException( nameof( timeService ) );
			}

			var intervals = this.Intervals
				.Select( i => new InfluxPeriodInterval( timeService.ConvertTimeToUtc( i.StartTime ), timeService.ConvertTimeToUtc( i.EndTime ) ) )
				.ToArray();
			return new ComputePeriod( intervals, timeService.ConvertTimeToUtc( this.StartTime ), timeService.ConvertTimeToUtc( this.EndTime ) );
		}
	}
}
