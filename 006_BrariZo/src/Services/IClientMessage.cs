/*
 * Wraps a raw byte payload that can be set only at initialization.
 */
namespace BrariZo.Services
{
    public interface IClientMessage
    {
        byte[] Message { get; init; }
    }
}
