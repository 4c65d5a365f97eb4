/*
 * Exposes a performance time series and saves a fault flag for a given time through a compute
 * dispatcher factory.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;
using System;

namespace FendaVia.Influx.Entities;

public interface IPerformanceModel
{
    ScalarTimeSeries PerformanceTimeSeries { get; }

    void SaveModelFaultTimeSeries(DateTime time, bool fault, IComputeDispatcherFactory computeDispatcherFactory);
}
