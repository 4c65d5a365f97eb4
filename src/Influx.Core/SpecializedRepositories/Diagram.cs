namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// The drawing of a flux diagram: its content (the client's JSON description of the drawn items) and its background.
    /// </summary>
    public class Diagram
    {
        public string Content { get; set; }

        public Background Background { get; set; }
    }
}
