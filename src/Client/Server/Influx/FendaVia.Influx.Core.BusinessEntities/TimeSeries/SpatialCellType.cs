namespace FendaVia.Em2s
{
    using System.Runtime.Serialization;
    using FendaVia.Influx.TimeSeries;

    /// <summary>
    /// The type of cells in a spatial distribution.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResources), nameof(TimeSeriesResources.SpatialCellType))]
    public enum SpatialCellType
    {
        /// <summary>
        /// This is a land cell.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesResources), nameof(TimeSeriesResources.SpatialCellTypeLand))]
        Land,

        /// <summary>
        /// This is a water cell.
        /// </summary>
        [EnumMember]
        [LocalizableEnumMemberDisplayName(typeof(TimeSeriesResources), nameof(TimeSeriesResources.SpatialCellTypeWater))]
        Water
    }
}
