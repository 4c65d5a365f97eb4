using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Influx.DataServices;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    /// A flux diagram: a drawing of the flows between the entities, attached to hierarchy nodes.
    /// </summary>
    public class FluxDiagram
    {
        public FluxDiagram()
        {
        }

        public FluxDiagram(FluxDiagramItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            Id = item.Id;
            Name = item.Name;
            Description = item.Description;
            Parents = item.Parents;
            Diagram = item.Diagram;
        }

        /// <summary>
        /// Gets or sets the id (<see cref="Guid.Empty"/> for a diagram not saved yet).
        /// </summary>
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public IEnumerable<FluxDiagramParent> Parents { get; set; }

        public Diagram Diagram { get; set; }

        /// <summary>
        /// Creates an unsaved copy of <paramref name="fluxDiagram"/>, attached to no hierarchy node (a node shows one
        /// flux diagram only), with the same drawing and a copy of its background document (saved as a new document, so
        /// that deleting one diagram leaves the other's background).
        /// </summary>
        public static FluxDiagram Copy(FluxDiagram fluxDiagram)
        {
            if (fluxDiagram == null)
            {
                throw new ArgumentNullException(nameof(fluxDiagram));
            }

            return new FluxDiagram
            {
                Id = Guid.Empty,
                Name = fluxDiagram.Name + " - copy",
                Description = fluxDiagram.Description,
                Parents = Enumerable.Empty<FluxDiagramParent>(),
                Diagram = fluxDiagram.Diagram == null
                    ? null
                    : new Diagram
                    {
                        Content = fluxDiagram.Diagram.Content,
                        Background = fluxDiagram.Diagram.Background == null
                            ? null
                            : new Background
                            {
                                X = fluxDiagram.Diagram.Background.X,
                                Y = fluxDiagram.Diagram.Background.Y,
                                Height = fluxDiagram.Diagram.Background.Height,
                                Width = fluxDiagram.Diagram.Background.Width,
                                Document = fluxDiagram.Diagram.Background.Document == null
                                    ? null
                                    : new Document
                                    {
                                        FileName = fluxDiagram.Diagram.Background.Document.FileName,
                                        ObjectId = fluxDiagram.Diagram.Background.Document.ObjectId,
                                        MimeType = fluxDiagram.Diagram.Background.Document.MimeType,
                                        Description = fluxDiagram.Diagram.Background.Document.Description,
                                        DocumentContent = fluxDiagram.Diagram.Background.Document.DocumentContent
                                    }
                            }
                    }
            };
        }
    }
}
