/*
 * Maps each StandardEventTypes value to a StandardEventType entity reference and persists that
 * mapping through data contract serialization. Validate adds errors to the context for items with
 * no reference and for any enum name with no item. CheckStandardEventTypesForExecution checks the
 * same coverage, but it throws at the first gap and ignores references.
 * GetStandardEventTypeReference looks up the reference for one enum value.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Influx.Configuration;
using FendaVia.Influx.Events;

using ConfigurationResources = FendaVia.Influx.Configuration.ConfigurationResources;

namespace FendaVia.Influx;

[DataContract(Namespace = InflexHelper.InfluxNamespace)]
[LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.StandardEventTypesConfiguration))]
public class StandardEventTypesConfiguration : InfluxSettingsEntity, IContextualValidatableObject
{
    /// <summary>
    /// The collection starts empty, so a new instance fails both coverage checks until it holds one
    /// item for each StandardEventTypes name, InvalidData included.
    /// </summary>
    public StandardEventTypesConfiguration() { EventTypesItems = new Collection<StandardEventTypesConfigurationItem>(); }

    [DataMember]
    [LocalizableDisplayName(typeof(EventsResourcesUI), nameof(EventsResourcesUI.EventTypesItems))]
    [ConfigurationPersistable]
    public Collection<StandardEventTypesConfigurationItem>
        EventTypesItems { get; set; }

    public void Validate(IObjectValidationContext context)
    {
        // A null reference gets a generic required-reference error. Otherwise the context checks
        // that the reference is set.
        foreach (var eventTypesConfigurationItem in EventTypesItems)
        {
            if (eventTypesConfigurationItem.EventTypeReference == null)
            {
                var message = StringHelper.FormatCurrentCulture(
                    ConfigurationResources.EntityReferenceIsRequired,
                    EventsResources.StandardEventTypesConfiguration);
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.ObjectModelError, message));
            }
            else
            {
                context.CheckEntityReferenceIsNotNull(this, eventTypesConfigurationItem.EventTypeReference);
            }
        }

        //Check is all EventTypes are configured
        var names = Enum.GetNames(typeof(StandardEventTypes));

        // Coverage is matched by enum name string. With three names and items for only two of
        // them, one error is added. Duplicate items for one value pass this check.
        foreach (var enumName in names)
        {
            if (EventTypesItems.Where(e => e.EventTypeEnum.ToString() == enumName)
                    .Count() == 0)
                context.AddError(new ObjectValidationError(ObjectValidationErrorType.ObjectModelError,
                    StringHelper.FormatCurrentCulture(EventsResources.StandardEventTypeNotConfigured,
                        enumName)));
        }
    }

    internal EntityReference<StandardEventType> GetStandardEventTypeReference(
        StandardEventTypes quantityEnum)
    {
        // If two items share the value, SingleOrDefault throws InvalidOperationException. If no
        // item matches, the NotSupportedException below is thrown.
        var standardEventTypesConfigurationItem
            = EventTypesItems.SingleOrDefault(q => q.EventTypeEnum == quantityEnum);
        if (standardEventTypesConfigurationItem != null)
            return standardEventTypesConfigurationItem.EventTypeReference;

        throw new NotSupportedException(
            StringHelper.FormatCurrentCulture(SystemResources.PropertyNotFound,
                quantityEnum.ToString()));
    }

    /// <summary>
    /// Throws at the first enum name with no item. Item references are not examined here.
    /// </summary>
    internal void CheckStandardEventTypesForExecution()
    {
        foreach (var enumName in Enum.GetNames(typeof(StandardEventTypes)))
        {
            if (EventTypesItems.Where(e => e.EventTypeEnum.ToString() == enumName)
                    .Count() == 0)
                throw new NotSupportedException(
                    StringHelper.FormatCurrentCulture(EventsResources.StandardEventTypeNotConfigured,
                        enumName));
        }
    }
}
