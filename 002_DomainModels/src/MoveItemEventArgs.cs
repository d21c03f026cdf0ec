/*
 * Event data for moving items by id into a folder given by a nullable id. The base class holds the
 * shared Ids array.
 */
namespace Domain.Models
{
    public sealed class MoveItemEventArgs : MoveItemEventArgsBase
    {
        public Guid? TargetFolderId;
        public MoveItemEventArgs(Guid[] ids, Guid? targetFolderId) : base()
        {
            Ids = ids;
            TargetFolderId = targetFolderId;
        }
    }

    public class MoveItemEventArgsBase
    {
        public Guid[] Ids;
    }
}
