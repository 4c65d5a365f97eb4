/*
 * Builds a panel of child widgets. AddPanel creates each StackPanelWidget with this panel's
 * composition context and appends it in call order, while the fluent With methods change the
 * shared display configuration and return the panel for chaining.
 */
namespace FendaVia.Influx.Client
{
    using System.Collections.Generic;
    using System.Linq;

    public class StackPanel : UIElementWithContext, IUIElementContainer
    {
        public StackPanel(IClientCompositionContext context) : base(context)
        {
        }

        public List<StackPanelWidget> Widgets { get; } = new List<StackPanelWidget>();
        public StackPanelDisplayConfiguration DisplayConfiguration { get; private set; } = new StackPanelDisplayConfiguration();

        UIElement[] IUIElementContainer.Children
        {
            get
            {
                // ToArray gives a snapshot, so panels added later do not appear in an array
                // already returned.
                return this.Widgets.ToArray();
            }
        }

        /// <summary>
        /// The size defaults to Medium and is set before the widget is added to the list.
        /// </summary>
        public StackPanelWidget AddPanel(WidgetDisplayConfigurationSize size = WidgetDisplayConfigurationSize.Medium)
        {
            StackPanelWidget StackPanel = new(this.Context);
            StackPanel.DisplayConfiguration.WidgetSize = size;
            this.Widgets.Add(StackPanel);
            return StackPanel;
        }

        public StackPanel WithHorizontalDirection()
        {
            DisplayConfiguration.DirectionConfiguration = StackPanelDisplayConfigurationDirection.Horizontal;

            return this;
        }

        public StackPanel WithScroll(bool scroll = true)
        {
            DisplayConfiguration.HasScroll = scroll;

            return this;
        }
    }
}
