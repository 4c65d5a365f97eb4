/*
 * Abstract base for widgets; both constructors forward to UIElementWithContext, with or without a
 * context.
 */
namespace FendaVia.Influx.Client
{
    public abstract class Widget : UIElementWithContext
    {
        protected Widget() : base()
        {
        }
        protected Widget(IClientCompositionContext context) : base(context)
        {
        }
    }
}
