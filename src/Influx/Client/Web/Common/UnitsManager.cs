namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using FendaVia.Influx.DataServices;
    using FendaVia.Influx.Execution;
    using System;
    using System.Linq;

    /// <summary>
    /// In charge of providing supported unit for client/server
    /// </summary>
    public class UnitsManager : IUnitsManager
    {
        private readonly IExecutionEntityStore entityStore;
        private ILookup<Dimension, ClientUnit> clientUnitsGroupByDimension;
        private ILookup<Dimension, Unit> unitsGroupByDimension;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitsManager"/> class.
        /// </summary>
        /// <param name="entityStore">The entity store.</param>
        public UnitsManager(IExecutionEntityStore entityStore)
        {
            this.entityStore = entityStore;
            // Units are loaded once, here. Units added to the store later are not seen by this
            // instance.
            Initialize();
        }

        /// <inheritdoc/>
        public ClientUnit[] GetQuantityClientUnits(Quantity quantity)
        {
            // A null quantity, unit or dimension, or a dimension with no units, gives an empty
            // array rather than null.
            if (quantity?.Unit?.Dimension == null || !this.clientUnitsGroupByDimension.Contains(quantity.Unit.Dimension))
            {
                return Array.Empty<ClientUnit>();
            }

            return this.clientUnitsGroupByDimension[quantity.Unit.Dimension].ToArray();
        }

        /// <inheritdoc/>
        public Unit[] GetQuantityUnits(Quantity quantity)
        {
            if (quantity?.Unit?.Dimension == null || !this.unitsGroupByDimension.Contains(quantity.Unit.Dimension))
            {
                return Array.Empty<Unit>();
            }

            // Each call returns a new array, so callers may change it freely.
            return this.unitsGroupByDimension[quantity.Unit.Dimension].ToArray();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <exception cref="System.NotSupportedException">Thrown when there is unit without dimension.</exception>
        private void Initialize()
        {
            var units = this.entityStore.GetEntities<Unit>();

            // A single unit without a dimension stops construction. The message lists every such
            // unit name joined with "-".
            if (units.Any(u => u.Dimension == null))
            {
                // yes it is considered as an configuration error
                var unitNames = units.Where(u => u.Dimension == null).Select(u => u.Name);
                throw new System.NotSupportedException(DataServiceResources.InvalidUnitConfiguationMissingDimension.FormatCurrentCulture(string.Join("-", unitNames)));
            }

            // Units are grouped by dimension so that a quantity's alternatives are every unit
            // sharing its unit's dimension.
            this.clientUnitsGroupByDimension = units.ToLookup(u => u.Dimension, u => new ClientUnit(u));
            this.unitsGroupByDimension = units.ToLookup(u => u.Dimension, u => u);
        }
    }
}
