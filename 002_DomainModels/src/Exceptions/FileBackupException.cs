namespace Domain.Exceptions
{
    /// <summary>
    /// A file that could not be backed up.
    /// </summary>
    public class FileBackupException : Exception
    {
    }
}
