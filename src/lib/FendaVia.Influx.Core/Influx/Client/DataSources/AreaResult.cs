using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.Client
{
	/// <summary>
	/// Area query result: per-entity samples plus the colour legend scale computed from them.
	/// </summary>
	public class AreaResult
	{
		public AreaResult(RasterImageScale scale, AreaSample[] dataSamples)
		{
			this.Data = dataSamples;
			Scale = scale;
		}
		
		#region Metadonnées

		public RasterImageScale Scale { get; set; }

		/// <summary>
		/// Gets or sets the data of the area result.
		/// </summary>
		public AreaSample[] Data { get; set; }

		#endregion
	}
}
