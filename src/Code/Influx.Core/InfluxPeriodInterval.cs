/*
 * Holds a start and end time as an immutable value with equality, a string form, extension and UTC
 * conversion. Splitting is delegated to InfluxPeriodSpan. The constructor does not check that
 * start precedes end.
 */
namespace FendaVia.Influx
{
	using System;

	public struct InfluxPeriodInterval : IEquatable< InfluxPeriodInterval >
	{
		private readonly DateTime startTime;
		private readonly DateTime endTime;

		public InfluxPeriodInterval( DateTime startTime, DateTime endTime )
		{
			this.startTime = startTime;
			this.endTime = endTime;
		}

		public DateTime StartTime
		{
			get { return this.startTime; }
		}

		public DateTime EndTime
		{
			get { return this.endTime; }
		}

		public override bool Equals( object value )
		{
			if ( value is InfluxPeriodInterval )
			{
				var otherValue = ( InfluxPeriodInterval )value;
				// DateTime equality compares ticks only, so the same clock values with different
				// Kind are equal.
				return ( otherValue.startTime == this.startTime && otherValue.endTime == this.endTime );
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			// The tick sum is folded by XORing its high 32 bits into the low ones. Swapping start
			// and end gives the same hash.
			long hashCode = this.startTime.Ticks + this.endTime.Ticks;
			return ( int )hashCode ^ ( int )( hashCode >> 32 );
		}

		public bool Equals( InfluxPeriodInterval other )
		{
			return other.startTime == this.startTime && other.endTime == this.endTime;
		}

		public override string ToString()
		{
			return this.startTime.ToString() + " - " + this.endTime.ToString();
		}

		public InfluxPeriodInterval[] SplitInSubIntervals( InfluxPeriodSpan periodSpan )
		{
			return periodSpan.GetIntervals( this.StartTime, this.EndTime );
		}

		public InfluxPeriodInterval Extend(DateTime startTime, DateTime endTime)
		{
			// Returns the covering span. For example, 10:00–12:00 extended with 09:00–11:00 gives
			// 09:00–12:00.
			return new InfluxPeriodInterval( DateTimeExtensions.Min( this.startTime, startTime ), DateTimeExtensions.Max( this.endTime, endTime ) );
		}

		public InfluxPeriodInterval ToUniversalTime()
		{
			// DateTime.ToUniversalTime treats Unspecified values as local time and leaves Utc
			// values unchanged.
			return new InfluxPeriodInterval( startTime.ToUniversalTime(), endTime.ToUniversalTime() );
		}
	}
}
