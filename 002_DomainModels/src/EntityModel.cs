/*
 * The base model for a named entry, identified by a Guid, that may sit under a parent folder id.
 * Only Name raises a change notice. Id, IsFolder and FolderId change silently.
 */
namespace Domain.Models
{
    public class EntityModel : ModelBase
    {
        public Guid Id { get; set; }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        
        /// <summary>
        /// A newly created instance counts as a folder unless the caller sets this otherwise.
        /// </summary>
        public bool IsFolder { get; set; } = true;
        public Guid? FolderId { get; set; }
        public EntityModel() { }
        public EntityModel(Guid id, string name, bool isFolder, Guid? folderId)
        {
            Id = id;
            Name = name;
            IsFolder = isFolder;
            FolderId = folderId;
        }
    }
}
