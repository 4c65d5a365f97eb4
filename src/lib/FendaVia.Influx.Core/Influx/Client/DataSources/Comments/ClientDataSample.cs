/*
 * Client-side base for a time-stamped sample. It stores a reference time, an offset in seconds
 * from that time, a validity state and an arrival time, and it derives the sample time from the
 * first two.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Client
{
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/client/1.0.0")]
	public abstract class ClientDataSample
	{
		protected ClientDataSample(IDataSample dataSample)
		{
			// Forecast samples keep the forecast run time and the distance to it; for example, a
			// run at 06:00 with a sample at 09:00 gives Offset 10800 and Time 09:00.
			if (dataSample is IForecastDataSample forecastSample)
			{
				this.ForecastTime = forecastSample.Forecast.Time;
				this.Offset = (dataSample.Time - this.ForecastTime).TotalSeconds;
				this.ArrivalTime = forecastSample.ArrivalTime;
			}
			else
			{
				this.ForecastTime = dataSample.Time;
				this.Offset = 0;
				this.ArrivalTime = dataSample.UpdatedTime;
			}

			// Missing is checked first, so a missing sample is reported as Missing even if IsValid
			// is true.
			if (dataSample.IsMissing)
			{
				this.Validity = ClientDataSampleValidity.Missing;
			}
			else if (dataSample.IsValid)
			{
				this.Validity = ClientDataSampleValidity.Valid;
			}
			else
			{
				this.Validity = ClientDataSampleValidity.Invalid;
			}
		}

		protected ClientDataSample(DateTime forecastTime, TimeSpan offset, ClientDataSampleValidity validity, DateTime arrivalTime)
		{
			this.ForecastTime = forecastTime;
			this.Offset = offset.TotalSeconds;
			this.Validity = validity;
			this.ArrivalTime = arrivalTime;
		}

		#region Properties

		[DataMember]
		public DateTime ForecastTime { get; private set; }

		[DataMember]
		public double Offset { get; private set; }

		[DataMember]
		public DateTime Time { get { return this.ForecastTime.AddSeconds(this.Offset); } }

		[DataMember]
		public ClientDataSampleValidity Validity { get; private set; }

		[DataMember]
		public DateTime ArrivalTime { get; private set; }

		#endregion
	}
}
