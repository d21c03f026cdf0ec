/*
 * A user known only by a Guid Id.
 */
namespace BrariZo.Models
{
    public class UserModel
    {
        public Guid Id { get; set; }
    }
}
