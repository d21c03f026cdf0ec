/*
 * A plain holder of a notification's message text and its NotificationType.
 */
using Domain.Models;

namespace BrariZo.Models
{
    public class NotificationModel
    {
        public string Message { get; set; }
        public NotificationType Type { get; set; }
    }
}
