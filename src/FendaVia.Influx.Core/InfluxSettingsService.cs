/*
 * Resolves the effective setting of a given type for an entity. It tries the entity's own enabled
 * attached setting, then each ancestor in the default hierarchy, and finally the first item of
 * that type in the global settings singleton. The execution entity store and hierarchy service
 * passed to the constructor are its only state.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx;

public class InfluxSettingsService : IInfluxSettingsService
{
    private readonly IExecutionEntityStore executionEntityStore;
    private readonly IHierarchyService hierarchyService;

    public InfluxSettingsService(IExecutionEntityStore executionEntityStore, IHierarchyService hierarchyService)
    {
        this.executionEntityStore = executionEntityStore;
        this.hierarchyService = hierarchyService;
    }

    public TSetting? GetSettingUsingDefaultHierarchy<TSetting>(IInfluxEntity entity) where TSetting : InfluxSettingItem
    {
        ValidationHelper.IsNotNull(entity);

        var returnedValue = GetEnabledSetting<TSetting>(entity);
        if (returnedValue is not null)
            return returnedValue;

        // Ancestors are tried in the order the hierarchy service yields them, and the first
        // enabled match wins.
        foreach (var parent in hierarchyService.GetAncestorsUsingDefaultHierarchy<InfluxEntity>(entity.Id))
        {
            returnedValue = GetEnabledSetting<TSetting>(parent);

            if (returnedValue is not null)
                return returnedValue;
        }

        // This can still return null when the global list holds no item of this type.
        return executionEntityStore.GetSingleton<InfluxGlobalSettings>().Settings.OfType<TSetting>().FirstOrDefault();
    }

    private static TSetting? GetEnabledSetting<TSetting>(IInfluxEntity entity) where TSetting : InfluxSettingItem
    {
        // The entity passed in must be an InfluxEntity for this cast to work. The type match is
        // exact, and only the first attachment of that type is examined. If that attachment is
        // disabled, the method returns null even when a later attachment of the same type is
        // enabled.
        var attachedSetting = (entity as InfluxEntity)!.AttachedSettings.FirstOrDefault(s => s.Setting is not null && s.Setting.GetType() == typeof(TSetting));
        if (attachedSetting is not null && attachedSetting.Enable)
            return (TSetting)attachedSetting.Setting!;
        return null;
    }
}
