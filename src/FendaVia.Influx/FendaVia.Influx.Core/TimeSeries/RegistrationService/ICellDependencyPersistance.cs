/*
 * Declares internal saving and loading of the CellDependency array that links an input
 * SpatialGridInflux to an output SpatialGridInflux.
 */
using FendaVia.Influx.Spatial;

namespace FendaVia.Influx.TimeSeries
{
    internal interface ICellDependencyPersistance
    {
        void SaveDependencies(SpatialGridInflux inputGrid, SpatialGridInflux outputGrid, CellDependency[] dependencies);
        CellDependency[] GetDependencies(SpatialGridInflux inputGrid, SpatialGridInflux outputGrid);
    }
}
