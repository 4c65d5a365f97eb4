using System;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client.DataSources;

namespace FendaVia.Influx.Client
{
	/// <summary>
	/// Both horizons default to zero when not set.
	/// </summary>
	public class WebDataMapLayerQuery : WebDataQuery
	{
		public WebDataMapLayerQuery()
		{
		    // Filters start as an empty array so they can be enumerated without a null check;
		    // Elements and Hierarchy still start null.
		    this.EntityTypesWithFilter = Array.Empty<EntityTypesWithFilter>();
		}

		#region Métadonnées

		/// <summary>
		/// Gets or sets observed horizon or period of element attributes history to be included in response.
		/// </summary>
		public TimeSpan ObservedHorizon { get; set; }

		/// <summary>
		/// Gets or sets observed horizon or future period of element attributes to be included in response.
		/// </summary>
		public TimeSpan ForecastHorizon { get; set; }

		/// <summary>
		/// Gets or sets the IDs of concerned elements.
		/// </summary>
		public string[] Elements { get; set; }

		public string Hierarchy { get; set; }

	    /// <summary>
	    /// Gets the filters to apply for specific entity types.
	    /// Used to limit the display of entities based on the data stored in time series (days of event for a construction site).
	    /// Apply only with planning filter.
	    /// </summary>
	    public EntityTypesWithFilter[] EntityTypesWithFilter { get; set; }

		#endregion
	}
}
