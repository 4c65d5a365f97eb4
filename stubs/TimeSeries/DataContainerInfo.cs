// Stand-in for the Em2s platform's data container description carried by time-series events
// (FendaVia.Em2s.TimeSeries.DataContainers).
using System.Runtime.Serialization;

namespace FendaVia.Em2s.TimeSeries.DataContainers
{
    /// <summary>Identifies a data container in messages.</summary>
    [DataContract(Namespace = "http://schemas.fendavia.com/em2s/1.0.0")]
    public partial class TimeSeriesDataContainerInfo
    {
        public TimeSeriesDataContainerInfo()
        {
        }

        public TimeSeriesDataContainerInfo(int id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
