namespace FendaVia.Influx.Client
{
	/// <summary>
	/// Row identity plus an optional highlight flag; both start null.
	/// </summary>
	public class DataTableRow
	{
		#region Public Properties

		public string Id { get; set; }

		/// <summary>
		/// Should the row be highlited?
		/// </summary>
		public bool? IsHighlited { get; set; }

		#endregion
	}
}
