namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// The background image of a diagram: its document and where it is drawn.
    /// </summary>
    public class Background
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Height { get; set; }

        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the image document.
        /// </summary>
        public Document Document { get; set; }
    }
}
