/*
 * Byte-sized message kinds for pipe RPC; the gap before ActivateWindow leaves values 2 through 15
 * unassigned.
 */
namespace BrariZo.IO
{
    public enum PipeRpcType : byte
    {
        Unknown = 0,
        ExtensionMessage = 1,

        ActivateWindow = 16,
    }
}
