/*
 * An EntityModel with an extra IsDisabled flag, used for folders offered as move targets.
 */
namespace Domain.Models
{
    public class FolderToMoveIntoModel : EntityModel
    {
        public bool IsDisabled { get; set; }
        public FolderToMoveIntoModel() : base() { }
        /// <summary>
        /// Copies the entity's four fields into a new instance and adds the flag.
        /// </summary>
        public FolderToMoveIntoModel(EntityModel entity, bool isDisabled)
        {
            Id = entity.Id;
            Name = entity.Name;
            IsFolder = entity.IsFolder;
            FolderId = entity.FolderId;
            IsDisabled = isDisabled;
        }
    }
}
