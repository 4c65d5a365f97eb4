using FendaVia.Em2s;
using System;

namespace FendaVia.Influx.Client
{
	/// <summary>
	///     Classe rassemblant les paramètres d'une requête basée sur un interval de temps.
	/// </summary>
	public class WebIntervalQuery : WebDataQuery
	{
		#region Constructeurs

		/// <summary>
		/// Create a new instance of the WebIntervalQuery class.
		/// </summary>
		public WebIntervalQuery()
		{
		}

		/// <summary>
		/// Create a new instance of the WebIntervalQuery class.
		/// </summary>
		public WebIntervalQuery(DateTime startTime, DateTime endTime)
		{
			// Times are stored as given, unrounded and unordered; TableTimeSeriesDataSource rounds
			// them to seconds when querying.
			this.EndTime = endTime;
			this.StartTime = startTime;
		}

		#endregion Constructeurs

		#region Métadonnées

		/// <summary>
		/// Gets or sets date and time of interval start.
		/// </summary>
		public DateTime StartTime { get; set; }

		/// <summary>
		/// Gets or sets date and time of interval end.
		/// </summary>
		public DateTime EndTime { get; set; }

		#endregion Métadonnées
	}
}
