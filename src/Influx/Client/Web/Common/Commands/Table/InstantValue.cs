/*
 * Holds one timestamped reading for display, with an optional quantity given either as a Quantity
 * entity or as a StandardQuantities value. It is built from a time-series sample or from a raw
 * time and value; TableRow and TableCell create it for numeric cells.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.TimeSeries;
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("{Time} => {Value}")]
    public class InstantValue
    {
        public InstantValue(ScalarTimeSeries serie, DataSample<double> sample)
        {
            // Quantity is read from serie before the sample is checked, so serie must not be null
            // even when the sample is missing.
            Quantity = serie.Quantity;

            if (sample != null && sample.IsNotMissing())
            {
                Time = sample.Time;
                Value = sample.Value;
                IsValid = sample.IsValid;
            }
            else
            {
                // Without a usable sample, Value stays null and the time falls back to
                // DateTimeHelper.UtcNowInSeconds, with the reading marked invalid.
                Time = DateTimeHelper.UtcNowInSeconds;
                IsValid = false;
            }
        }

        /// <summary>
        /// Readings built from a raw time and value are always marked valid, even when value is
        /// null.
        /// </summary>
        public InstantValue(DateTime time, double? value)
        {
            Time = time;
            Value = value;
            IsValid = true;
        }

        public InstantValue(DateTime time, double? value, Quantity quantity) : this(time, value)
        {
            Quantity = quantity;
        }

        public InstantValue(DateTime time, double? value, StandardQuantities? quantity) : this(time, value)
        {
            StandardQuantity = quantity;
        }

        public DateTime Time { get; set; }

        public double? Value { get; set; }

        public bool IsValid { get; set; }

        public Quantity Quantity { get; set; }

        public StandardQuantities? StandardQuantity { get; set; }
    }
}
