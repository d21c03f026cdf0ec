/*
 * Byte-backed progress states. Pending is 0, which is also the default for an unset value.
 */
namespace Domain.Models
{
    public enum ProgressState : byte
    {
        Pending = 0,
        Completed = 1,
        Canceled = 2,
        Failed = 3
    }
}
