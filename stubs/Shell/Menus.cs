// Stand-in for the Em2s platform's menus (Lordetro.Em2s.Application.Web.API.Abstractions.Menu and
// Lordetro.Em2s.Application.Menu): menu providers registered by modules build their items, and the
// menu service gathers them and keeps those the current user may see.
using FendaVia.Em2s;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.Web.API.Abstractions.Menu;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lordetro.Em2s.Application.Web.API.Abstractions.Menu
{
    /// <summary>Where a menu item is shown.</summary>
    public enum MenuCategory
    {
        Left,
        TopLeft,
    }

    /// <summary>What a menu provider is given when it builds its items.</summary>
    public partial class MenuItemBuildContext
    {
        public MenuItemBuildContext(System.IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        public System.IServiceProvider ServiceProvider { get; }
    }

    public abstract partial class MenuItemBase
    {
        /// <summary>Id of the platform's workspace menu, parent of the items put under it.</summary>
        public const string WorkspaceMenuId = "em2s.workspace";

        /// <summary>Id of the platform's administration menu, parent of the items put under it.</summary>
        public const string AdministrationMenuId = "em2s.administration";

        protected MenuItemBase(LocalizableString title, MenuCategory category)
        {
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Category = category;
        }

        public LocalizableString Title { get; }

        public MenuCategory Category { get; }

        public int Order { get; set; }

        public string IconCssClass { get; set; }

        /// <summary>Id of the parent menu, null for a top item.</summary>
        public string ParentId { get; set; }

        /// <summary>The user must have one of these roles (none: no role needed).</summary>
        public List<string> Roles { get; } = new List<string>();

        /// <summary>The user must have one of these permissions (none: no permission needed).</summary>
        public List<HierarchicalPermission> Permissions { get; } = new List<HierarchicalPermission>();
    }

    /// <summary>A menu item that opens a route of the web application.</summary>
    public partial class MenuItemRouterLink : MenuItemBase
    {
        protected MenuItemRouterLink(LocalizableString title, MenuCategory category)
            : base(title, category)
        {
        }

        public string RouterLink { get; private set; }

        public static MenuItemRouterLink Create(LocalizableString title, MenuItemBuildContext context, MenuCategory category)
        {
            ArgumentNullException.ThrowIfNull(context);
            return new MenuItemRouterLink(title, category);
        }

        public MenuItemRouterLink WithRouterLink(string routerLink)
        {
            RouterLink = routerLink;
            return this;
        }

        public MenuItemRouterLink WithIconCssClass(string iconCssClass)
        {
            IconCssClass = iconCssClass;
            return this;
        }

        public MenuItemRouterLink WithOrder(int order)
        {
            Order = order;
            return this;
        }

        public MenuItemRouterLink WithRoles(params string[] roles)
        {
            Roles.AddRange(roles ?? Array.Empty<string>());
            return this;
        }

        public MenuItemRouterLink WithProfilesPermissions(params HierarchicalPermission[] permissions)
        {
            Permissions.AddRange(permissions ?? Array.Empty<HierarchicalPermission>());
            return this;
        }

        public MenuItemRouterLink AsChildOfWorkspace()
        {
            ParentId = WorkspaceMenuId;
            return this;
        }

        public MenuItemRouterLink AsChildOfAdministration()
        {
            ParentId = AdministrationMenuId;
            return this;
        }
    }

    /// <summary>Base of the menu providers that modules register.</summary>
    public abstract partial class MenuProvider
    {
        protected MenuProvider(System.IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        protected System.IServiceProvider ServiceProvider { get; }

        public Task<IReadOnlyList<MenuItemBase>> BuildMenuItemsAsync(MenuItemBuildContext context) => GetMenuItemsAsync(context);

        protected abstract Task<IReadOnlyList<MenuItemBase>> GetMenuItemsAsync(MenuItemBuildContext menuItemBuildContext);
    }
}

namespace Lordetro.Em2s.Application.Menu
{
    public sealed class MenuProviderRegistration
    {
        public MenuProviderRegistration(Type providerType)
        {
            ProviderType = providerType;
        }

        public Type ProviderType { get; }
    }

    public partial class Em2sMenusFeatureOptions
    {
        public Em2sMenusFeatureOptions(IServiceCollection services)
        {
            Services = services;
        }

        public IServiceCollection Services { get; }

        public Em2sMenusFeatureOptions RegisterMenuProvider<TProvider>()
            where TProvider : MenuProvider
        {
            Services.TryAddTransient<TProvider>();
            Services.AddSingleton(new MenuProviderRegistration(typeof(TProvider)));
            return this;
        }
    }

    public partial interface IMenuService
    {
        /// <summary>The items of every registered provider that the current user may see, in order.</summary>
        Task<IReadOnlyList<MenuItemBase>> GetMenuItemsAsync();
    }

    public partial class MenuService : IMenuService
    {
        private readonly IEnumerable<MenuProviderRegistration> registrations;
        private readonly System.IServiceProvider serviceProvider;

        public MenuService(IEnumerable<MenuProviderRegistration> registrations, System.IServiceProvider serviceProvider)
        {
            this.registrations = registrations;
            this.serviceProvider = serviceProvider;
        }

        public async Task<IReadOnlyList<MenuItemBase>> GetMenuItemsAsync()
        {
            var context = new MenuItemBuildContext(serviceProvider);
            var checker = serviceProvider.GetService<IAuthorizationChecker>();
            var items = new List<MenuItemBase>();
            foreach (MenuProviderRegistration registration in registrations)
            {
                var provider = (MenuProvider)serviceProvider.GetRequiredService(registration.ProviderType);
                foreach (MenuItemBase item in await provider.BuildMenuItemsAsync(context).ConfigureAwait(false))
                {
                    if (checker == null || await IsVisibleAsync(item, checker).ConfigureAwait(false))
                    {
                        items.Add(item);
                    }
                }
            }
            return items.OrderBy(item => item.Category).ThenBy(item => item.Order).ToList();
        }

        private static async Task<bool> IsVisibleAsync(MenuItemBase item, IAuthorizationChecker checker)
        {
            if (await checker.IsCurrentUserAdmin().ConfigureAwait(false))
            {
                return true;
            }
            if (item.Roles.Count > 0)
            {
                bool hasRole = false;
                foreach (string role in item.Roles)
                {
                    hasRole |= await checker.HasRole(role).ConfigureAwait(false);
                }
                if (!hasRole)
                {
                    return false;
                }
            }
            if (item.Permissions.Count > 0)
            {
                foreach (HierarchicalPermission permission in item.Permissions)
                {
                    if (await checker.IsGrantedAsync(permission, Guid.Empty).ConfigureAwait(false))
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }
    }
}
