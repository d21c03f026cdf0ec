namespace BrariZo.Models.RequestModels
{
    /// <summary>
    /// A request to the phone; Type names it for the phone.
    /// </summary>
    public class RequestModel
    {
        public string Type => GetType().Name;
    }
}
