/*
 * Defines the default standard event types and imports them into a configuration repository.
 * GetDefaultToImport pairs each fixed Guid with an enum value, a display name from
 * EventsResourcesUI and an optional quantity. Import<T> takes the repository's singleton
 * StandardEventTypesConfiguration and a snapshot of the existing event types. For each
 * StandardEventTypeImport, it creates the event type when its Id is absent and adds a
 * configuration item when its enum value has none. The configuration is written back only when an
 * item was added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Metadata;
using FendaVia.Influx.Events;

namespace FendaVia.Influx.Configuration.Providers
{
    public class ConfigurationStandardEventTypesProvider
    {
        /// <summary>
        /// These Ids are fixed so that repeated imports find the event types created earlier by Id
        /// instead of adding new ones. ConfigurationStandardEventTypesAutoConfigurator reads the
        /// same defaults.
        /// </summary>
        public static readonly Guid InvalidDataEventId = new Guid("4877DCEB-1D37-47AF-AC07-5EDEF93F5564");
        public static readonly Guid MissingDataEventId = new Guid("4E200B56-A0E4-4047-B2A0-423235E867B5");
        public static readonly Guid OverflowEventId = new Guid("4FA424CE-9039-492E-AD20-FABAB63B821D");
        public static readonly Guid PumpEventId = new Guid("5B9B3D30-409E-428E-A31A-B4FBACB55E1E");
        public static readonly Guid LevelEventId = new Guid("E58DB19F-84BF-486F-BD0D-1EB801C06BDB");
        public static readonly Guid FlowEventId = new Guid("43F565C5-1648-43FB-B877-4CD9C3A1FE4F");
        public static readonly Guid VolumeEventId = new Guid("C3AD15C5-802F-441E-BD0A-CA24013CB215");
        public static readonly Guid PumpingStationEventId = new Guid("4854CEC4-37BE-46BA-9D22-B4014906313D");
        public static readonly Guid SpilloverEventId = new Guid("F0D8F700-494E-4E09-ADB4-6CE7C3A645DA");
        public static readonly Guid HeightEventId = new Guid("57249514-AD52-48EF-BFA7-D3AB5C595B9F");
        public static readonly Guid CatchpitInletEventId = new Guid("0D621E4B-DE0D-4C8F-8427-02C038D70006");

        public static List<StandardEventTypeImport> GetDefaultToImport()
        {
            // A new list is built on each call, so callers may change it freely. Three of the
            // eleven entries (InvalidData, MissingData, Spillover) carry no qualification
            // quantity.
            return new List<StandardEventTypeImport>
            {
                new StandardEventTypeImport(InvalidDataEventId, StandardEventTypes.InvalidData,
                    EventsResourcesUI.EventTypeInvalidData, null),
                new StandardEventTypeImport(MissingDataEventId, StandardEventTypes.MissingData,
                    EventsResourcesUI.EventTypeMissingData, null),
                new StandardEventTypeImport(OverflowEventId, StandardEventTypes.Overflow,
                    EventsResourcesUI.EventTypeOverflow, StandardQuantities.Duration),
                new StandardEventTypeImport(PumpEventId, StandardEventTypes.Pump, EventsResourcesUI.EventTypePump,
                    StandardQuantities.Duration),
                new StandardEventTypeImport(LevelEventId, StandardEventTypes.Level, EventsResourcesUI.EventTypeLevel,
                    StandardQuantities.WaterColumnHeight),
                new StandardEventTypeImport(FlowEventId, StandardEventTypes.Flow, EventsResourcesUI.EventTypeFlow,
                    StandardQuantities.Flow),
                new StandardEventTypeImport(VolumeEventId, StandardEventTypes.Volume, EventsResourcesUI.EventTypeVolume,
                    StandardQuantities.Volume),
                new StandardEventTypeImport(PumpingStationEventId, StandardEventTypes.PumpingStation,
                    EventsResourcesUI.EventTypePumpingStation, StandardQuantities.Duration),
                new StandardEventTypeImport(SpilloverEventId, StandardEventTypes.Spillover,
                    EventsResourcesUI.EventTypeSpillover, null),
                new StandardEventTypeImport(HeightEventId, StandardEventTypes.Height, EventsResourcesUI.EventTypeHeight,
                    StandardQuantities.WaterColumnHeight),
                new StandardEventTypeImport(CatchpitInletEventId, StandardEventTypes.CatchpitInlet,
                    EventsResourcesUI.EventTypeCatchpitInlet, StandardQuantities.Percent)
            };
        }

        public void Import<T>(IConfigurationRepository repository, IModelMetadata modelMetadata, IEnumerable<T> entities)
        {
            bool isChanged = false;
            var standardEventConfiguration = repository.GetSingletonEntity<StandardEventTypesConfiguration>();
            // The snapshot is taken once, so event types added during this call are not in it.
            // ToList also keeps the repository query from running again in every Import call.
            var existingStandardEventTypes = repository.GetEntities<StandardEventType>(modelMetadata).ToList();

            // Items of any other type in entities are skipped, so nothing happens unless the
            // sequence holds StandardEventTypeImport objects.
            foreach (var eventTypeImport in entities.OfType<StandardEventTypeImport>())
            {
                // The |= operator evaluates Import for every item, even after isChanged is already
                // true.
                isChanged |= Import(repository, standardEventConfiguration, existingStandardEventTypes, eventTypeImport);
            }

            if (isChanged)
            {
                repository.Update(standardEventConfiguration);
            }
        }

        private bool Import(IConfigurationRepository repository, StandardEventTypesConfiguration standardEventConfiguration,
            IEnumerable<StandardEventType> existingStandardEventTypes, StandardEventTypeImport eventTypeImport)
        {
            // Event types are matched by Id, and configuration items by enum value. The two
            // lookups are independent, so an existing type can still get a new item, and a new
            // type can meet an existing item.
            var eventType = existingStandardEventTypes.FirstOrDefault(q => q.Id == eventTypeImport.Id);
            if (eventType == null)
            {
                eventType = new StandardEventType()
                {
                    Id = eventTypeImport.Id,
                    Name = eventTypeImport.Name,
                    Quantity = eventTypeImport.QualificationQuantity
                };
                repository.Add(eventType);
            }

            var standardEventTypesConfigurationItem =
                standardEventConfiguration.EventTypesItems.FirstOrDefault(i => i.EventTypeEnum == eventTypeImport.EventType);
            // Only a new item returns true. Adding a new event type alone leaves the configuration
            // entity unchanged, so no Update follows from it.
            if (standardEventTypesConfigurationItem == null)
            {
                standardEventTypesConfigurationItem = new StandardEventTypesConfigurationItem();
                standardEventTypesConfigurationItem.EventTypeEnum = eventTypeImport.EventType;
                standardEventTypesConfigurationItem.EventType = eventType;
                standardEventConfiguration.EventTypesItems.Add(standardEventTypesConfigurationItem);
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Immutable description of one default event type, whose values are set only through the
    /// constructor. QualificationQuantity is null for types without a quantity, and it becomes the
    /// new StandardEventType's Quantity.
    /// </summary>
    public class StandardEventTypeImport
    {
        public StandardEventTypeImport(Guid id, StandardEventTypes type, string name, StandardQuantities? qualificationQuantity)
        {
            EventType = type;
            Id = id;
            Name = name;
            QualificationQuantity = qualificationQuantity;
        }

        public StandardEventTypes EventType { get; private set; }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public StandardQuantities? QualificationQuantity { get; private set; }
    }
}
