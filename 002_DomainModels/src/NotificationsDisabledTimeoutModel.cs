/*
 * Pairs a Name with a TimeSpan. Neither setter raises a change notice.
 */
namespace Domain.Models
{
    public class NotificationsDisabledTimeoutModel : ModelBase
    {
        public TimeSpan NotificationsDisabledTime { get; set; }
        public string Name { get; set; }
    }
}
