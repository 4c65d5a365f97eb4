/*
 * Composes client-facing data for an entity and manages a navigation menu backed by a repository.
 * Entity tooltips, labels and detail pages are built from the entity itself plus any composers
 * registered for a compatible type. Details are then enriched with stored attributes and tags, and
 * charts with no data are pruned. Menu items and view files live in a data context that the
 * repositories factory creates fresh for each call. Views added in memory through AddView are
 * merged into the menu and are used when no stored view file exists. Menu saves, moves and deletes
 * renumber sibling Order values inside one context before SaveChanges.
 */
namespace FendaVia.Influx.Client;

using System.Collections.ObjectModel;
using Em2s;
using SpecializedRepositories;
using Tags;

/// <summary>
/// Implementation of <see cref="IClientService"/>.
/// </summary>
public class ClientService : IClientService
{
    /// <summary>
    /// Value written to the Repository column of every view file created by SaveView.
    /// </summary>
    private const string ViewsRepositoryName = "Views";
    private readonly IEntityExtraInformationsService entityExtraInformationsService;
    private readonly ISpecializedRepositoriesFactory specializedRepositoriesFactory;
    /// <summary>
    /// Composer registrations in the order they were added; duplicates are kept, so a composer
    /// registered twice runs twice.
    /// </summary>
    private readonly List<ComposerEntry> items = new ();
    /// <summary>
    /// Views registered in memory; GetViewContent falls back to them and GetMenuItems appends their
    /// menu items.
    /// </summary>
    private readonly List<ViewDefinition> views = new ();

    /// <summary>
    /// Initializes a new instance of the <see cref="ClientService"/> class.
    /// </summary>
    /// <param name="entityExtraInformationsService">The entity extra informations service.</param>
    /// <param name="specializedRepositoriesFactory">The specialized repositories factory.</param>
    public ClientService(
        IEntityExtraInformationsService entityExtraInformationsService,
        ISpecializedRepositoriesFactory specializedRepositoriesFactory)
    {
        this.entityExtraInformationsService = entityExtraInformationsService;
        this.specializedRepositoriesFactory = specializedRepositoriesFactory;
    }

    /// <summary>
    /// Registers the entity composer.
    /// </summary>
    /// <param name="entityType">Type of the entity.</param>
    /// <param name="composer">The composer.</param>
    public void RegisterComposer(Type entityType, IClientEntityComposer composer)
    {
        this.items.Add(new ComposerEntry(entityType, composer));
    }

    /// <summary>
    /// Adds the view to the menu.
    /// </summary>
    /// <param name="view">The view.</param>
    public void AddView(ViewDefinition view)
    {
        this.views.Add(view);
    }

    /// <summary>
    /// Gets the client tooltip.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>
    /// TooltipData items.
    /// </returns>
    public TooltipData[] GetClientTooltip(ClientCompositionContext context)
    {
        var tooltips = new List<TooltipData>();
        // A null entity yields an empty array before the composer lookup, which reads the entity's
        // runtime type.
        if (context.Entity == null)
        {
            return tooltips.ToArray();
        }

        // The entity's own tooltips come first, followed by those of each matching composer in
        // registration order.
        tooltips.AddRange(((IClientEntityTooltip)context.Entity).GetClientTooltip(context));
        var composers = this.GetComposers(context).OfType<IClientEntityTooltip>();
        foreach (var composer in composers)
        {
            tooltips.AddRange(composer.GetClientTooltip(context));
        }

        // Null entries returned by the entity or a composer are dropped from the result.
        return tooltips.Where(i => i != null).ToArray();
    }

    /// <summary>
    /// Gets the client labels.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>
    /// TooltipData items.
    /// </returns>
    public TooltipData[] GetClientLabels(ClientCompositionContext context)
    {
        ValidationHelper.IsNotNull(context, nameof(context));
        var tooltips = new List<TooltipData>();
        // evita di chiamare context.Entity.GetClientTooltip perchè
        // è lo stesso metodo che viene chiamato da PopulateClientEntityDetails
        if (!(context.Entity is IClientEntityLabel))
        {
            // An entity that does not implement IClientEntityLabel gets an empty array; composers
            // are not consulted for labels.
            return tooltips.ToArray();
        }

        tooltips.AddRange(((IClientEntityLabel)context.Entity).GetClientLabels(context));
        return tooltips.Where(i => i != null).ToArray();
    }

    /// <summary>
    /// Gets the entity details.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>
    /// An <see cref="EntityDetails"/> instance containing the details of the entity.
    /// </returns>
    public EntityDetails GetEntityDetails(ClientCompositionContext context)
    {
        // The entity populates the details first, then each registered composer that implements
        // IClientEntityDetailsContent adds to the same instance, so later composers see the
        // sections written before them.
        var details = new EntityDetails(context);
        var content = context.Entity;
        ((IClientEntityDetailsContent)content)?.PopulateClientEntityDetails(context, details);
        var composers = this.GetComposers(context);
        foreach (var composer in composers)
        {
            if (composer is IClientEntityDetailsContent content2)
            {
                content2.PopulateClientEntityDetails(context, details);
            }
        }

        // Attributes and tags are requested for a one-element entity array at the context's time;
        // only the first returned record is used, and a missing record leaves the EntityDetails
        // defaults untouched.
        var attributesRecord = this.entityExtraInformationsService.GetAttributes(
            [context.Entity],
            context.TimeContext).FirstOrDefault();
        if (attributesRecord != null)
        {
            // The attributes are copied into a new dictionary keyed by attribute key; a repeated
            // key would make ToDictionary throw.
            details.EntityInfo.Attributes = attributesRecord.Attributes.ToDictionary(attribute => attribute.Key, attribute => attribute.Value);
        }

        var tagsRecord = this.entityExtraInformationsService.GetTags(
            [context.Entity],
            context.TimeContext).FirstOrDefault();
        if (tagsRecord != null)
        {
            details.EntityInfo.Tags = tagsRecord.Tags;
        }

        // Sections to drop are collected first and removed after the loop, which walks a ToList
        // snapshot of Sections.
        var emptyCharts = new Collection<EntityDetailsSection>();

        // remove all empty groups and eventually empty charts, properly remove from the details
        foreach (var section in details.Sections.ToList())
        {
            if (section.Content is not Chart chart)
            {
                continue;
            }

            // Empty groups are pruned only when the chart has more than one group. Example: a
            // chart with three groups and no series loses all three, reaches zero groups and is
            // removed; a chart with one empty group keeps it and stays.
            if (chart.Groups.Count > 1)
            {
                // remove empty groups
                chart.Groups.RemoveItems(chart.Groups.Where(g => g.Series.Count == 0));
            }

            if (chart.Groups.Count == 0)
            {
                // there are no groups, remove the entire chart
                emptyCharts.Add(section);
            }
        }

        details.Sections.RemoveItems(emptyCharts);
        // Remaining sections are re-sorted by Order into a new collection assigned back to
        // Sections.
        details.Sections = details.Sections.OrderBy(s => s.Order).ToCollection();
        return details;
    }

    /// <summary>
    /// Gets the view content.
    /// </summary>
    /// <param name="viewId">The view identifier.</param>
    /// <returns>
    /// A view content.
    /// </returns>
    public string GetViewContent(Guid viewId)
    {
        // try first to find a modified view in the repository
        using (var repository = this.specializedRepositoriesFactory.CreateDataContext())
        {
            // A stored file with this id takes precedence over an in-memory view with the same id.
            var file = repository.File.SingleOrDefault(f => f.Id == viewId);
            if (file != null)
            {
                // gets the version with the greatest date
                var fileContent = repository.FileContent.Where(f => f.FileId == file.Id).OrderByDescending(f => f.Version)
                    .First(f => f.FileId == viewId);
                // The latest content is decoded as UTF-8, the encoding SaveView uses to write it.
                return System.Text.Encoding.UTF8.GetString(fileContent.Content);
            }
        }

        var availableView = this.views.FirstOrDefault(v => v.Id == viewId);
        if (availableView != null)
        {
            return availableView.ViewContent;
        }

        // Neither a stored file nor a registered view matched, so the id is reported as unknown.
        throw new KeyNotFoundException($"View {viewId} doesn't exists");
    }

    /// <summary>
    /// Gets the menu items.
    /// </summary>
    /// <param name="isRootOnlyFilterActive">Whether to show only main menu items </param>
    /// <returns>
    /// The main menu items.
    /// </returns>
    public MainMenuItem[] GetMenuItems(bool isRootOnlyFilterActive = false)
    {
        var mainMenuItems = new List<MainMenuItem>();

        using (var repository = this.specializedRepositoriesFactory.CreateDataContext())
        {
            // All stored rows are loaded. With the filter, only rows without a parent are kept,
            // and each converted row carries its own subtree through Children. Without the filter,
            // every stored row becomes a top-level entry.
            var databaseItems = repository.MenuItem.ToList();
            if (isRootOnlyFilterActive)
            {
                databaseItems = databaseItems.Where(i => i.Parent == null).ToList();
            }

            mainMenuItems.AddRange(databaseItems.Select(i => this.ConvertToMainMenuItem(i)));
        }

        // wait to convert views outside to avoid double roundtrip to the database
        mainMenuItems.AddRange(this.views.Select(v => v.MenuItem));
        // Stored and in-memory items are sorted together by Order, then Title.
        return mainMenuItems
            .OrderBy(v => v.Order)
            .ThenBy(v => v.Title)
            .ToArray();
    }

    /// <summary>
    /// Saves the menu item.
    /// </summary>
    /// <param name="item">The item.</param>
    public void SaveMenuItem(MainMenuItem item)
    {
        using (var repository = this.specializedRepositoriesFactory.CreateDataContext())
        {
            var databaseItems = repository.MenuItem.ToList();
            var sourceItem = databaseItems.SingleOrDefault(x => x.Id == item.Id);
            // Siblings are rows sharing the item's parent, or root rows when ParentId is empty;
            // the query is evaluated lazily over the loaded list.
            var siblings = item.ParentId.HasValue
                ? databaseItems.Where(x => x.Parent.HasValue && x.Parent.Value == item.ParentId.Value)
                : databaseItems.Where(x => x.Parent == null);

            if (sourceItem == null)
            {
                // A new item is placed first: its Order is set to 0 and every sibling moves down
                // one. Example: siblings at 0, 1, 2 become 1, 2, 3.
                item.Order = 0;
                siblings.ForEach(x => x.Order++);
            }
            else if (item.Order != sourceItem.Order)
            {
                // For an existing item whose Order changed, the sibling already holding the
                // requested Order takes the item's old Order, swapping the two. Example: an item
                // moving from 3 to 1 hands order 3 to the sibling at 1.
                var itemToChange = siblings.FirstOrDefault(x => x.Order == item.Order);
                if (itemToChange != null)
                {
                    itemToChange.Order = sourceItem.Order;
                }
            }

            // Field values, including the new Order, are copied onto the tracked row so one
            // SaveChanges persists them together with the sibling changes.
            this.ConvertToDatabaseItem(item, repository);
            repository.SaveChanges();
        }
    }

    /// <summary>
    /// Saves the menu item view.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="content">The content.</param>
    public void SaveView(MainMenuItem item, string? content)
    {
        using (var repository = this.specializedRepositoriesFactory.CreateDataContext())
        {
            // The file is looked up by the item's ViewId; when none exists, a file is created
            // using the item's Id as its id.
            var fileItem = repository.File.FirstOrDefault(i => i.Id == item.ViewId);
            if (fileItem == null)
            {
                // new file
                fileItem = new FileDatabase
                {
                    Id = item.Id,
                    Repository = ViewsRepositoryName,
                    CreationTime = DateTime.UtcNow,
                };
                repository.File.Add(fileItem);
            }

            fileItem.LastWriteTime = DateTime.UtcNow;
            fileItem.Name = item.Title;
            fileItem.MimeType = "application/json";
            // Each save adds a new content row versioned with the current UTC time rather than
            // overwriting, and GetViewContent reads the highest Version. Null content is stored as
            // null bytes.
            repository.FileContent.Add(new FileContentDatabase
            {
                Content = content != null ? System.Text.Encoding.UTF8.GetBytes(content) : null,
                Version = DateTime.UtcNow,
                File = fileItem,
            });
            // The item is pointed at the file before conversion, so the menu row's FileViewId
            // links to it.
            item.ViewId = fileItem.Id;
            this.ConvertToDatabaseItem(item, repository);
            repository.SaveChanges();
        }
    }

    /// <summary>
    /// Moves the menu item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="parentId">The parent identifier.</param>
    /// <param name="previousId">The previous or sibling identifier.</param>
    public void MoveMenuItem(MainMenuItem item, Guid? parentId, Guid? previousId)
    {
        using (var repository = this.specializedRepositoriesFactory.CreateDataContext())
        {
            var databaseItems = repository.MenuItem.ToList();
            var databaseItem = databaseItems.SingleOrDefault(x => x.Id == item.Id);
            if (databaseItem == null)
            {
                throw new InvalidOperationException($"Item {item.Id} doesn't exist");
            }

            // Both the moved item and any requested parent must exist among the loaded rows.
            if (parentId.HasValue && databaseItems.SingleOrDefault(x => x.Id == parentId) == null)
            {
                throw new InvalidOperationException("Parent Item doesn't exist");
            }

            var sourceParentId = databaseItem.Parent;
            IList<MenuItemDatabase> sourceSiblings;
            if (sourceParentId.HasValue)
            {
                sourceSiblings = databaseItems.Where(m => m.Parent.HasValue
                    && m.Parent.Value == sourceParentId.Value
                    && m.Id != databaseItem.Id)
                    .ToList();
            }
            else
            {
                sourceSiblings = databaseItems.Where(m => m.Parent == null && m.Id != databaseItem.Id).ToList();
            }

            // The siblings left behind are renumbered 0 to n-1 in their current order, closing the
            // gap left by the moved item.
            var siblingOrder = 0;
            sourceSiblings.OrderBy(m => m.Order).ForEach(m => m.Order = siblingOrder++);
            MenuItemDatabase? parentDestination = null;
            MenuItemDatabase? previousItemDestination = null;
            if (parentId.HasValue)
            {
                parentDestination = databaseItems.Single(m => m.Id == parentId.Value);
            }

            // When a previous item is given without a parent, the destination parent is taken from
            // it; if both are given, their parents must agree.
            if (previousId.HasValue)
            {
                previousItemDestination = databaseItems.Single(x => x.Id == previousId.Value);
                if (parentDestination == null)
                {
                    parentDestination = previousItemDestination.ParentMenuItem;
                }
                else if (previousItemDestination.ParentMenuItem.Id != parentDestination.Id)
                {
                    throw new NotSupportedException("PreviousItem parent does not match the given parentId.");
                }
            }

            // Destination siblings exclude the moved item, so its own old Order takes no part in
            // the shift.
            IEnumerable<MenuItemDatabase> destinationSiblings = null;
            if (parentDestination != null)
            {
                destinationSiblings = databaseItems.Where(m => m.Parent.HasValue
                    && m.Parent.Value == parentDestination.Id
                    && m.Id != databaseItem.Id);
                databaseItem.Parent = parentDestination.Id;
            }
            else
            {
                destinationSiblings = databaseItems.Where(m => m.Parent == null && m.Id != databaseItem.Id);
                databaseItem.Parent = null;
            }

            // The item goes right after the previous item, or at position 0 when there is none,
            // and every destination sibling at or after that position shifts by one. Example: with
            // siblings at 0, 1, 2 and the previous item at 1, the item gets order 2 and the
            // sibling at 2 moves to 3.
            var destinationOrder = 0;
            if (previousItemDestination != null)
            {
                destinationOrder = previousItemDestination.Order + 1;
            }

            destinationSiblings.Where(c => c.Order >= destinationOrder).ForEach(c => c.Order++);
            databaseItem.Order = destinationOrder;
            repository.SaveChanges();
        }
    }

    /// <summary>
    /// Deletes the menu item.
    /// </summary>
    /// <param name="item">The item.</param>
    public void DeleteMenuItem(MainMenuItem item)
    {
        using (var repository = this.specializedRepositoriesFactory.CreateDataContext())
        {
            var databaseItem = repository.MenuItem.FirstOrDefault(i => i.Id == item.Id);
            if (databaseItem == null)
            {
                throw new KeyNotFoundException($"Item {item.Id} doesn't exists");
            }

            // The row's removal and the renumbering of later siblings are saved by this final
            // SaveChanges, after the intermediate save inside DeleteMenuItemAndChildren.
            this.DeleteMenuItemAndChildren(databaseItem, repository);
            repository.SaveChanges();
        }
    }

    private List<IClientEntityComposer> GetComposers(ClientCompositionContext context)
    {
        // Matches on the entity's runtime type, so a composer registered for a base class or
        // interface also applies to derived entities; results keep registration order.
        var entityType = context.Entity.GetType();
        var composers = this.items.Where(i => i.EntityType.IsAssignableFrom(entityType)).Select(i => i.Composer).ToList();
        return composers;
    }

    private MainMenuItem ConvertToMainMenuItem(MenuItemDatabase item)
    {
        var menuItem = new MainMenuItem(
            item.Id,
            LocalizableString.FromString(item.Name),
            LocalizableString.FromString(item.Description))
        {
            Order = item.Order,
            IconName = item.IconName,
            ViewId = item.FileViewId,
            RouterLink = item.RouterLink,
            ExternalUrl = item.Url,
            ParentId = item.Parent,
            RestrictedToProfiles = item.RestrictedToProfiles,
        };
        // Roles are stored as one comma-separated string and split back into an array; a blank or
        // null value leaves Roles at its default.
        if (!string.IsNullOrWhiteSpace(item.Roles))
        {
            menuItem.Roles = item.Roles.Split(",");
        }

        // Children are converted recursively and sorted by Order, then Title, like the top-level
        // menu.
        if (item.Children.Count > 0)
        {
            menuItem.Children = item.Children
                .Select(i => this.ConvertToMainMenuItem(i))
                .OrderBy(i => i.Order)
                .ThenBy(i => i.Title)
                .ToArray();
        }

        return menuItem;
    }

    private void ConvertToDatabaseItem(MainMenuItem item, ISpecializedRepositoriesDataContext repository)
    {
        // Updates the tracked row with the same id, or adds a new row with a freshly generated id
        // when none exists.
        var databaseItem = repository.MenuItem.FirstOrDefault(i => i.Id == item.Id);
        if (databaseItem == null)
        {
            databaseItem = new MenuItemDatabase
            {
                Id = Guid.NewGuid(),
            };
            repository.MenuItem.Add(databaseItem);
        }

        databaseItem.Name = item.Title;
        databaseItem.LocalizableName = item.Title;
        databaseItem.Description = item.Description;
        databaseItem.Order = item.Order;
        databaseItem.IconName = item.IconName;
        databaseItem.RouterLink = item.RouterLink;
        databaseItem.Url = item.ExternalUrl;
        databaseItem.FileViewId = item.ViewId;
        databaseItem.Parent = item.ParentId;
        databaseItem.RestrictedToProfiles = item.RestrictedToProfiles;
        // A null Roles array leaves the stored Roles string as it was.
        if (item.Roles != null)
        {
            databaseItem.Roles = string.Join(",", item.Roles);
        }
    }

    private void DeleteMenuItemAndChildren(MenuItemDatabase item, ISpecializedRepositoriesDataContext repository)
    {
        // Descendants are removed and saved first; the rows are then reloaded and every sibling
        // after the deleted item moves up one. Example: deleting order 1 among 0, 1, 2, 3 turns 2
        // and 3 into 1 and 2.
        this.DeleteChildrenMenuItems(item, repository);
        repository.SaveChanges();
        var items = repository.MenuItem.ToList();
        (item.Parent.HasValue ? items.Where(x => x.Parent.HasValue && x.Parent.Value == item.Parent.Value && x.Id != item.Id) : items.Where(x => x.Parent == null && x.Id != item.Id))
            .Where(s => s.Order > item.Order)
            .ForEach(s => s.Order--);
        repository.MenuItem.Remove(item);
    }

    private void DeleteChildrenMenuItems(MenuItemDatabase item, ISpecializedRepositoriesDataContext repository)
    {
        // Depth-first: each child's own subtree is removed before the child itself.
        foreach (var child in repository.MenuItem.AsQueryable().Where(x => x.Parent != null && x.Parent == item.Id))
        {
            this.DeleteChildrenMenuItems(child, repository);
            repository.MenuItem.Remove(child);
        }
    }

    /// <summary>
    /// Composer entry.
    /// </summary>
    /// <see cref="IClientEntityComposer"/>
    private class ComposerEntry
    {
        /// <summary>
        /// Pairs a registered entity type with the composer used for entities assignable to it.
        /// </summary>
        public ComposerEntry(Type entityType, IClientEntityComposer composer)
        {
            this.EntityType = entityType;
            this.Composer = composer;
        }

        public Type EntityType { get; }

        public IClientEntityComposer Composer { get; }
    }
}
