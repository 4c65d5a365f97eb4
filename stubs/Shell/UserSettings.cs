// Stand-in for the Em2s platform's user settings (Lordetro.Em2s.Application.Settings and
// Lordetro.Em2s.Application.UserSettings): each user's settings are kept in memory by key, and the
// setting categories modules register are recorded.
using FendaVia.Em2s;
using Microsoft.Extensions.DependencyInjection;

namespace Lordetro.Em2s.Application.Settings
{
    /// <summary>The settings of one user (or a group of them), by key.</summary>
    public partial class UserSettings : Dictionary<string, object>
    {
        public UserSettings()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    public partial class CultureUserSettings
    {
        public string LanguageCode { get; set; }
    }

    public partial interface IUserSettingsService
    {
        void UpdateUserSettings(string userName, UserSettings userSettings);

        UserSettings GetUserSettings(string userName);
    }

    public partial class UserSettingsService : IUserSettingsService
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, UserSettings> settingsByUser = new Dictionary<string, UserSettings>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Sets the given keys of the user's settings (other keys are kept).</summary>
        public void UpdateUserSettings(string userName, UserSettings userSettings)
        {
            ArgumentException.ThrowIfNullOrEmpty(userName);
            ArgumentNullException.ThrowIfNull(userSettings);
            lock (sync)
            {
                if (!settingsByUser.TryGetValue(userName, out UserSettings current))
                {
                    current = new UserSettings();
                    settingsByUser.Add(userName, current);
                }
                foreach (KeyValuePair<string, object> setting in userSettings)
                {
                    current[setting.Key] = setting.Value;
                }
            }
        }

        /// <summary>A copy of the user's settings (empty when none were saved).</summary>
        public UserSettings GetUserSettings(string userName)
        {
            var copy = new UserSettings();
            lock (sync)
            {
                if (userName != null && settingsByUser.TryGetValue(userName, out UserSettings current))
                {
                    foreach (KeyValuePair<string, object> setting in current)
                    {
                        copy[setting.Key] = setting.Value;
                    }
                }
            }
            return copy;
        }
    }
}

namespace Lordetro.Em2s.Application.UserSettings
{
    /// <summary>A category (page) of the user settings dialog.</summary>
    public partial class UserSettingCategory
    {
        public string Id { get; set; }

        public LocalizableString Title { get; set; }

        public LocalizableString Description { get; set; }

        public LocalizableString IconCssClassName { get; set; }
    }

    public partial class Em2sUserSettingsFeatureOptions
    {
        public Em2sUserSettingsFeatureOptions(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public Em2sUserSettingsFeatureOptions RegisterUserSettingCategory(UserSettingCategory category)
        {
            ArgumentNullException.ThrowIfNull(category);
            Services.AddSingleton(category);
            return this;
        }
    }
}
