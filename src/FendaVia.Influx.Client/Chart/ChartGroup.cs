using Newtonsoft.Json;
using FendaVia.Em2s;
using System;
using System.Collections.ObjectModel;

namespace FendaVia.Influx.Client
{
    /// <summary>
    /// Series group drawn against shared vertical axes; Name and LocalizableName come from the base
    /// type.
    /// </summary>
    public class ChartGroup : UIElementWithContext
    {
        /// <summary>
        /// Marked as an error so only serializers can call it. It leaves the collections and
        /// MainVerticalAxis unset, and since MainVerticalAxis is excluded from JSON it stays null
        /// after deserialization.
        /// </summary>
        [Obsolete("For serializer use only", true)]
        public ChartGroup() { }
        /// <summary>
        /// Puts the main axis at index 0 of VerticalAxis; axes appended later get higher indexes,
        /// which series refer to.
        /// </summary>
        public ChartGroup(IClientCompositionContext context) : base(context)
        { 
            VerticalAxis = new Collection<ChartVerticalAxis>();
            Series = new Collection<ChartSerie>();
            HorizontalAnnotations = new Collection<ChartAnnotation>();

            // The first axis is the main ones (full sisse and full placement)
            MainVerticalAxis = new ChartVerticalAxis() { IsAutoScale = true };
            if (MainVerticalAxis != null)
                VerticalAxis.Add(MainVerticalAxis);
        }


        /// <summary>
        /// Axis used be the chart when drawing the curve. The first one properties are read-only and have been
        /// computed before sending to the component
        /// </summary>
        public Collection<ChartVerticalAxis> VerticalAxis { get; internal set; }

        /// <summary>
        /// Data to draw in the chart
        /// </summary>
        public Collection<ChartSerie> Series { get; set; }

        /// <summary>
        /// Chart height in %, must be between 10 and 100 (the chart can't be the hiddent ones)
        /// Any special value will be ignore and the height of the chart will be automatically compputed
        /// </summary>
        public string Height { get; set; }

        /// <summary>
        /// Add annotation for horizontal axis
        /// </summary>
        public Collection<ChartAnnotation> HorizontalAnnotations { get; set; }

        /// <summary>
        /// Get the main vertical axis
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public ChartVerticalAxis MainVerticalAxis { get; internal set; }

        /// <summary>
        /// Quantity used for the chart
        /// </summary>
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public Quantity Quantity { get; set; }

        /// <summary>
        /// Auxiliary property for sisse customs chart algorithm
        /// EG, if stack is "normal", series on the same chart a grouped on by stack (for positions)
        /// </summary>
        public string Stack { get; set; }

        public string ChartSeriesType { get; set; }
    }
}
