using System;
using System.Linq;
using FendaVia.Influx.Client;

namespace FendaVia.Influx
{
	/// <summary>
	///   Settings for client display unit conversion
	/// </summary>
	public class DisplayUnitsUserSettings 
	{
		/// <summary>
		/// Return the selected display unit among the ClientUnitConfiguration units
		/// </summary>
		public ClientUnit GetDisplayUnit(ClientUnitConfiguration clientUnitConfiguration)
		{
			// The configuration's Id is matched against QuantityId. If several selections name the
			// same quantity, the first one wins.
			var displayUnit = this.Units
				.FirstOrDefault(unit=> unit.QuantityId == clientUnitConfiguration.Id);
			// No unit has been selected for this quantity.
			if (displayUnit == null)
				return null;

			// Also null when the selected unit is not among the configuration's units. Throws if
			// two units share the id.
			return clientUnitConfiguration.Units.SingleOrDefault(unit => unit.Id == displayUnit.DisplayUnitId);
		}

		/// <summary>
		///   Selected units
		/// </summary>
		public DisplayUnitUserSettings[] Units { get; init; } = Array.Empty<DisplayUnitUserSettings>();
	}

	/// <summary>
	///   Selected unit user settings
	/// </summary>
	public class DisplayUnitUserSettings
	{
		/// <summary>
		///   Constructor
		/// </summary>
		public DisplayUnitUserSettings(Guid quantityId, Guid displayUnitId)
		{
			this.QuantityId = quantityId;
			this.DisplayUnitId = displayUnitId;
		}

		/// <summary>
		///   Id of quantity
		/// </summary>
		public Guid QuantityId { get; init; }

		/// <summary>
		///   Id of display unit
		/// </summary>
		public Guid DisplayUnitId { get; init; }
	}
}
