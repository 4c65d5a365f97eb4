/*
 * Registers form metadata for the event configuration entities and their nested settings types.
 * Configure makes one ForType registration per type, each passing UseExplicitShow and then naming
 * members through chained Show calls. Types reached through a listed member, such as
 * WorkflowSettings and DisseminationOptions, each get their own registration listing their
 * members.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Events.CatchpitInlet;
using Lordetro.Em2s.Configuration.Services;

namespace FendaVia.Influx.Entities
{
    public class EventConfigurationFormBuilder : IFormMetadataBuilder
    {
        #region Overrides

        /// <summary>
        /// Checks the service first, then registers the types one after another on that same
        /// service.
        /// </summary>
        public void Configure(IFormMetadataService metadataService)
        {
            ValidationHelper.IsNotNull(metadataService);



            // EventType lists only WorkflowSettings, whose type EventWorkflowSettings is
            // registered further down.
            metadataService.ForType<EventType>(AllFieldsBehavior.UseExplicitShow)
                .Show(e => e.WorkflowSettings);

            // StandardEventType has its own registration, which lists Quantity.
            metadataService.ForType<StandardEventType>(AllFieldsBehavior.UseExplicitShow)
                .Show(e => e.Quantity);

            // Lists twelve members of EventConfiguration, including the Severities collection,
            // whose element type is registered next.
            metadataService.ForType<EventConfiguration>(AllFieldsBehavior.UseExplicitShow)
                .Show(p => p.EventType)
                .Show(p => p.EventCategory)
                .Show(p => p.DefaultSeverity)
                .Show(p => p.AutoCloseDuration)
                .Show(p => p.InputTimeSeries)
                .Show(p => p.Conditions)
                .Show(p => p.EventQuantificationMethod)
                .Show(p => p.MinimalDetectionDuration)
                .Show(p => p.OccurenceQuantificationMethod)
                .Show(p => p.Severities)
                .Show(p => p.EndAdditionalMessage)
                .Show(p => p.StartAdditionalMessage)
                ;

            // Each severity entry pairs a Condition with the Severity it stands for.
            metadataService.ForType<EventConfigurationSeverity>(AllFieldsBehavior.UseExplicitShow)
                .Show(e => e.Condition)
                .Show(e => e.Severity)
                ;

            metadataService.ForType<EventWorkflowSettings>(AllFieldsBehavior.UseExplicitShow)
                .Show(e => e.DisseminationOptions);

            metadataService.ForType<EventDisseminationOptions>(AllFieldsBehavior.UseExplicitShow)
                .Show(e => e.Recipients)
                .Show(e => e.StartMessage)
                .Show(e => e.CloseMessage)
                ;

            metadataService.ForType<EventDisseminationMessageBody>(AllFieldsBehavior.UseExplicitShow)
                .Show(e => e.Enabled)
                .Show(e => e.Subject)
                .Show(e => e.Body)
                .Show(e => e.UserCanChangeMessageContent)
                ;


            // Pairs an EventType with WorkflowSettings, reusing the EventWorkflowSettings
            // registration above.
            metadataService.ForType<EventAreaWorkflowOptionsElement>(AllFieldsBehavior.UseExplicitShow)
                .Show(e => e.EventType)
                .Show(e => e.WorkflowSettings)
                ;

            // The catchpit inlet global settings list CloggingThresholds as their only member.
            metadataService.ForType<CatchpitInletEventGlobalSettings>(AllFieldsBehavior.UseExplicitShow)
                .Show(e => e.CloggingThresholds)
                ;
        }

        #endregion Overrides

    }
}
