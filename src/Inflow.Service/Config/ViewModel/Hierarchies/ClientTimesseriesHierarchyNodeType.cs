using System;
using System.Runtime.Serialization;

namespace FendaVia.Influx.Hierarchies
{
    /// <summary>
    ///     Reprensents the type of values contained within a node.
    /// </summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [Flags]
    public enum ClientTimeSeriesHierarchyNodeType
    {
        /// <summary>
        /// Members travel by name through the data contract, so renaming one breaks clients that
        /// exchange this type.
        /// </summary>
        [EnumMember] ScalarDoubleTimeSeries = 1,

        [EnumMember] ScalarVectorTimeSeries = 2,

        [EnumMember] SpatialDoubleTimeSeries = 3,

        [EnumMember] SpatialVectorTimeSeries = 4,

        [EnumMember] ScalarTablePatternTimeSeries = 5
    }
}
