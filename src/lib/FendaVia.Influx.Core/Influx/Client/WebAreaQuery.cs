using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Client
{
	/// <summary>
	///     Classe rassemblant les paramètres d'une requête de type zone.
	/// </summary>	
	public class WebAreaQuery : WebIntervalQuery
	{
		#region Constructeurs

		/// <summary>
		/// Create a new instance of the WebAreaQuery class.
		/// </summary>
		public WebAreaQuery()
		{
		}

		#endregion Constructeurs

		#region Métadonnées

		/// <summary>
		/// Gets or set the sector IDs
		/// </summary>
		public string[] AreasIds { get; set; }

		/// <summary>
		/// Gets or sets the view model parent ID.
		/// </summary>
		public string ParentId { get; set; }

		#endregion Métadonnées
	}
}
