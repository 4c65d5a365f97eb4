using System;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Entities.Models
{
    /// <summary>
    /// A time series whose value triggers a data coherence check, with the condition its value must meet.
    /// </summary>
    public class TriggerSerie
    {
        /// <summary>
        /// Gets or sets the triggering time series (e.g. a limit switch).
        /// </summary>
        public ScalarTimeSeries Serie { get; set; }

        /// <summary>
        /// Gets or sets the condition on the series' value.
        /// </summary>
        public Func<double, bool> NumericCondition { get; set; }
    }
}
