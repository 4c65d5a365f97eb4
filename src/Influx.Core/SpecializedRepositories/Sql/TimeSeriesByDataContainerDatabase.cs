/*
 * Plain record pairing a TimeSeriesId GUID with an integer DataContainerId.
 */
using System;

namespace FendaVia.Influx.SpecializedRepositories.Sql
{
    public class TimeSeriesByDataContainerDatabase
    {
        public Guid TimeSeriesId { get; set; }

        public int DataContainerId { get; set; }
    }
}
