/*
 * Describes a requested status change: the target status, fixed at construction, plus optional
 * user comments that start empty.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Events
{
    public sealed class EventStatusChangeInfo
    {
        public EventStatusChangeInfo(EventStatus newStatus)
        {
            // Starting at an empty string, together with the setter's null check, keeps
            // UserComments non-null for readers.
            userComments = string.Empty;
            this.newStatus = newStatus;
        }

        private string userComments;
        public string UserComments
        {
            get { return userComments; }
            set
            {
                ValidationHelper.IsNotNull(value);
                userComments = value;
            }
        }

        private readonly EventStatus newStatus;
        public EventStatus NewStatus
        {
            get { return newStatus; }
        }
    }
}
