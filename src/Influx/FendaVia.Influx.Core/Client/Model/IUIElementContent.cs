/*
 * Holds one settable UI content element together with its composition context.
 */
namespace FendaVia.Influx.Client;

public interface IUIElementContent
{
    IClientCompositionContext Context { get; }
    UIElement Content { get; set; }
}
