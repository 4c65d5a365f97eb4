namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using System;
    using System.Collections.ObjectModel;
    using Lordetro.Em2s.Application.Dashboard.Widgets.Chart;

    /// <summary>
    /// By default the axis runs from 0 to 1 with auto scale on, so Minimum and Maximum take effect
    /// only once auto scale is off.
    /// </summary>
    public class ChartVerticalAxis : UIElement
    {
        /// <summary>
        /// Gets or sets the minimum range of the vertical axis.
        /// </summary>
        /// <value>
        /// The minimum.
        /// </value>
        public double? Minimum { get; set; } = 0;

        /// <summary>
        /// Gets or sets the maximum range of the vertical axis.
        /// </summary>
        /// <value>
        /// The maximum.
        /// </value>
        public double? Maximum { get; set; } = 1;

        /// <summary>
        /// Gets or sets a value indicating whether auto scale is wanted or not (default false), auto scaling, if on, can be overriden by zoom and pan.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is automatic scale; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutoScale { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is logarithmic.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is logarithmic; otherwise, <c>false</c>.
        /// </value>
        public bool IsLogarithmic { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is reverse axis.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is reverse axis; otherwise, <c>false</c>.
        /// </value>
        public bool IsReverseAxis { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether vertical axis is centered on data or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is centered on data; otherwise, <c>false</c>.
        /// </value>
        public bool IsCenteredOnData { get; set; }

        /// <summary>
        /// Gets or sets a collection of Label to display with value.
        /// </summary>
        /// <value>
        /// The Label.
        /// </value>
        public Collection<ChartVerticalAxisLabelConfiguration> Labels { get; set; } = new();

        /// <summary>
        /// Gets or sets the reference to the quantity.
        /// </summary>
        /// <value>
        /// The reference to the <see cref="Quantity"/> entity.
        /// </value>
        public Guid? QuantityId { get; set; }

        /// <summary>
        /// Gets or sets the type of the series stacking
        /// </summary>
        public ChartStackingType Stacking { get; set; }

        /// <summary>
        /// Set the vertical scale of the chart
        /// </summary>
        /// <param name="minimum">The min.</param>
        /// <param name="maximum">The max.</param>
        public void SetScale(double minimum, double maximum)
        {
            // An explicit scale always turns auto scale off, or the given bounds would not be
            // used. The bounds are stored as given, with no ordering applied.
            this.IsAutoScale = false;
            this.Minimum = minimum;
            this.Maximum = maximum;
        }

        /// <summary>
        /// Set the vertical scale of the chart
        /// </summary>
        /// <param name="minimum">The min.</param>
        /// <param name="maximum">The max.</param>
        /// <param name="quantity">The quantity.</param>
        public void SetScale(double minimum, double maximum, Quantity quantity)
        {
            // Same as the two-argument overload, and it also links the axis to the quantity's Id.
            // The quantity must not be null.
            this.IsAutoScale = false;
            this.Minimum = minimum;
            this.Maximum = maximum;
            this.QuantityId = quantity.Id;
        }
    }
}
