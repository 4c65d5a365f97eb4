using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Influx.Client;
using Newtonsoft.Json.Linq;

namespace FendaVia.Influx.Users
{
    /// <summary>
    /// The preferences of a user: language, and display unit of each quantity.
    /// </summary>
    public class UserPreferences : IUserPreferences
    {
        public UserPreferences(string lang, ClientUnitConfiguration[] units)
        {
            Lang = lang;
            Units = units ?? Array.Empty<ClientUnitConfiguration>();
        }

        public string Lang { get; }

        public ClientUnitConfiguration[] Units { get; }

        /// <summary>
        /// Reads the preferences saved as JSON (<c>{ "lang": "fr-FR", "units": [ { "id": quantity id,
        /// "displayUnit": { "id": unit id } } ] }</c>, names in any case; <c>displayUnitId</c> is read too) over the
        /// <paramref name="units"/> configuration: the quantities keep their default display unit unless the saved
        /// preferences choose another of their units.
        /// </summary>
        public static UserPreferences Deserialize(string configuration, ClientUnitConfiguration[] units)
        {
            units ??= Array.Empty<ClientUnitConfiguration>();
            if (string.IsNullOrWhiteSpace(configuration))
            {
                return new UserPreferences(null, units);
            }

            var json = JObject.Parse(configuration);
            string lang = GetIgnoreCase(json, "lang")?.ToString();

            var displayUnitByQuantity = new Dictionary<Guid, Guid>();
            if (GetIgnoreCase(json, "units") is JArray savedUnits)
            {
                foreach (var saved in savedUnits.OfType<JObject>())
                {
                    var quantityId = ReadGuid(GetIgnoreCase(saved, "id") ?? GetIgnoreCase(saved, "quantityId"));
                    var displayUnitId = ReadGuid(GetIgnoreCase(saved, "displayUnitId"))
                                        ?? ReadGuid(GetIgnoreCase(GetIgnoreCase(saved, "displayUnit") as JObject, "id"));
                    if (quantityId.HasValue && displayUnitId.HasValue)
                    {
                        displayUnitByQuantity[quantityId.Value] = displayUnitId.Value;
                    }
                }
            }

            foreach (var unit in units)
            {
                if (displayUnitByQuantity.TryGetValue(unit.Id, out var displayUnitId))
                {
                    var displayUnit = unit.Units.FirstOrDefault(u => u.Id == displayUnitId);
                    if (displayUnit != null)
                    {
                        unit.DisplayUnit = displayUnit;
                    }
                }
            }

            return new UserPreferences(lang, units);
        }

        private static JToken GetIgnoreCase(JObject json, string name)
        {
            return json?.GetValue(name, StringComparison.OrdinalIgnoreCase);
        }

        private static Guid? ReadGuid(JToken token)
        {
            return token != null && Guid.TryParse(token.ToString(), out var id) ? id : (Guid?)null;
        }
    }
}
