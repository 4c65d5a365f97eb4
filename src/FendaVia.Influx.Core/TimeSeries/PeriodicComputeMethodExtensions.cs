using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries;

public static class PeriodicComputeMethodExtensions
{
    private static readonly TraceSource TraceSource = Consts.CreateTraceSource();

    public static IPeriodicComputeMethodConfigurationInputWindow SetupNonNullInputWindow<TValue>(
        this IPeriodicComputeMethodConfiguration configuration, TimeSeriesBase<TValue> input)
    {
        if (input != null)
            return configuration.SetupInputWindow(input);
            
        return new EmptyPeriodicComputeMethodConfigurationInputWindow();
    }

    public static IPeriodicComputeMethodConfigurationInputWindow SetupNonNullInputWindow<TValue>(
        this IPeriodicComputeMethodConfiguration configuration, IEnumerable<TimeSeriesBase<TValue>> inputs)
    {
        return configuration.SetupInputWindow(inputs.Where(series => series != null));
    }

    private class EmptyPeriodicComputeMethodConfigurationInputWindow : IPeriodicComputeMethodConfigurationInputWindow
    {
        public IPeriodicComputeMethodConfigurationInputWindow IncludeBeginningDataSample() => this;
        public IPeriodicComputeMethodConfigurationInputWindow IncludeEndingDataSample() => this;
        public IPeriodicComputeMethodConfigurationInputWindow TakeAfter(TimeSpan duration) => this;
        public IPeriodicComputeMethodConfigurationInputWindow TakeBefore(TimeSpan duration) => this;
    }
}
