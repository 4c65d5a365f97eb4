using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
	/// <summary>
	/// Classe représentant un commentaire associé à une donnée. Le commentaire associé peut également être d'erreur (dans
	/// ce cas la donnée est invalidée), ou d'information (sans impact sur la validité de la donnée).
	/// </summary>
	public class ClientDataSamplesComment
	{
		/// <summary>
		/// Leaves both InvalidationReason and Comment null.
		/// </summary>
		public ClientDataSamplesComment()
		{
		}

		/// <summary>
		/// Always creates an empty ClientDataInvalidationReason, with Id and Text null, and copies
		/// only the message text.
		/// </summary>
		public ClientDataSamplesComment(DataSamplesComment comment)
		{
			this.InvalidationReason = new ClientDataInvalidationReason();
			this.Comment = comment.Message;
		}

		#region Propriétés

		/// <summary>
		/// Obtient ou définit la cause d'invalidation de la donnée associée au commentaire.
		/// Cette propriété renseigne également sur le type de commentaire :
		/// Si Comment est non null : le commentaire est d'information.
		/// Si Comment est non null et InvalidationReason est non null : le commentaire est d'erreur.
		/// </summary>
		public ClientDataInvalidationReason InvalidationReason { get; set; }

		/// <summary>
		/// Obtient ou définit le texte du commentaire.
		/// </summary>
		public string Comment { get; set; }

		#endregion Propriétés
	}
}
