/*
 * Adds the default standard event types to a configuration and links each one to its enum value in
 * the StandardEventTypesConfiguration entity. Each default from
 * ConfigurationStandardEventTypesProvider goes through Import. Import creates the event type when
 * its Id is missing and adds a configuration item when its enum value has none. The configuration
 * entity is saved only if at least one item was added.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.Configuration;

namespace FendaVia.Influx.Configuration.Providers
{
    public class ConfigurationStandardEventTypesAutoConfigurator : IConfigurationVersionAutoConfigurator
    {
        public void Configure(IAutoConfigurationVersionContext context)
        {
            StandardEventTypesConfiguration standardEventConfiguration = context.Entities.OfType<StandardEventTypesConfiguration>().SingleOrDefault();
            bool isChanged = false;
            var existingStandardEventTypes = context.Entities.OfType<StandardEventType>();

            foreach (var eventTypeImport in ConfigurationStandardEventTypesProvider.GetDefaultToImport())
            {
                // The |= operator on bool evaluates its right side every time, so every default is
                // imported even after a change has been recorded.
                isChanged |= Import(context, standardEventConfiguration, existingStandardEventTypes, eventTypeImport);
            }

            if (isChanged)
            {
                context.UpdateEntity(standardEventConfiguration);
            }
        }

        private bool Import(IAutoConfigurationVersionContext repository, StandardEventTypesConfiguration standardEventConfiguration,
            IEnumerable<StandardEventType> existingStandardEventTypes, StandardEventTypeImport eventTypeImport)
        {
            var eventType = existingStandardEventTypes.FirstOrDefault(q => q.Id == eventTypeImport.Id);
            if (eventType == null)
            {
                eventType = new StandardEventType()
                {
                    Id = eventTypeImport.Id,
                    Name = eventTypeImport.Name,
                    Quantity = eventTypeImport.QualificationQuantity
                };
                repository.AddEntity(eventType);
            }

            var standardEventTypesConfigurationItem =
                standardEventConfiguration.EventTypesItems.FirstOrDefault(i => i.EventTypeEnum == eventTypeImport.EventType);
            // An existing item for this enum value is left untouched, even if it points at another
            // event type. Only a new item counts as a change; a newly added event type alone does
            // not.
            if (standardEventTypesConfigurationItem == null)
            {
                standardEventConfiguration.EventTypesItems.Add(new StandardEventTypesConfigurationItem()
                {
                    EventTypeEnum = eventTypeImport.EventType,
                    EventType = eventType
                });
                return true;
            }

            return false;
        }
    }
}
