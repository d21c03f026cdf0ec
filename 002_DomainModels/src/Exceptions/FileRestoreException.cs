namespace Domain.Exceptions
{
    /// <summary>
    /// A file that could not be brought back from the backup.
    /// </summary>
    public class FileRestoreException : Exception
    {
    }
}
