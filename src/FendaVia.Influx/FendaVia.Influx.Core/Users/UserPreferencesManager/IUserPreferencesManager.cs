/*
 * Declares asynchronous access to the current user's preferences. It returns either the whole
 * IUserPreferences set or the ClientUnitConfiguration for one Quantity, and each call takes an
 * optional cancellation token.
 */
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using System.Threading;

namespace FendaVia.Influx.Users
{
    public interface IUserPreferencesManager
    {
        Task<IUserPreferences> GetCurrentUserPreferencesAsync(CancellationToken cancellationToken = default);

        Task<ClientUnitConfiguration> GetClientUnitConfigurationForQuantityAsync(Quantity quantity, CancellationToken cancellationToken = default);
    }
}
