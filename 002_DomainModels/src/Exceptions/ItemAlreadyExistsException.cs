namespace Domain.Exceptions
{
    /// <summary>
    /// An item with that name already exists in the folder.
    /// </summary>
    public class ItemAlreadyExistsException : Exception
    {
    }
}
