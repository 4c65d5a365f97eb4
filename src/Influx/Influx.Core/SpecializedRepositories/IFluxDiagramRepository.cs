using System;
using System.Collections.Generic;
using FendaVia.Influx.Client;

namespace FendaVia.Influx.SpecializedRepositories
{
    /// <summary>
    ///     Represents a flux diagram repository service.
    /// </summary>
    public interface IFluxDiagramRepository
    {
        /// <summary>
        ///     Gets all (summarized) flux diagram from repository.
        /// </summary>
        IReadOnlyList<FluxDiagram> GetAll();

        /// <summary>
        ///     Get exhaustive flux diagram data by supplying specified unique identifier.
        /// </summary>
        /// <param name="fluxDiagramId">The flux diagram unique identifier.</param>
        FluxDiagram Get(Guid fluxDiagramId);

        /// <summary>
        ///     Add or update a <see cref="FluxDiagram" />
        /// </summary>
        /// <param name="fluxDiagram">The flux diagram to save.</param>
        void Save(FluxDiagram fluxDiagram);

        /// <summary>
        ///     Delete a <see cref="FluxDiagram" />
        /// </summary>
        /// <param name="fluxDiagram">The flux diagram to delete.</param>
        void Delete(FluxDiagram fluxDiagram);
    }
}
