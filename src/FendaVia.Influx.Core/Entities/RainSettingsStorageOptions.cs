/*
 * Holds one persisted setting, OptimizeResultsStorage, that InfluxAttachedProperty attaches to a
 * ModellingCatchmentCollection. The class is a data contract, and the ConfigurationPersistable and
 * localized display name attributes mark the flag for configuration storage and display.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;


namespace FendaVia.Influx.Entities
{
    [DataContract(Namespace = Consts.XmlNamespace)]
    [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.RainSettingsStorageOptions))]
    public class RainSettingsStorageOptions : InfluxAttachedProperty<ModellingCatchmentCollection>
    {
        /***************************************************/
        /****                  Constructors             ****/
        /***************************************************/

        public RainSettingsStorageOptions()
        {
            // Starts at false. A deserialized instance that lacks this member also reads false,
            // because that is the default for bool.
            OptimizeResultsStorage = false;
        }


        /***************************************************/
        /****                  Properties               ****/
        /***************************************************/
        [DataMember]
        [ConfigurationPersistable]
        [LocalizableDisplayName(typeof(SystemResourcesUI), nameof(SystemResourcesUI.OptimizeResultsStorage))]
        public bool OptimizeResultsStorage { get; set; }

    }
}
