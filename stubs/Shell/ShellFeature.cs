// Stand-in for the Em2s platform's shell feature (Lordetro.Em2s.Application.Shell): search, menus and
// user settings a module configures go into the service collection.
using FendaVia.Em2s.Runtime;
using Lordetro.Em2s.Application.Menu;
using Lordetro.Em2s.Application.Search;
using Lordetro.Em2s.Application.Settings;
using Lordetro.Em2s.Application.UserSettings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Shell
{
    public partial class Em2sShellFeatureOptions
    {
        public Em2sShellFeatureOptions(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public Em2sShellFeatureOptions ConfigureSearch(Action<Em2sSearchFeatureOptions> configure)
        {
            configure?.Invoke(new Em2sSearchFeatureOptions(Services));
            return this;
        }

        public Em2sShellFeatureOptions ConfigureMenus(Action<Em2sMenusFeatureOptions> configure)
        {
            configure?.Invoke(new Em2sMenusFeatureOptions(Services));
            return this;
        }

        public Em2sShellFeatureOptions ConfigureUserSettings(Action<Em2sUserSettingsFeatureOptions> configure)
        {
            configure?.Invoke(new Em2sUserSettingsFeatureOptions(Services));
            return this;
        }
    }

    public static class ShellFeatureExtensions
    {
        public static Em2sFeatures Shell(this Em2sFeatures features, Action<Em2sShellFeatureOptions> configure)
        {
            ArgumentNullException.ThrowIfNull(features);
            features.Services.AddEm2sShell();
            configure?.Invoke(new Em2sShellFeatureOptions(features.Services));
            return features;
        }

        /// <summary>Registers the shell's services (menus, search sources, user settings), once.</summary>
        public static IServiceCollection AddEm2sShell(this IServiceCollection services)
        {
            services.TryAddSingleton<IMenuService, MenuService>();
            services.TryAddSingleton<SearchSourceProvider>();
            services.TryAddSingleton<UserSettingsService>();
            services.TryAddSingleton<IUserSettingsService>(sp => sp.GetRequiredService<UserSettingsService>());
            return services;
        }
    }
}
