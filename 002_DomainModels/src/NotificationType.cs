/*
 * Short-backed notice kinds numbered 0 to 3 in declaration order, with Error as 0.
 */
namespace Domain.Models
{
    public enum NotificationType : short
    {
        Error,
        Warning,
        Information,
        Success
    }
}
