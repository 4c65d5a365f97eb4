/*
 * Builds the current user's preferences from their stored settings. GetCurrentUserPreferencesAsync
 * starts from the entity store's default unit configurations, overrides the display units that the
 * units setting chooses, and then picks the language. GetClientUnitConfigurationForQuantityAsync
 * rebuilds these preferences on every call and returns the entry for one quantity.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Settings;

namespace FendaVia.Influx.Users
{
    /// <summary>
    /// The preferences of the current user, read from the user's settings: the language of the culture setting
    /// (<c>em2s.culture</c>; the current UI culture when none), and the units of the configuration, each quantity shown
    /// in the display unit the units setting (<c>app.user.UNITS</c>) chooses for it, else in its configured one.
    /// </summary>
    public class UDUserPreferencesManager : IUserPreferencesManager
    {
        private const string CultureSettingKey = "em2s.culture";
        private const string UnitsSettingKey = "app.user.UNITS";

        private readonly IExecutionEntityStore entityStore;
        private readonly IUserManagementService userManagementService;
        private readonly IUserSettingsService userSettingsService;

        public UDUserPreferencesManager(IExecutionEntityStore entityStore, IUserManagementService userManagementService, IUserSettingsService userSettingsService)
        {
            this.entityStore = entityStore ?? throw new ArgumentNullException(nameof(entityStore));
            this.userManagementService = userManagementService ?? throw new ArgumentNullException(nameof(userManagementService));
            this.userSettingsService = userSettingsService ?? throw new ArgumentNullException(nameof(userSettingsService));
        }

        public async Task<IUserPreferences> GetCurrentUserPreferencesAsync(CancellationToken cancellationToken = default)
        {
            // Cancellation is checked only here, before any lookup; the token is not passed on to
            // the services.
            cancellationToken.ThrowIfCancellationRequested();
            User user = await userManagementService.GetCurrentUserAsync().ConfigureAwait(false);
            // When there is no current user, a null name is passed to the settings service.
            UserSettings settings = userSettingsService.GetUserSettings(user?.UserName);

            ClientUnitConfiguration[] units = ClientUnitConfiguration.GetDefaultConfigurationOfUnits(entityStore);
            if (settings.TryGetValue(UnitsSettingKey, out object unitsSetting) && unitsSetting is DisplayUnitsUserSettings displayUnits)
            {
                foreach (ClientUnitConfiguration unit in units)
                {
                    // When the setting gives no display unit for a quantity, that quantity keeps
                    // its default display unit.
                    unit.DisplayUnit = displayUnits.GetDisplayUnit(unit) ?? unit.DisplayUnit;
                }
            }

            // A culture setting of another type, or one with a blank language code, falls back to
            // the name of the current UI culture, for example "fr-FR".
            string lang = settings.TryGetValue(CultureSettingKey, out object cultureSetting) && cultureSetting is CultureUserSettings culture
                          && !string.IsNullOrWhiteSpace(culture.LanguageCode)
                ? culture.LanguageCode
                : CultureInfo.CurrentUICulture.Name;
            return new UserPreferences(lang, units);
        }

        public async Task<ClientUnitConfiguration> GetClientUnitConfigurationForQuantityAsync(Quantity quantity, CancellationToken cancellationToken = default)
        {
            // A null quantity throws at once, before the user and the settings are read.
            if (quantity == null)
            {
                throw new ArgumentNullException(nameof(quantity));
            }

            var preferences = await GetCurrentUserPreferencesAsync(cancellationToken).ConfigureAwait(false);
            // Configurations are matched on the quantity's Id. When none matches, the result is
            // null, which the formatting converter treats as having no user unit.
            return preferences.Units.FirstOrDefault(u => u.Id == quantity.Id);
        }
    }
}
