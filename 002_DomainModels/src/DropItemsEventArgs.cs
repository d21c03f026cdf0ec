/*
 * A value type that carries dropped item paths and a target folder id, which may be null.
 */
namespace Domain.Models
{
    public struct DropItemsEventArgs
    {
        public string[] ItemPaths;
        public Guid? TargetFolderId;

        public DropItemsEventArgs(string[] itemPaths, Guid? targetFolderId)
        {
            ItemPaths = itemPaths;
            TargetFolderId = targetFolderId;
        }
    }
}
