/*
 * Data contract carrying one stored user setting, keyed by login name and setting name, filled
 * from the database row so it can be serialized.
 */
namespace FendaVia.Influx.SpecializedRepositories
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    public class InfluxUserPreferences
    {
        public InfluxUserPreferences()
        { }

        /// <summary>
        /// Copies the three columns from a loaded row; being internal, only this assembly builds
        /// instances from entities.
        /// </summary>
        internal InfluxUserPreferences(InfluxUserPreferencesDatabase databaseItem)
        {
            this.LoginName = databaseItem.LoginName;
            this.Setting = databaseItem.Setting;
            this.Configuration = databaseItem.Configuration;
        }

        [DataMember]
        public string LoginName { get; set; }

        [DataMember]
        public string Setting { get; set; }

        [DataMember]
        public string Configuration { get; set; }
    }
}
