using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx
{
    /// <summary>
    /// The severity level filtering for Alert data.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(SystemResources), nameof(SystemResources.AlertQueryAlarmGroupLevel))]
    public enum AlertQueryAlarmGroupLevel
    {
        /// <summary>
        /// All alert severity levels.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.All))]
        All = 0,

        /// <summary>
        /// Alert with warning severity.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Warning))]
        Warning,

        /// <summary>
        /// Alert with critical severity.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(SystemResources), nameof(SystemResources.Critical))]
        Critical
    }
}
