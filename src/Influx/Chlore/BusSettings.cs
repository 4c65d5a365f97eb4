/*
 * Holds host, virtual host, login and queue settings, and each property keeps its default until it
 * is assigned.
 */
namespace FendaVia.Influx;

public class BusSettings
{
    public string Host { get; set; } = "localhost";
    public string VirtualHost { get; set; } = "/";
    public string UserName { get; set; } = "guest";
    public string Password { get; set; } = "guest";
    public string Queue { get; set; } = "event-listener";
}
