/*
 * UI element that exposes its child elements as an array.
 */
namespace FendaVia.Influx.Client;

public interface IUIElementContainer
{
    UIElement[] Children { get; }
}
