/*
 * UI element that keeps the composition context it was built with. The context is left out of both
 * Newtonsoft and System.Text.Json output and stays null after the parameterless constructor.
 */
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Client
{
    public abstract class UIElementWithContext : UIElement
    {
        protected UIElementWithContext()
        {
        }

        public UIElementWithContext(IClientCompositionContext context)
        {
            this.Context = context;
        }

        [Newtonsoft.Json.JsonIgnore]
        [JsonIgnore]
        public IClientCompositionContext Context { get; }
    }
}
