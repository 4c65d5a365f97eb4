using System;

namespace FendaVia.Influx.Execution
{
    /// <summary>
    /// Represents the service that stores broadcast notifications.
    /// </summary>
    /// <remarks>
    /// Notifications are organized in thread groups, with a sequential ID that allows sender and client to be certain of getting all notifications only once.
    /// </remarks>
    public interface INotificationManager
    {
        /// <summary>
        /// Gets the identifier of the last notification.
        /// </summary>
        /// <remarks>
        /// Sequential identifier of the notification sent in all the thread groups.
        /// </remarks>
        long LastNotificationTick { get; }

        /// <summary>
        /// Register a <see cref="NotificationSubcription"/> client.
        /// </summary>
        /// <param name="subcription">The subscription. If it already exists, confirm the subscription instead.</param>
        void RegisterClientOrConfirmSubscription(NotificationSubcription subcription);

        /// <summary>
        /// Gets a client subscription.
        /// </summary>
        /// <param name="clientIdentifier">Client identifier.</param>
        /// <returns>The client subscription.</returns>
        NotificationSubcription GetClientSubscription(Guid clientIdentifier);

        /// <summary>
        /// Notifies the specified notification in the specified thread.
        /// </summary>
        /// <param name="threadName">Name of the thread of notification. A null or empty value sends the notification to all registered clients.</param>
        /// <param name="notification">The notification to send.</param>
        void Notify(string threadName, Notification notification);

        /// <summary>
        /// Notifies the specified notification in the specified thread and prepare it to be sent in next sequential notification request tick count.
        /// </summary>
        /// <param name="threadName">Name of the thread of notification. A null or empty value sends the notification to all registered clients.</param>
        /// <param name="notification">The notification to append.</param>
        void AppendNotification(string threadName, Notification notification);

        /// <summary>
        /// Notifies the specified notification directly to a registered client.
        /// </summary>
        /// <remarks>These notifications are designed to congest the standards thread notifications flow as less as possible.</remarks>
        /// <param name="clientIdentifier">Identifier of the client that subscribed to the notification service. Notification does nothing if the client has not subscribed.</param>
        /// <param name="notification">The notification to send.</param>
        void NotifyClient(Guid clientIdentifier, Notification notification);

        /// <summary>
        /// Gets a notification set from the specified thread group after the specified tick count.
        /// </summary>
        /// <param name="threadName">Name of the thread of notification.</param>
        /// <param name="tickCount">Tick count from which getting notifications.</param>
        /// <param name="clientIdentifier">Identifier of the client to get the notification set for, or Guid.Empty for unregistered clients.</param>
        /// <returns>The notification set.</returns>
        NotificationSet GetNotifications(string threadName, long tickCount, Guid clientIdentifier);
    }
}
