/*
 * One slot in a StackPanel, holding size and fill options plus the element it shows.
 */
namespace FendaVia.Influx.Client
{
    public class StackPanelWidget : Widget, IUIElementContent
    {
        public StackPanelWidget(IClientCompositionContext context) : base(context)
        {
        }

        public WidgetDisplayConfiguration DisplayConfiguration { get; set; } = new();
        public UIElement WidgetConfiguration { get; set; }

        /// <summary>
        /// Content is an alias of WidgetConfiguration, so setting either one replaces the same
        /// element.
        /// </summary>
        UIElement IUIElementContent.Content
        {
            get => this.WidgetConfiguration;
            set => this.WidgetConfiguration = value;
        }

        public StackPanelWidget WithFill()
        {
            this.DisplayConfiguration.Fill = true;

            return this;
        }
    }
}
