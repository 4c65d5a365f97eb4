// Stand-in for the Em2s platform's authorization configuration: records the permissions and
// profiles a module declares, and the permissions granted to each profile.
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization
{
    public partial interface IAuthorizationConfigurationContext
    {
        void RegisterPermission(HierarchicalPermission permission);

        void AddProfile(string profileName, LocalizableString displayName, IEnumerable<HierarchicalPermission> permissions);

        void GrantPermissionsForProfile(string profileName, params HierarchicalPermission[] permissions);
    }

    public partial class AuthorizationConfigurationContext : IAuthorizationConfigurationContext
    {
        public AuthorizationConfigurationContext()
            : this(PermissionRegistry.Shared)
        {
        }

        public AuthorizationConfigurationContext(PermissionRegistry registry)
        {
            Registry = registry ?? throw new ArgumentNullException(nameof(registry));
        }

        /// <summary>Where the declarations are recorded (read by the authorization checker).</summary>
        public PermissionRegistry Registry { get; }

        public void RegisterPermission(HierarchicalPermission permission)
        {
            ArgumentNullException.ThrowIfNull(permission);
            Registry.AddPermission(permission);
        }

        public void AddProfile(string profileName, LocalizableString displayName, IEnumerable<HierarchicalPermission> permissions)
        {
            ArgumentException.ThrowIfNullOrEmpty(profileName);
            ProfileDefinition profile = Registry.GetOrAddProfile(profileName);
            profile.DisplayName = displayName;
            Registry.Grant(profileName, permissions ?? Enumerable.Empty<HierarchicalPermission>());
        }

        public void GrantPermissionsForProfile(string profileName, params HierarchicalPermission[] permissions)
        {
            ArgumentException.ThrowIfNullOrEmpty(profileName);
            Registry.Grant(profileName, permissions ?? Array.Empty<HierarchicalPermission>());
        }
    }

    /// <summary>A profile declared by a module or the platform.</summary>
    public partial class ProfileDefinition
    {
        public ProfileDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public LocalizableString DisplayName { get; set; }

        public HashSet<string> Permissions { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>The permissions and profiles declared in the authorization configuration, with the
    /// permissions granted to each profile.</summary>
    public partial class PermissionRegistry
    {
        private readonly object sync = new object();
        private readonly Dictionary<string, HierarchicalPermission> permissions = new Dictionary<string, HierarchicalPermission>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ProfileDefinition> profiles = new Dictionary<string, ProfileDefinition>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The registry used by a configuration context created without one.</summary>
        public static PermissionRegistry Shared { get; } = new PermissionRegistry();

        public IReadOnlyList<HierarchicalPermission> Permissions
        {
            get { lock (sync) { return permissions.Values.ToList(); } }
        }

        public IReadOnlyList<ProfileDefinition> Profiles
        {
            get { lock (sync) { return profiles.Values.ToList(); } }
        }

        public void AddPermission(HierarchicalPermission permission)
        {
            lock (sync)
            {
                permissions[permission.Name] = permission;
            }
        }

        public ProfileDefinition GetOrAddProfile(string profileName)
        {
            lock (sync)
            {
                if (!profiles.TryGetValue(profileName, out ProfileDefinition profile))
                {
                    profile = new ProfileDefinition(profileName);
                    profiles.Add(profileName, profile);
                }
                return profile;
            }
        }

        public ProfileDefinition GetProfile(string profileName)
        {
            lock (sync)
            {
                return profileName != null && profiles.TryGetValue(profileName, out ProfileDefinition profile) ? profile : null;
            }
        }

        public void Grant(string profileName, IEnumerable<HierarchicalPermission> granted)
        {
            ProfileDefinition profile = GetOrAddProfile(profileName);
            lock (sync)
            {
                foreach (HierarchicalPermission permission in granted.Where(p => p != null))
                {
                    permissions.TryAdd(permission.Name, permission);
                    profile.Permissions.Add(permission.Name);
                }
            }
        }

        public bool IsGranted(string profileName, HierarchicalPermission permission)
        {
            lock (sync)
            {
                return profileName != null && permission != null
                    && profiles.TryGetValue(profileName, out ProfileDefinition profile)
                    && profile.Permissions.Contains(permission.Name);
            }
        }
    }
}
