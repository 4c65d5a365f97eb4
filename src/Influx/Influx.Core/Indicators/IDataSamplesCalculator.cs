/*
 * Declares a calculator that reduces a sequence of double samples to one nullable double.
 */
#region Using Directives

using System.Collections.Generic;
using FendaVia.Influx.Indicators;
using FendaVia.Em2s.TimeSeries;

#endregion

namespace FendaVia.Influx.Indicators
{
    public interface IDataSamplesCalculator
    {
        double? Calculate(IEnumerable<DataSample<double>> dataSamples);
    }
}
