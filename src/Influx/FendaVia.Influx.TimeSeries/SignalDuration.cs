/*
 * For each compute period, reports the signal duration that ScalarMathMethods.DurationOfSignal
 * finds for the condition value between the period's start and end, converted from a TimeSpan to
 * seconds.
 */
using System;
using System.Runtime.Serialization;

using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.TimeSeries
{
    [DataContract(Namespace = "http://schemas.fendavia.com/influx/1.0.0")]
    [LocalizableDisplayName(typeof(TimeSeriesResourcesUI), "SignalDuration")]
    public class SignalDuration : SignalBaseMethod
    {
      protected override double ComputeValue(DataSample<double>[] data, DateTime startTime, DateTime endTime) => ScalarMathMethods.DurationOfSignal(startTime, endTime, data, this.ConditionValue).TotalSeconds;
    }
}
