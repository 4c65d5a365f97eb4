namespace FendaVia.Influx
{
    using FendaVia.Em2s;
    using System.Runtime.Serialization;

    /// <summary>
    /// Time step unit for multiple time step adater.
    /// </summary>
    [DataContract(Name = "ComputePeriodUnit", Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(ServiceResources), nameof(ServiceResources.ComputePeriodUnit))]
    public enum ComputePeriodUnit
    {
        /// <summary>
        /// Hour time step unit.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Hour))]
        Hour = 0,

        /// <summary>
        /// Day time step unit.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Day))]
        Day = 1,

        /// <summary>
        /// Week time step unit.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Week))]
        Week = 2,

        /// <summary>
        /// Month time step unit.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Month))]
        Month = 3,

        /// <summary>
        /// Year time step unit.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(ServiceResources), nameof(ServiceResources.Year))]
        Year = 4,
    }
}
