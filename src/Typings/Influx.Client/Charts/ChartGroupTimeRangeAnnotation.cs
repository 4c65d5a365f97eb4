/*
 * A UI element holding a start time, an end time and a display value; none of them is settable
 * from outside the class.
 */
using System;

namespace FendaVia.Influx.Client
{
    public class ChartGroupTimeRangeAnnotation : UIElement
    {
        public ChartGroupTimeRangeAnnotation() : base() { }

        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }
        public String DisplayValue { get; private set; }
    }
}
