/*
 * Client copy of the comments attached at one timestamp, with each source comment converted to a
 * ClientDataSamplesComment in the same order.
 */
using System;
using System.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Client
{
	/// <summary>
	/// Classe ensemble de commentaire à une heure donnée.
	/// </summary>
	public class ClientDataSamplesCommentTime
	{
		public ClientDataSamplesCommentTime(DataSamplesCommentTime dataSamplesCommentTime)
		{
			this.Time = dataSamplesCommentTime.Time;
			// A null Comments collection makes Select throw.
			this.Comments = dataSamplesCommentTime.Comments.Select(c => new ClientDataSamplesComment(c)).ToArray();
		}

		#region Propriétés

		public DateTime Time { get; set; }

		public ClientDataSamplesComment[] Comments { get; set; }

		#endregion Propriétés
	}
}
