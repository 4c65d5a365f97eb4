/*
 * Holds the reference time of a data query and derives from it the query time and an optional
 * snapshot time.
 */
using System;
using FendaVia.Em2s;

namespace FendaVia.Influx.Client
{
	public class TimeContext
	{
		public TimeContext() 
		{
			Time = default;
			UseMostRecentValues = false;
		}

		public DateTime Time { set; get; }

		public bool FilterDataWithArrivalTime { set; get; }

		public bool UseMostRecentValues { set; get; }

		/// <summary>
		/// Recomputed on every read, so with UseMostRecentValues set, two reads can return
		/// different times.
		/// </summary>
		public DateTime QueryTime
		{
			get
			{
				if (UseMostRecentValues)
				{
					return DateTimeHelper.UtcNowInSeconds;
				}

				return DateTimeHelper.RoundToSeconds(Time.ToUniversalTime());
			}
		}

		public DateTime? SnapshotTime
		{
			get
			{
				if (!FilterDataWithArrivalTime)
				{
					return null;
				}
				
				return this.QueryTime;
			}
		}
	}
}
