// Stand-in for the Em2s platform's authorization configuration: records the permissions and
// profiles a module declares.
namespace Lordetro.Em2s.Application.Authorization
{
    public partial interface IAuthorizationConfigurationContext
    {
    }

    public partial class AuthorizationConfigurationContext : IAuthorizationConfigurationContext
    {
    }
}
