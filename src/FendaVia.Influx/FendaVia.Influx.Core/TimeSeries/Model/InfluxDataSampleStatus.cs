/*
 * Lists sample status values as a localized data-contract enum, and ties each member to a
 * display-name resource in TimeSeriesResourcesUI.
 */
using System.Runtime.Serialization;
using FendaVia.Em2s;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.influx.example/influx/1.0.0"), LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "Status")]
    public enum InfluxDataSampleStatus
    {
        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.DataSampleStatusEstimated))]
        Estimated = 50,
        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.DataSampleStatusRaw))]
        Raw = 100,
        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.DataSampleStatusReconstructed))]
        Reconstructed = 150,
        [EnumMember, LocalizableEnumMemberDisplayName(typeof(TimeSeriesResourcesUI), nameof(TimeSeriesResourcesUI.DataSampleStatusUser))]
        User = 200
    }
}
