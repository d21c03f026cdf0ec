/*
 * Exposes a single boolean backup status to its consumers.
 */
namespace BrariZo.Providers
{
    public interface IBackupStatusProvider
    {
        bool GetBackupStatus();
    }
}
