/*
 * Raises NotificationAdded for each new message and its type, then raises NotificationRemoved for
 * it about five seconds later without the caller waiting. Success, Error, Info and Warning only
 * choose the type.
 */
using BrariZo.Factories;
using BrariZo.Models;
using Type = Domain.Models.NotificationType;

namespace BrariZo.Services;

public class NotificationService : INotificationService
{
    public event Action<NotificationModel> NotificationAdded;
    public event Action<NotificationModel> NotificationRemoved;

    public NotificationModel Notify(string message, Type type)
    {
        const int NOTIFICATION_APPEARING_TIME = 5000;

        var notification = new NotificationModel { Message = message, Type = type };
        NotificationAdded?.Invoke(notification);

        // The delay is not awaited. If RemoveNotification is also called directly, subscribers see
        // NotificationRemoved twice for the same notification.
        Task.Delay(NOTIFICATION_APPEARING_TIME).ContinueWith(_ => RemoveNotification(notification));
        return notification;
    }

    public void RemoveNotification(NotificationModel notification)
    {
        NotificationRemoved?.Invoke(notification);
    }

    public NotificationModel Success(string message)
    {
        return Notify(message, Type.Success);
    }

    public NotificationModel Error(string message)
    {
        return Notify(message, Type.Error);
    }

    public NotificationModel Info(string message)
    {
        return Notify(message, Type.Information);
    }

    public NotificationModel Warning(string message)
    {
        return Notify(message, Type.Warning);
    }
}
