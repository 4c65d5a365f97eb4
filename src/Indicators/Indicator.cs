namespace FendaVia.Influx.Indicators
{
    using FendaVia.Em2s;
    using System;
    using System.Diagnostics;


    /// <summary>
    /// Represents an Influx indicator base.
    /// </summary>
    [DebuggerDisplay("{Name} : {ObjectType}")]
    public abstract class Indicator
    {
        /// <summary>
        /// Kept in a field and exposed read-only, so the title is fixed once the constructor has
        /// run.
        /// </summary>
        private readonly LocalizableString localizableTitle;
        private TimeSpan defaultAggregationPeriod;

        /// <summary>
        /// Creates a new instance of the <see cref="Indicator"/> class.
        /// </summary>
        private Indicator()
        {
            // Assigned through the property so the default of one day passes the same check as any
            // later value. Every protected constructor chains to this one, so an indicator always
            // starts with a one-day period and an empty group name.
            DefaultAggregationPeriod = TimeSpan.FromDays(1);
            this.GroupName = string.Empty;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Indicator"/> class.
        /// </summary>
        /// <param name="objectType">The object type of the indicator.</param>
        /// <param name="identifier">The unique identifier of the indicator.</param>
        /// <param name="title">The localized title of the indicator.</param>
        protected Indicator(Type objectType, string identifier, LocalizableString title)
            : this()
        {
            identifier.IsNotEmpty();
            title.IsNotNull();
            identifier.IsNotNull();

            this.Name = identifier;
            this.ObjectType = objectType;
            this.localizableTitle = title;
        }

        /// <summary>
        /// Gets/Sets the default aggregation period (default is 1 day).
        /// </summary>
        public TimeSpan DefaultAggregationPeriod
        {
            get => this.defaultAggregationPeriod;
            set
            {
                // Checked against TimeSpan.Zero before it is stored, so a rejected value leaves
                // the previous period in place.
                value.IsGreaterThan(TimeSpan.Zero);
                this.defaultAggregationPeriod = value;
            }
        }

        /// <summary>
        /// Gets or sets the indicator group name.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Gets the indicator Name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the indicator object type.
        /// </summary>
        public Type ObjectType { get; private set; }

        /// <summary>
        /// Gets the indicator localized title object.
        /// </summary>
        public LocalizableString LocalizableTitle => this.localizableTitle;

        /// <summary>
        /// Gets the indicator quantity.
        /// </summary>
        public Quantity Quantity { get; protected internal set; }

        internal StandardQuantities? StandardQuantity { get; set; }
    }
}
