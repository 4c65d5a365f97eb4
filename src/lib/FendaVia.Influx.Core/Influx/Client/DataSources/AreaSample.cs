using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
	/// <summary>
	/// Samples of one entity keyed by its Guid; the array is stored by reference as given.
	/// </summary>
	public class AreaSample
	{
		public AreaSample(Guid entityId, ClientDoubleDataSample[] samples)
		{
			Id = entityId;
			Samples = samples;
		}

		#region Properties

		/// <summary>
		/// Gets the entityID.
		/// </summary>
		public Guid Id { get;  set; }

		/// <summary>
		/// Gets the value samples.
		/// </summary>
		public ClientDoubleDataSample[] Samples { get; set; }

		#endregion
	}
}
