/*
 * Exposes a user's language string and unit configurations as read-only properties.
 */
using FendaVia.Influx.Client;

namespace FendaVia.Influx.Users
{
    public interface IUserPreferences
    {
        string Lang { get; }
        ClientUnitConfiguration[] Units { get; }
    }
}
