/*
 * Folder node of a configuration tree, holding a localizable display name, an icon CSS class, the
 * entity types it contains and its child folders. The With methods set a value or add a type and
 * return the same node for chaining. AddSubFolder returns the new child, so chained calls continue
 * on the child.
 */
using FendaVia.Em2s;

namespace Lordetro.Em2s.Configuration.Services.ConfigurationTree;

public class EntityContainerFolderNode
{
    public LocalizableString DisplayName { get; set; }

    public string IconCssClass { get; set; }

    public EntityContainerFolderNode WithDisplayName(LocalizableString displayName)
    {
        DisplayName = displayName;
        return this;
    }
    public EntityContainerFolderNode WithIconCssClass(string iconCssClass)
    {
        IconCssClass = iconCssClass;
        return this;
    }

    public List<Type> EntityChildrenTypes { get; } = new();

    public List<EntityContainerFolderNode> Children { get; } = new();

    public EntityContainerFolderNode WithEntityType(Type type)
    {
        EntityChildrenTypes.Add(type);
        return this;
    }

    public EntityContainerFolderNode AddSubFolder(LocalizableString name)
    {
        var childFolder = new EntityContainerFolderNode
        {
            DisplayName = name
        };

        Children.Add(childFolder);

        return childFolder;
    }
}
