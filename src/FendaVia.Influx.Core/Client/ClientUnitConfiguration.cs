/*
 * Builds one client configuration for each quantity that has a storage unit, listing that storage
 * unit, a display unit and every unit of the same dimension. GetDefaultConfigurationOfUnits loads
 * all units and quantities from the entity store and rejects the whole set if any unit lacks a
 * dimension. It then looks up the persistable DisplayConfiguration property metadata once and
 * reads each quantity's display unit through it, falling back to the storage unit. The results are
 * sorted by quantity name.
 */
namespace FendaVia.Influx.Client
{
    using FendaVia.Em2s;
    using FendaVia.Em2s.Metadata;
    using FendaVia.Influx.Execution;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ClientUnitConfiguration
    {
        /// <summary>
        /// ValueNames and units are copied into new lists, so later changes to the quantity or to
        /// the passed sequence do not affect this configuration.
        /// </summary>
        public ClientUnitConfiguration(Quantity quantity, ClientUnit storageUnit, ClientUnit displayUnit, IEnumerable<ClientUnit> units)
        {
            this.Id = quantity.Id;
            this.Name = quantity.Name;

            this.StorageUnit = storageUnit;
            this.DisplayUnit = displayUnit;
            this.ValueNames = quantity.ValueNames.ToList();
            this.Units = units.ToList();
            this.Mnemonic = quantity.Mnemonic;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public ClientUnit StorageUnit { get; private set; }

        /// <summary>
        /// Only DisplayUnit has a public setter; every other member is fixed at construction.
        /// </summary>
        public ClientUnit DisplayUnit { get; set; }

        public List<ClientUnit> Units { get; private set; }

        public List<ValueName> ValueNames { get; private set; }

        public string Mnemonic { get; private set; }

        /// <summary>
        /// Get all unit configuration in the Project Db instance
        /// with unit converter
        /// </summary>
        /// <returns> Unit configurations ordered by quantity name</returns>
        public static ClientUnitConfiguration[] GetDefaultConfigurationOfUnits(IExecutionEntityStore entityStore)
        {
            List<ClientUnitConfiguration> unitPairConvertQuantity = new List<ClientUnitConfiguration>();

            List<Unit> units = entityStore.GetEntities<Unit>().ToList();
            List<Quantity> quantities = entityStore.GetEntities<Quantity>().ToList();

            // A single unit without a dimension aborts the whole call, because compatible units
            // are matched by dimension id further down. The message joins the names of all
            // offending units with '-'; for units named A and B, it reads "Invalid unit
            // configuration 'A-B', dimension is missing".
            if (units.Any(u => u.Dimension == null))
            {
                IEnumerable<string> unitWithMissingDimension = units.Where(u => u.Dimension == null).Select(u => u.Name);
                throw new NotSupportedException("Invalid unit configuration '" + string.Join("-", unitWithMissingDimension) + "', dimension is missing");
            }

            PropertyMetadata displayConfigurationProperty = GetDisplayConfigurationProperty(entityStore, quantities);

            // Quantities without a storage unit are skipped and do not appear in the result.
            foreach (Quantity quantity in quantities.Where(e => e.Unit != null))
            {
                List<Unit> compatibleUnits = new List<Unit>();
                // A storage unit without a dimension leaves the compatible list empty instead of
                // throwing.
                if (quantity.Unit?.Dimension != null)
                {
                    // Compatible units are the loaded units that share the storage unit's
                    // dimension id.
                    compatibleUnits = units.Where(u => u.Dimension.Id == quantity.Unit.Dimension.Id).ToList();
                }
                Unit displayUnit = GetConfigurationDisplayUnit(quantity, displayConfigurationProperty);

                unitPairConvertQuantity.Add(new ClientUnitConfiguration(quantity: quantity, storageUnit: new ClientUnit(quantity.Unit), displayUnit:new ClientUnit( displayUnit),
                    units:compatibleUnits.Select(u=> new ClientUnit(u))));
            }
            // Sorting uses the default string comparer on the quantity name.
            return unitPairConvertQuantity.OrderBy(e => e.Name).ToArray();
        }

        /// <summary>
        /// Returns null early for an empty quantity list, without asking for the metadata service.
        /// Otherwise it picks the Quantity property that is configuration-persistable and whose
        /// data member name is DisplayConfiguration. SingleOrDefault returns null if there is no
        /// match and throws if there is more than one.
        /// </summary>
        private static PropertyMetadata GetDisplayConfigurationProperty(IExecutionEntityStore entityStore, List<Quantity> quantities)
        {
            if (quantities.Count == 0)
            {
                return null;
            }

            var entityTypeMetadata = entityStore.GetService<IModelMetadata>().GetTypeMetadata(typeof(Quantity));
            var entity = quantities[0];
            var displayConfigurationProperty = entityTypeMetadata.Properties
               .SingleOrDefault(p =>
                    p.IsConfigurationPersistable
                    && p.DataMemberName == nameof(Quantity.DisplayConfiguration));
            return displayConfigurationProperty;
        }

        /// <summary>
        /// Returns the storage unit in any of these cases: the property metadata is null, the read
        /// value is not a QuantityDisplayConfiguration, or that configuration has no DisplayUnit.
        /// </summary>
        private static Unit GetConfigurationDisplayUnit(Quantity quantity, PropertyMetadata displayConfigurationProperty)
        {
            if (displayConfigurationProperty is null)
            {
                return quantity.Unit;
            }
            var d = displayConfigurationProperty.GetValue(quantity) as QuantityDisplayConfiguration;
            var displayUnit = d?.DisplayUnit;
            return displayUnit ?? quantity.Unit;
        }
    }
}
