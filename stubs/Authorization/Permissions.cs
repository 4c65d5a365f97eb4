// Stand-in for the Em2s platform's permissions, profiles and roles (Lordetro.Em2s.Application.Authorization).
namespace Lordetro.Em2s.Application.Authorization
{
    /// <summary>A permission that is granted on a node of the hierarchy (and what lies below it).</summary>
    public partial class HierarchicalPermission : IEquatable<HierarchicalPermission>
    {
        public HierarchicalPermission(string name)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            Name = name;
        }

        public string Name { get; }

        public bool Equals(HierarchicalPermission other) =>
            other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as HierarchicalPermission);

        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Name);

        public override string ToString() => Name;
    }

    /// <summary>A node of the hierarchy that permissions are checked against.</summary>
    public readonly partial struct SecurableHierarchyNode
    {
        public SecurableHierarchyNode(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public static implicit operator SecurableHierarchyNode(Guid id) => new SecurableHierarchyNode(id);
    }

    /// <summary>The permissions the platform declares.</summary>
    public static partial class PlatformHierarchicalPermissions
    {
        public static readonly HierarchicalPermission WorkspaceAccess = new HierarchicalPermission("Platform.WorkspaceAccess");
        public static readonly HierarchicalPermission ViewData = new HierarchicalPermission("Platform.ViewData");
        public static readonly HierarchicalPermission DataValidation = new HierarchicalPermission("Platform.DataValidation");
        public static readonly HierarchicalPermission TimeSeriesManualDataEntry = new HierarchicalPermission("Platform.TimeSeriesManualDataEntry");
    }

    /// <summary>The profiles the platform declares.</summary>
    public static partial class PlatformProfiles
    {
        public const string DefaultProfile = "DefaultProfile";
        public const string SystemAdministrator = "SystemAdministrator";
        public const string Configurator = "Configurator";
    }

    /// <summary>The roles the platform knows.</summary>
    public static partial class PlatformRoles
    {
        public const string Administrator = "Administrator";
        public const string Supervisor = "Supervisor";
        public const string GestionnaireAquadvancedEnergieEau = "GestionnaireAquadvancedEnergieEau";
    }
}
