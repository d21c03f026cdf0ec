namespace Domain.Exceptions
{
    /// <summary>
    /// The storage quota would be exceeded.
    /// </summary>
    public class StorageOutOfSpaceException : Exception
    {
    }
}
