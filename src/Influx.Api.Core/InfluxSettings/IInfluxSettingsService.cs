/*
 * Resolves a typed setting for an entity through the default hierarchy.
 */
namespace FendaVia.Influx
{
    public interface IInfluxSettingsService
    {
        TSetting GetSettingUsingDefaultHierarchy<TSetting>(IInfluxEntity entity) where TSetting : InfluxSettingItem;
    }
}
