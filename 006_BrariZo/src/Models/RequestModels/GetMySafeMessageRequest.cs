namespace BrariZo.Models.RequestModels
{
    /// <summary>
    /// A key request that the phone shows as a dialog before it answers.
    /// </summary>
    public class GetMySafeMessageRequest : RequestModel
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Confirm { get; set; }
        public string Cancel { get; set; }
        public bool ReplaceDevice { get; set; }

        public GetMySafeMessageRequest(string title, string description, string confirm, string cancel, bool replaceDevice)
        {
            Title = title;
            Description = description;
            Confirm = confirm;
            Cancel = cancel;
            ReplaceDevice = replaceDevice;
        }
    }
}
