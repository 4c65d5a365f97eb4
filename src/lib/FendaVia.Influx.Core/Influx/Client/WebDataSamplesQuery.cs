using FendaVia.Em2s;
using System;

namespace FendaVia.Influx.Client
{
	/// <summary>
	///     Classe rassemblant les paramètres d'une requête de type ClientDataSamplesQuery.
	/// </summary>	
	public class WebDataSamplesQuery : WebIntervalQuery
	{
		#region Constructeurs

		/// <summary>
		/// Create a new instance of the WebDataSamplesQuery class.
		/// </summary>
		public WebDataSamplesQuery() { }

		/// <summary>
		/// Create a new instance of the WebDataSamplesQuery class.
		/// </summary>
		public WebDataSamplesQuery(DateTime startTime, DateTime endTime) : base(startTime, endTime) { }

		#endregion Constructeurs

		#region Métadonnées

		/// <summary>
		/// Gets or sets value indicating whether disable the data simplification.
		/// </summary>
		public bool DisableDataSimplification { get; set; }

		#endregion Métadonnées
	}
}
