/*
 * Holds one rain period's start and end times, depth, over-volume and validity flag as settable
 * properties.
 */
using System;

namespace FendaVia.Influx.ECP
{
    public class RainRatio
    {
        public RainRatio()
        {
        }

        /// <summary>
        /// This constructor treats the ratio as valid unless stated otherwise, whereas the
        /// parameterless one leaves IsValid false.
        /// </summary>
        internal RainRatio(DateTime start, DateTime end, double depth, double volume, bool isValid = true)
        {
            StartTime = start;
            EndTime = end;
            Depth = depth;
            Overvolume = volume;
            IsValid = isValid;
        }


        public double Depth { get; set; }
        public double Overvolume { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsValid { get; set; }
    }
}
