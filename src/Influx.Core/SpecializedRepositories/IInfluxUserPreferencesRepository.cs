using System.Collections.Generic;

// ReSharper disable once CheckNamespace

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    ///     Interface to access the Influx user' preferences SQL data
    /// </summary>
    public interface IInfluxUserPreferencesRepository
    {
        /// <summary>
        ///     Gets the influx user preferences.
        /// </summary>
        /// <param name="loginName">Name of the login.</param>
        /// <param name="setting">The setting type name.</param>
        InfluxUserPreferences GetInfluxUserPreferences(string loginName, string setting);

        /// <summary>
        ///     Gets all users' preferences for a given usage
        /// </summary>
        /// <param name="setting">The setting type name.</param>
        IEnumerable<InfluxUserPreferences> GetInfluxUsersPreferences(string setting);

        /// <summary>
        ///     Saves the influx user preferences.
        /// </summary>
        void SaveInfluxUserPreferences(InfluxUserPreferences preferences);

        /// <summary>
        ///     Deletes the influx user preferences.
        /// </summary>
        void DeleteInfluxUserPreferences(string loginName, string setting);
    }
}
