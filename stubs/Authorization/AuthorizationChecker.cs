// Stand-in for the Em2s platform's user management and authorization checker: users are kept in
// memory, one of them is the current user, and a permission is granted when a profile of the user
// on the node (or on the whole hierarchy) has been granted it.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Authorization
{
    /// <summary>A profile given to a user on a node of the hierarchy (Guid.Empty: everywhere).</summary>
    public partial class UserProfile
    {
        public UserProfile(string profileName, Guid nodeId)
        {
            ProfileName = profileName;
            NodeId = nodeId;
        }

        public string ProfileName { get; }

        public Guid NodeId { get; }
    }

    public partial class User
    {
        public User(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; }

        public bool IsAdministrator { get; set; }

        public List<string> Roles { get; } = new List<string>();

        public List<UserProfile> Profiles { get; set; } = new List<UserProfile>();
    }

    public partial interface IUserManagementService
    {
        Task<User> GetCurrentUserAsync();
    }

    /// <summary>Users in memory; the current user is the one set last (by default an administrator).</summary>
    public partial class UserManagementService : IUserManagementService
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, User> users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        private User currentUser;

        public UserManagementService()
        {
            var administrator = new User("admin") { IsAdministrator = true };
            administrator.Roles.Add(PlatformRoles.Administrator);
            administrator.Profiles.Add(new UserProfile(PlatformProfiles.SystemAdministrator, Guid.Empty));
            AddUser(administrator);
            currentUser = administrator;
        }

        public IReadOnlyList<User> Users
        {
            get { lock (sync) { return users.Values.ToList(); } }
        }

        public void AddUser(User user)
        {
            ArgumentNullException.ThrowIfNull(user);
            lock (sync)
            {
                users[user.UserName] = user;
            }
        }

        /// <summary>Makes the given user (added if unknown) the current one.</summary>
        public void SetCurrentUser(User user)
        {
            AddUser(user);
            lock (sync)
            {
                currentUser = user;
            }
        }

        public Task<User> GetCurrentUserAsync()
        {
            lock (sync)
            {
                return Task.FromResult(currentUser);
            }
        }
    }

    public partial interface IAuthorizationChecker
    {
        Task<bool> IsCurrentUserAdmin();

        Task<bool> HasRole(string role);

        Task<bool> IsGrantedAsync(HierarchicalPermission permission, SecurableHierarchyNode node);
    }

    public partial class AuthorizationChecker : IAuthorizationChecker
    {
        private readonly IUserManagementService userManagementService;
        private readonly PermissionRegistry registry;

        public AuthorizationChecker(IUserManagementService userManagementService)
            : this(userManagementService, PermissionRegistry.Shared)
        {
        }

        public AuthorizationChecker(IUserManagementService userManagementService, PermissionRegistry registry)
        {
            this.userManagementService = userManagementService;
            this.registry = registry;
        }

        public async Task<bool> IsCurrentUserAdmin()
        {
            User user = await userManagementService.GetCurrentUserAsync().ConfigureAwait(false);
            return user != null && user.IsAdministrator;
        }

        public async Task<bool> HasRole(string role)
        {
            User user = await userManagementService.GetCurrentUserAsync().ConfigureAwait(false);
            return user != null && user.Roles.Contains(role, StringComparer.OrdinalIgnoreCase);
        }

        public async Task<bool> IsGrantedAsync(HierarchicalPermission permission, SecurableHierarchyNode node)
        {
            User user = await userManagementService.GetCurrentUserAsync().ConfigureAwait(false);
            if (user == null)
            {
                return false;
            }
            if (user.IsAdministrator)
            {
                return true;
            }
            return (user.Profiles ?? new List<UserProfile>())
                .Where(profile => profile.NodeId == Guid.Empty || profile.NodeId == node.Id)
                .Any(profile => registry.IsGranted(profile.ProfileName, permission));
        }
    }

    public static class AuthorizationServiceCollectionExtensions
    {
        /// <summary>Registers the stand-in's user management and authorization checker (once).</summary>
        public static IServiceCollection AddEm2sAuthorization(this IServiceCollection services)
        {
            services.TryAddSingleton(PermissionRegistry.Shared);
            services.TryAddSingleton<UserManagementService>();
            services.TryAddSingleton<IUserManagementService>(sp => sp.GetRequiredService<UserManagementService>());
            services.TryAddSingleton<IAuthorizationChecker>(sp => new AuthorizationChecker(
                sp.GetRequiredService<IUserManagementService>(), sp.GetRequiredService<PermissionRegistry>()));
            return services;
        }
    }
}
