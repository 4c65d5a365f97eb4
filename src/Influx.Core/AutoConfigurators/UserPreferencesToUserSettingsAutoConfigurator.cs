/*
 * Moves stored user preferences records into the user settings service. For each record it
 * deserializes the stored configuration against the default unit configuration and builds culture,
 * purge strategy and display unit settings. It writes these settings for the record's login name
 * and then deletes the record.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Client;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.AutoConfigurators;

class UserPreferencesToUserSettingsAutoConfigurator : IConfigurationVersionAutoConfigurator
{
    public void Configure(IAutoConfigurationVersionContext context)
    {
        ILogger<UserPreferencesToUserSettingsAutoConfigurator> logger = context.GetService<ILogger<UserPreferencesToUserSettingsAutoConfigurator>>();

        IInfluxUserPreferencesRepository influxUserPreferencesRepository;

        try
        {
            // If the repository cannot be resolved, the migration is skipped with a warning
            // instead of failing.
            influxUserPreferencesRepository = context.GetService<IInfluxUserPreferencesRepository>();
        }
        catch (InvalidOperationException ex)
        {
            logger.LogWarning(ex, "Autoconfigurator not ran, this is probably due to maintenance mode.");

            return;
        }

        using IServiceScope serviceScope = context.GetService<System.IServiceProvider>().CreateScope();

        // Resolved from a scope created for this run; the scope is disposed when Configure
        // returns.
        Lordetro.Em2s.Application.Settings.IUserSettingsService userSettingsService =
            serviceScope.ServiceProvider.GetService<Lordetro.Em2s.Application.Settings.IUserSettingsService>();

        ClientUnitConfiguration[] units = ClientUnitConfiguration.GetDefaultConfigurationOfUnits(context.GetService<Execution.IExecutionEntityStore>());

        // ToList materializes the records first, so the deletions inside the loop do not run while
        // the repository's sequence is still being read. If the update throws, the delete for that
        // record is not reached and the record stays for a later run.
        foreach (InfluxUserPreferences influxUserPreferences in influxUserPreferencesRepository.GetInfluxUsersPreferences("UserPreferences").ToList())
        {
            // The units are needed to deserialize the stored unit choices. Below, the culture
            // falls back to en-US when no language is stored, and each unit becomes a pair of its
            // id and its display unit id.
            Users.UserPreferences userPreferences = Users.UserPreferences.Deserialize(influxUserPreferences.Configuration, units);

            //initialize user settings
            var userSettings = new Lordetro.Em2s.Application.Settings.UserSettings
            {
                ["em2s.culture"] = new Lordetro.Em2s.Application.Settings.CultureUserSettings() { LanguageCode = userPreferences.Lang ?? "en-US" },
                ["app.user.PURGE_STRATEGY"] = new Lordetro.Em2s.Application.Settings.UserSettings(),
                ["app.user.UNITS"] = new DisplayUnitsUserSettings() { Units = userPreferences.Units
                                                                                                .Select(unit => new DisplayUnitUserSettings(unit.Id, unit.DisplayUnit.Id))
                                                                                                .ToArray()}
            };

            //update user settings
            userSettingsService.UpdateUserSettings(influxUserPreferences.LoginName, userSettings);

            //delete user preferences
            influxUserPreferencesRepository.DeleteInfluxUserPreferences(influxUserPreferences.LoginName, "UserPreferences");
        }
    }
}
