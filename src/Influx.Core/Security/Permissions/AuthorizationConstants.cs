/*
 * Holds the module name string used as an authorization constant.
 */
namespace FendaVia.Influx.Security.Permissions
{
    public static class AuthorizationConstants
    {
        public const string InfluxCoreModule = "InfluxCoreModule";
    }
}
