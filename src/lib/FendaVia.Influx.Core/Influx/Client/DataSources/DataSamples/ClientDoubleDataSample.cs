/*
 * Numeric client sample that adds a formatted double value to the shared time, offset and validity
 * data; the three constructors differ only in where that value comes from.
 */
using System;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Client
{
	/// <summary>
	/// Classe échantillon de valeur numérique
	/// </summary>
	[DataContract(Namespace = "http://schemas.fendavia.com/influx/client/1.0.0")]
	public class ClientDoubleDataSample : ClientDataSample
	{
		#region Constructeurs

		public ClientDoubleDataSample(FormattedDataSample<double> dataSample)
			: base(dataSample)
		{
			this.Value = new ClientFormattedDoubleValue(dataSample);
		}

		public ClientDoubleDataSample(DataSample<double> dataSample, FendaVia.Em2s.Quantity quantity)
			: base(dataSample)
		{
			// A missing sample gets an empty value instead of having its Value formatted;
			// otherwise the raw double is formatted with the given quantity.
			this.Value = dataSample.IsMissing ? ClientFormattedDoubleValue.CreateEmpty() : ClientFormattedDoubleValue.Create(dataSample.Value, quantity);
		}

		public ClientDoubleDataSample(DateTime time, TimeSpan offset, ClientFormattedDoubleValue value, ClientDataSampleValidity validity, DateTime arrivalTime)
			: base(time, offset, validity, arrivalTime)
		{
			this.Value = value;
		}

		#endregion

		#region Propriétés

		[DataMember]
		public ClientFormattedDoubleValue Value { get; set; }

		#endregion
	}
}
