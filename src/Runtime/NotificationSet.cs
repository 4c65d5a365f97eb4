/*
 * Result of one poll: the notifications found, copied into a list when constructed, and the tick
 * the caller should send back to get only newer ones.
 */
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Execution
{
    public class NotificationSet
    {
        public NotificationSet(long tickCount, IEnumerable<Notification> notifications)
        {
            this.TickCount = tickCount;
            this.Notifications = notifications.ToList();
        }

        public long TickCount
        {
            get;
            private set;
        }

        public List<Notification> Notifications
        {
            get;
            private set;
        }
    }
}
