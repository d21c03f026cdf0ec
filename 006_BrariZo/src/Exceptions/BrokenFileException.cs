namespace BrariZo.Exceptions
{
    /// <summary>
    /// An archive that fails its integrity check or can't be decrypted.
    /// </summary>
    public class BrokenFileException : Exception
    {
    }
}
