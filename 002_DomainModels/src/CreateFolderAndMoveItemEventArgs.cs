/*
 * Carries ids of items to move, with the target folder given by name instead of by id.
 */
namespace Domain.Models
{
    public class CreateFolderAndMoveItemEventArgs : MoveItemEventArgsBase
    {
        public string TargetFolderName;
        public CreateFolderAndMoveItemEventArgs(Guid[] ids, string targetFolderName) : base()
        {
            Ids = ids;
            TargetFolderName = targetFolderName;
        }
    }
}
