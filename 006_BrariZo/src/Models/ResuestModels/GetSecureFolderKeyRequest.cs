namespace BrariZo.Models.ResuestModels
{
    public class GetSecureFolderKeyRequest : RequestModel
    {
    }
}
