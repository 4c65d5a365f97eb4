using System;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// How a diagram's <see cref="Background"/> is stored: its position and size, and the id of its document in the
    /// document repository.
    /// </summary>
    public class BackgroundStorage
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Height { get; set; }

        public double Width { get; set; }

        public Guid? DocumentId { get; set; }
    }
}
