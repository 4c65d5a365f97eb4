using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx
{
	/// <summary>
	///   Extra configuration element for time series reports
	/// </summary>
	[DataContract(Namespace = Consts.DataContractNamespace)]
	public class ConfigurationReportTimeSeriesDataSet
	{
		/// <summary>
		///   Constructor
		/// </summary>
		public ConfigurationReportTimeSeriesDataSet()
		{
		}

		/// <summary>
		///   Time of the forecast
		/// </summary>
		[DataMember]
		public DateTime TimeOfForecast { get; set; }

		/// <summary>
		///   Amount of time the time series has to stop in the past
		/// </summary>
		[DataMember]
		public TimeSpan Hindcast { get; set; }

		/// <summary>
		///   Amount of time the time series has to stop in the future
		/// </summary>
		[DataMember]
		public TimeSpan Forecast { get; set; }
	}
}
