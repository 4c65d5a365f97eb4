using FendaVia.Em2s;
using FendaVia.Influx.Client.UIElements.Entities;

namespace FendaVia.Influx.Client.UIElements.Entities
{
    /// <summary>
    /// Widget indicator list
    /// </summary>
    public class IndicatorListWidget : Widget
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IndicatorListWidget"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="entityId">The entity id</param>
        /// <param name="indicatorProperties">The list of indicator properties</param>
        public IndicatorListWidget(IClientCompositionContext context, Guid entityId, IList<IndicatorWidgetProperty> indicatorProperties)
            : base(context)
        {
            // Rejects a null list or a null item. An empty list is accepted.
            ValidationHelper.IsNotNull(indicatorProperties);
            ValidationHelper.AllItemsAreNotNull(indicatorProperties);

            EntityId = entityId;
            // The list is stored by reference, so later changes by the caller show through
            // IndicatorProperties.
            IndicatorProperties = indicatorProperties;
        }

        /// <summary>
        /// Gets the entity id
        /// </summary>
        /// <value>
        /// The entity id
        /// </value>
        public Guid EntityId { get; }

        /// <summary>
        /// Gets the indicator properties
        /// </summary>
        /// <value>
        /// The indicator properties
        /// </value>
        public IList<IndicatorWidgetProperty> IndicatorProperties { get; }
    }

}
