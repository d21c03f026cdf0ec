/*
 * Creates NotificationModel entries of a given type, with shortcuts for success, error, info and
 * warning, and raises NotificationAdded and NotificationRemoved so that listeners can track them.
 */
using System;
using Domain.Models;
using BrariZo.Models;

namespace BrariZo.Services
{
    public interface INotificationService
    {
        event Action<NotificationModel> NotificationAdded;
        event Action<NotificationModel> NotificationRemoved;

        NotificationModel Notify(string message, NotificationType type);
        NotificationModel Success(string message);
        NotificationModel Error(string message);
        NotificationModel Info(string message);
        NotificationModel Warning(string message);

        void RemoveNotification(NotificationModel notification);
    }
}
