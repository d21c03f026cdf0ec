/*
 * Relative REST endpoint paths, kept as compile-time constants that are internal to the assembly.
 */
namespace BrariZo.WebServices;

internal static class RestAPIConstants
{
    /// <summary>
    /// The backup endpoints group the file, folder and size paths under /api/backup.
    /// </summary>
    public const string backupFile = "/api/backup/file";
    public const string backupFolder = "/api/backup/folder";
    public const string storageConsumption = "/api/backup/size";
    public const string pairing = "/api/pairing";
    public const string message = "/api/message";
    public const string accountUserId = "/api/account/userId";
    /// <summary>
    /// The recovery paths sit under /api/backup/recovery.
    /// </summary>
    public const string usedCloudStorages = "/api/backup/recovery/cloud-storages";
    public const string cloudStorageLoginHint = "api/backup/recovery/cloud-storage";
    public const string userDevices = "/api/mysafe/devices";
}
