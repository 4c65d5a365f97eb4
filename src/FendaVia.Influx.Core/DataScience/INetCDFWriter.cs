/*
 * Writes spatial time series to NetCDF: attributes per series, and data samples of either scalar
 * spatial fields or 2D vector fields.
 */
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.DataScience;

public interface INetCDFWriter
{
    void AddAttributes(SpatialTimeSeries timeSeries, params NetCDFWriterAttribute[] attributes);
    void WriteSpatialDataSamples(SpatialTimeSeries timeSeries, DataSample<SpatialField>[] dataSamples);
    void WriteSpatialDataSamples(SpatialVector2DTimeSeries timeSeries, DataSample<SpatialVector2DField>[] dataSamples);
}
