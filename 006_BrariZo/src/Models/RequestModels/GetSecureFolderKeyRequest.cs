/*
 * Asks the phone for the key; its Type reads "GetSecureFolderKeyRequest".
 */
namespace BrariZo.Models.RequestModels
{
    public class GetSecureFolderKeyRequest : RequestModel
    {
    }
}
