/*
 * Keeps an in-memory queue of notifications that clients poll for by thread name or by their own
 * client id, plus a table of client subscriptions. Producers call Notify, AppendNotification or
 * NotifyClient, which stamp each item with InfluxEnvironment.TickCount; consumers call
 * GetNotifications with the last tick they saw and get only newer items. Each write also drops
 * expired client-targeted items and stale clients. Two locks guard the list and the client table;
 * they nest only in the order notifications then clients, inside CleanOldNotifications.
 */
using FendaVia.Em2s;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Execution
{
    internal class NotificationManager : INotificationManager
    {
        /// <summary>
        /// Expiry window, subtracted from InfluxEnvironment.TickCount: 600,000,000, the tick count
        /// of 60 seconds in TimeSpan units, which the constructor sets again.
        /// </summary>
        private readonly long aliveDelayMilliseconds = 600000000L;

        public NotificationManager()
        {
            this.aliveDelayMilliseconds = TimeSpan.FromSeconds(60).Ticks;
        }

        private readonly object syncClients = new object();
        private readonly object syncNotifications = new object();
        private readonly List<NotificationItem> notifications = new List<NotificationItem>();
        private readonly Dictionary<Guid, NotificationSubcription> clients = new Dictionary<Guid, NotificationSubcription>();

        public long LastNotificationTick
        {
            get;
            private set;
        }

        /// <summary>
        /// An unknown identifier adds the given object as is; a known one only refreshes its tick
        /// and replaces its views, and the passed object's name is ignored.
        /// </summary>
        public void RegisterClientOrConfirmSubscription(NotificationSubcription subcription)
        {
            lock (syncClients)
            {
                if (this.clients.ContainsKey(subcription.Identifier))
                {
                    this.clients[subcription.Identifier].TickCount = InfluxEnvironment.TickCount;
                    this.clients[subcription.Identifier].RegisteredViews = subcription.RegisteredViews;
                    return;
                }
                clients.Add(subcription.Identifier, subcription);
            }
        }

        public NotificationSubcription GetClientSubscription(Guid clientIdentifier)
        {
            lock (syncClients)
            {
                if (clients.ContainsKey(clientIdentifier))
                {
                    return this.clients[clientIdentifier];
                }
                return null;
            }
        }

        /// <summary>
        /// Keeps one thread notification per thread name and type: this removal also clears any
        /// history built up by AppendNotification for that pair.
        /// </summary>
        public void Notify(string threadName, Notification notification)
        {
            lock (syncNotifications)
            {
                var newNotification = new NotificationItem(threadName, notification);
                notifications.RemoveAll(n => n.ThreadName == threadName && n.TypeName == newNotification.TypeName && !n.ClientIdentifier.HasValue);
                notifications.Add(newNotification);
                this.LastNotificationTick = newNotification.TickCount;

                CleanOldNotifications();
            }
        }

        /// <summary>
        /// Keeps a history per thread name and type instead of replacing. Example: with 2001
        /// matching items, one oldest is removed before adding, leaving 2001.
        /// </summary>
        public void AppendNotification(string threadName, Notification notification)
        {
            lock (syncNotifications)
            {
                var newNotification = new NotificationItem(threadName, notification);
                var sameNotifications = notifications.Where(n => n.ThreadName == threadName && n.TypeName == newNotification.TypeName && !n.ClientIdentifier.HasValue).ToList();
                var notificationsToRemove = sameNotifications.Count - 2000;
                if(notificationsToRemove > 0)
                {
                    // The list only ever grows by Add, so filtered items stay in insertion order
                    // and the first ones are the oldest.
                    var toRemove = sameNotifications.Take(notificationsToRemove); // take oldest
                    notifications.RemoveItems(toRemove);
                }
                notifications.Add(newNotification);
                this.LastNotificationTick = newNotification.TickCount;

                CleanOldNotifications();
            }
        }

        /// <summary>
        /// Keeps one notification per client and type; the client's newest replaces the older.
        /// </summary>
        public void NotifyClient(Guid clientIdentifier, Notification notification)
        {
            lock (syncNotifications)
            {
                var newNotification = new NotificationItem(clientIdentifier, notification);
                notifications.RemoveAll(n => n.TypeName == newNotification.TypeName && n.ClientIdentifier.HasValue && n.ClientIdentifier == clientIdentifier);
                notifications.Add(newNotification);
                this.LastNotificationTick = newNotification.TickCount;

                CleanOldNotifications();
            }
        }

        /// <summary>
        /// Only items strictly newer than tickCount are returned. Thread items must match
        /// threadName ignoring case, whereas Notify's replacement compares names exactly; client
        /// items must match clientIdentifier.
        /// </summary>
        public NotificationSet GetNotifications(string threadName, long tickCount, Guid clientIdentifier)
        {
            lock (syncNotifications)
            {
                var result = notifications.Where(i => i.TickCount > tickCount)
                                        .Where(i => (!i.ClientIdentifier.HasValue && i.ThreadName.Equals(threadName, StringComparison.OrdinalIgnoreCase)) || i.ClientIdentifier == clientIdentifier)
                                        .ToList();

                // The returned tick is the newest among the results, so a caller that sends it
                // back next time skips what it has already seen.
                if (result.Count > 0)
                {
                    return new NotificationSet(result.Max(n => n.TickCount), result.Select(n => n.Notification));
                }
                // With nothing new the tick is 0, not the tickCount that was passed in.
                return new NotificationSet(0, new Notification[] { });
            }
        }

        /// <summary>
        /// Runs while syncNotifications is held, then takes syncClients.
        /// </summary>
        private void CleanOldNotifications()
        {
            var limit = InfluxEnvironment.TickCount - aliveDelayMilliseconds;
            // Only client-targeted items expire by age; thread items are bounded by replacement in
            // Notify and by the 2000 cap in AppendNotification.
            this.notifications.RemoveAll(n => n.TickCount < limit && n.ClientIdentifier.HasValue);

            lock (syncClients)
            {
                // Clients that have not re-registered within the window are dropped; the values
                // are copied to a list first because the dictionary cannot change while it is
                // being enumerated.
                this.clients.Values.Where(c => c.TickCount < limit).ToList().ForEach(c => this.clients.Remove(c.Identifier));
            }
        }

        /// <summary>
        /// Thread items have a null ClientIdentifier and client items a null ThreadName, so the
        /// HasValue checks tell the two kinds apart.
        /// </summary>
        private class NotificationItem
        {
            public NotificationItem(string threadName, Notification notification)
            {
                this.ThreadName = threadName;
                this.Notification = notification;
                this.TickCount = InfluxEnvironment.TickCount;
                this.TypeName = notification.GetType().FullName;
            }

            public NotificationItem(Guid clientIdentifier, Notification notification)
            {
                this.ClientIdentifier = clientIdentifier;
                this.Notification = notification;
                this.TickCount = InfluxEnvironment.TickCount;
                this.TypeName = notification.GetType().FullName;
            }

            public Notification Notification
            {
                get;
                private set;
            }

            public long TickCount
            {
                get;
                private set;
            }

            public string ThreadName
            {
                get;
                private set;
            }

            public string TypeName
            {
                get;
                private set;
            }

            public Guid? ClientIdentifier
            {
                get;
                private set;
            }
        }
    }
}
