namespace FendaVia.Influx.Client;

/// <summary>
/// Marks what composes the client view of an entity (details content, labels, tooltips); the client service runs the
/// composers registered for the entity's type.
/// </summary>
public interface IClientEntityComposer
{
}
