/*
 * Loads every Quantity from the entity store once, at construction, and answers lookups by Guid id
 * or, for standard quantities, by type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;

namespace FendaVia.Influx.Execution
{
    class QuantityService : IQuantityService
    {
        private readonly Dictionary<Guid, Quantity> allQuantities;
        private readonly Dictionary<string, StandardQuantity> standardQuantities;

        public QuantityService(IEntityStore entityStore)
        {
            var quantities = entityStore.GetEntities<Quantity>();
            allQuantities = quantities.ToDictionary(q => q.Id);
            // ToDictionary throws on duplicate ids or duplicate Type strings, so construction
            // fails if the store holds either.
            standardQuantities = quantities.OfType<StandardQuantity>().ToDictionary(q => q.Type);
        }

        public Quantity GetQuantity(Guid quantityId)
        {
            if (!allQuantities.TryGetValue(quantityId, out Quantity result))
            {
                return null;
            }

            return result;
        }

        public StandardQuantity GetQuantity(StandardQuantities quantity)
        {
            // The enum member name is the key and must equal a StandardQuantity's Type; a missing
            // key throws, unlike the Guid overload, which returns null.
            return standardQuantities[quantity.ToString()];
        }
    }
}
