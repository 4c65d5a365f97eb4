using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Users
{
    /// <summary>
    /// The preferences of the current user: the language of the current UI culture, and the units of the
    /// configuration (each quantity shown in its configured display unit).
    /// </summary>
    public class UDUserPreferencesManager : IUserPreferencesManager
    {
        private readonly IExecutionEntityStore entityStore;

        public UDUserPreferencesManager(IExecutionEntityStore entityStore)
        {
            this.entityStore = entityStore ?? throw new ArgumentNullException(nameof(entityStore));
        }

        public Task<IUserPreferences> GetCurrentUserPreferencesAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            IUserPreferences preferences = new UserPreferences(
                CultureInfo.CurrentUICulture.Name,
                ClientUnitConfiguration.GetDefaultConfigurationOfUnits(entityStore));
            return Task.FromResult(preferences);
        }

        public async Task<ClientUnitConfiguration> GetClientUnitConfigurationForQuantityAsync(Quantity quantity, CancellationToken cancellationToken = default)
        {
            if (quantity == null)
            {
                throw new ArgumentNullException(nameof(quantity));
            }

            var preferences = await GetCurrentUserPreferencesAsync(cancellationToken).ConfigureAwait(false);
            return preferences.Units.FirstOrDefault(u => u.Id == quantity.Id);
        }
    }
}
