/*
 * Client service contract. Composers are registered per entity type and then queried for an
 * entity's tooltips, labels and details. Views and the main menu tree are stored, fetched, moved
 * and deleted through the same service.
 */
using System.ComponentModel.DataAnnotations;

namespace FendaVia.Influx.Client;

public interface IClientService
{
    void RegisterComposer(Type entityType, IClientEntityComposer composer);
    void AddView(ViewDefinition view);
    TooltipData[] GetClientTooltip(ClientCompositionContext context);
    TooltipData[] GetClientLabels(ClientCompositionContext context);
    EntityDetails GetEntityDetails(ClientCompositionContext context);
    string GetViewContent(Guid viewId);
    MainMenuItem[] GetMenuItems(bool isRootOnlyFilterActive = false);
    void SaveMenuItem(MainMenuItem item);
    void SaveView(MainMenuItem item, string content);
    void MoveMenuItem(MainMenuItem item, Guid? parentId, Guid? previousId);
    void DeleteMenuItem(MainMenuItem item);
}
