/*
 * Chooses which workflow settings apply to an event and sends start or close notification mails
 * from them. The event type's own settings are the default. They are overridden by the first
 * ancestor area, from the default hierarchy, whose attached options hold settings for that type.
 * Processing looks up settings the same way, then mails every recipient in the background.
 */
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using FendaVia.Influx.Hierarchies;

namespace FendaVia.Influx.Events
{
    public class EventWorkflowManager : IEventWorkflowManager
    {
        private readonly IHierarchyService hierarchyService;

        public EventWorkflowManager(IHierarchyService hierarchyService)
        {
            this.hierarchyService = hierarchyService;
        }

        /// <summary>
        /// Walks ancestors of the definition's entity in the order the hierarchy service returns
        /// them and stops at the first area whose options hold non-null settings for this event
        /// type; if none do, the event type's own settings are returned.
        /// </summary>
        public EventWorkflowSettings GetSettings(IEventDefinitionInstance eventDefinition)
        {
            var eventType = eventDefinition.Definition.EventType;

            var settings = eventType.WorkflowSettings;
            foreach (var options in hierarchyService.GetAncestorsUsingDefaultHierarchy<IArea>(eventDefinition.Entity.Id).Select(e => e.GetAttachedProperty<EventAreaWorkflowOptions>()).ToList())
            {
                // SingleOrDefault throws InvalidOperationException if one area lists the same
                // event type more than once.
                var eventTypeOptions = options.Elements.SingleOrDefault(e => e.EventType == eventType);
                if (eventTypeOptions != null && eventTypeOptions.WorkflowSettings != null)
                {
                    settings = eventTypeOptions.WorkflowSettings;
                    break;
                }
            }
            return settings;
        }
        /// <summary>
        /// Repeats the lookup in GetSettings for the event's entity; when neither the areas nor the
        /// event type provide settings, no mail is sent.
        /// </summary>
        public void ProcessEvent(Event @event)
        {
            var eventType = @event.Definition.EventType;
            var settings = eventType.WorkflowSettings;
            foreach (var options in hierarchyService.GetAncestorsUsingDefaultHierarchy<IArea>(@event.Entity.Id).Select(e => e.GetAttachedProperty<EventAreaWorkflowOptions>()).ToList())
            {
                var eventTypeOptions = options.Elements.SingleOrDefault(e => e.EventType == eventType);
                if (eventTypeOptions != null && eventTypeOptions.WorkflowSettings != null)
                {
                    settings = eventTypeOptions.WorkflowSettings;
                    break;
                }
            }
            if (settings != null)
                ProcessEvent(@event, settings);
        }
        private void ProcessEvent(Event @event, EventWorkflowSettings workflowSettings)
        {
            // The checks are independent: an event whose new statuses include both New and Closed
            // sends both messages, each only if that message is enabled.
            if (@event.NewStatusValues.Contains(EventStatus.New) && workflowSettings.DisseminationOptions.StartMessage.Enabled)
                SendMessage(@event, workflowSettings.DisseminationOptions, workflowSettings.DisseminationOptions.StartMessage);

            if (@event.NewStatusValues.Contains(EventStatus.Closed) && workflowSettings.DisseminationOptions.CloseMessage.Enabled)
                SendMessage(@event, workflowSettings.DisseminationOptions, workflowSettings.DisseminationOptions.CloseMessage);
        }
        private void SendMessage(Event @event, EventDisseminationOptions options, EventDisseminationMessageBody body)
        {
            // The subject and body are built on the calling thread before the task starts; only
            // the sending runs in the background.
            var mail = body.GetMessage(@event);
            // The task is not awaited, so the caller returns before any mail goes out and does not
            // see send failures; each recipient gets a separate message.
            Task.Factory.StartNew(() =>
            {
                foreach (var recipient in options.Recipients)
                {
                    EmailSender.Send(new MailMessage { Subject = mail.Subject, Body = mail.Body, To = { recipient } });
                }
            });
        }
    }
}
