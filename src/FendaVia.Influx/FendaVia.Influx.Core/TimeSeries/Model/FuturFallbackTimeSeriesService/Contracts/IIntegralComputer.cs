/*
 * Declares the two numeric steps of an integral computation: integrating between two values over a
 * TimeSpan, and interpolating between two samples at a time. It has no access modifier, so it is
 * internal to its assembly.
 */
using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    interface IIntegralComputer
    {
        double Compute(double previousValue, double nextValue, TimeSpan integrationPeriod);
        double InterpolateAtTime(DataSample<double> previousSample, DataSample<double> nextSample, DateTime time);
    }
}
