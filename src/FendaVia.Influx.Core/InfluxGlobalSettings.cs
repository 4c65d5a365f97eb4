/*
 * Keeps the global list of setting items that the settings service falls back to when no entity in
 * the hierarchy has a matching enabled attached setting. CompleteSettingList first strips null
 * entries, then adds one default instance for each registered type that is missing. It reports
 * whether either step changed the list.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx;

[LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.InfluxGlobalSettings))]
[DataContract(Namespace = InfluxEntity.InfluxXmlNamespace)]
public class InfluxGlobalSettings : InfluxEntity
{
    public InfluxGlobalSettings()
    {
        Settings = new Collection<InfluxSettingItem>();
    }

    [ConfigurationPersistable]
    [DataMember]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.Settings))]
    public Collection<InfluxSettingItem> Settings { get; set; }

    internal bool CompleteSettingList(IEnumerable<GlobalSettingRegistration> registration)
    {
        bool changed = false;
        bool loop = true;

        // After each RemoveAt the scan restarts from index zero so the indices stay valid. For
        // example, [a, null, null] takes two passes that each remove a null, and a third pass that
        // finds none.
        while (loop)
        {
            loop = false;
            for (int i = 0; i < Settings.Count; i++)
            {
                if (Settings[i] == null)
                {
                    Settings.RemoveAt(i);
                    loop = true;
                    changed = true;
                    break;
                }
            }
        }

        foreach (var registeredItem in registration)
        {
            // Nulls are already gone, so GetType is safe here. The match is on exact runtime type,
            // so a subclass instance does not count as present. A missing type is built with its
            // parameterless constructor and given the registration's name.
            if (!Settings.Any(s => s.GetType() == registeredItem.AttachedType))
            {
                var settingItem = (InfluxSettingItem)Activator.CreateInstance(registeredItem.AttachedType)!;
                settingItem.Name = registeredItem.Name;
                Settings.Add(settingItem);
                changed = true;
            }
        }

        return changed;
    }
}
