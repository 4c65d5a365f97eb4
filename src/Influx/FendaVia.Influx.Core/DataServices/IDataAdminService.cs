/*
 * Administrative data tasks over a time range: export one spatial time series to a file, or
 * recompute sourced time series.
 */
using FendaVia.Influx.Em2sExtensions.Lifecycle;
using System;

namespace FendaVia.Influx.DataServices;

public interface IDataAdminService
{
    void ExportSpatialData(Guid timeSeriesId, DateTime startTime, DateTime endTime, string fileName);

    void RecomputeSourcedTimeSeries(DateTime startTime, DateTime endTime);
}
