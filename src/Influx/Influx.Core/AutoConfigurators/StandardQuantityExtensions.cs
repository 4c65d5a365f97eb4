/*
 * Finds the standard quantity entity whose Type string equals the enum member's name, taken from
 * either an auto-configuration context or a validation context's entity store.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.AutoConfigurators
{
    public static class StandardQuantityExtensions
    {
        public static StandardQuantity? GetQuantity(this IAutoConfigurationVersionContext context,
            StandardQuantities quantityEnum) => context.Entities
            .OfType<StandardQuantity>()
            .GetStandardQuantity(quantityEnum);

        public static StandardQuantity? GetQuantity(this IConfigurationVersionObjectValidationContext context,
            StandardQuantities quantityEnum) => context.EntityStore
            .OfType<StandardQuantity>()
            .GetStandardQuantity(quantityEnum);

        /// <summary>
        /// SingleOrDefault returns null when no entity matches and throws InvalidOperationException
        /// when more than one matches.
        /// </summary>
        private static StandardQuantity? GetStandardQuantity(this IEnumerable<StandardQuantity> quantities,
            StandardQuantities standardQuantitiesEnum) => quantities.SingleOrDefault(quantity => quantity.Type == standardQuantitiesEnum.ToString());
    }
}
