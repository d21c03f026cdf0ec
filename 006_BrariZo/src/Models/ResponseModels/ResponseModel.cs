/*
 * The base of the phone's answers, whose Type names the kind of answer.
 */
namespace BrariZo.Models.ResponseModels
{
    public class ResponseModel
    {
        public string Type { get; set; }
    }
}
