/*
 * Builds a tree of navigation folders in which each node keeps its children in NavFolders and its
 * depth in Level. Lookup, rename, expand and contains calls search depth first from the node they
 * are called on, and never compare that node's own Id except in ExpandIfIncludes. AddFolder
 * replaces the collection with a name-sorted copy, so handlers attached to the old collection stop
 * receiving its changes. HasSubfolders is computed, and is announced again after each structural
 * change.
 */
using System.Collections.ObjectModel;

namespace Domain.Models
{
    public class NavFolderModel : EntityModel
    {
        private ObservableCollection<NavFolderModel> _navFolders = new();
        public ObservableCollection<NavFolderModel> NavFolders
        {
            get => _navFolders;
            set
            {
                _navFolders = value;
                OnPropertyChanged("NavFolders");
                OnPropertyChanged("HasSubfolders");
            }
        }

        /// <summary>
        /// Depth in the tree. In this class it is set only by AddFolder.
        /// </summary>
        public int Level { get; set; }
        public bool HasSubfolders
        {
            get
            {
                // Reading this on a node with no children also sets IsExpanded to false, so an
                // empty node never stays expanded.
                if (NavFolders.Count() > 0)
                {
                    return true;
                }

                IsExpanded = false;

                return false;
            }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }


        /// <summary>
        /// Checks the direct children first, then each child's subtree in order, and returns the
        /// first match or null.
        /// </summary>
        public NavFolderModel? FindFolder(Guid? id)
        {
            var folder = NavFolders
                .FirstOrDefault(x => x.Id == id);

            if (folder == null)
            {
                foreach (var navFolder in NavFolders)
                {
                    if (navFolder.Id == id)
                    {
                        folder = navFolder;
                        break;
                    }

                    folder = navFolder.FindFolder(id);

                    if (folder != null)
                    {
                        break;
                    }
                }
            }

            return folder;
        }

        /// <summary>
        /// Returns the match and the node whose NavFolders holds it. For root&gt;A&gt;B,
        /// FindFolderAndParent(B.Id) returns (B, A). If nothing matches, Item1 is null and Item2
        /// comes from the last subtree searched, or is this node when it has no children.
        /// </summary>
        public Tuple<NavFolderModel, NavFolderModel> FindFolderAndParent(Guid? id)
        {
            var folder = NavFolders
                .FirstOrDefault(x => x.Id == id);
            var parent = this;

            if (folder == null)
            {
                foreach (var navFolder in NavFolders)
                {
                    if (navFolder.Id == id)
                    {
                        folder = navFolder;
                        break;
                    }

                    var result = navFolder.FindFolderAndParent(id);
                    folder = result.Item1;
                    parent = result.Item2;

                    if (folder != null)
                    {
                        break;
                    }
                }
            }

            return new Tuple<NavFolderModel, NavFolderModel>(folder, parent);
        }

        /// <summary>
        /// Level becomes one more than this node's, so a child of a Level 0 node gets 1.
        /// Descendants of the added folder keep their own levels. The sort goes through the setter,
        /// which announces NavFolders and HasSubfolders.
        /// </summary>
        public void AddFolder(NavFolderModel folder)
        {
            folder.Level = Level + 1;

            NavFolders.Add(folder);
            NavFolders = new ObservableCollection<NavFolderModel>(
                NavFolders.OrderBy(f => f.Name));
        }

        /// <summary>
        /// Searches only the direct children, and clears the removed node's subtree first. An
        /// unknown id does nothing.
        /// </summary>
        public void RemoveFolder(Guid? folderId)
        {
            var folderToRemove = NavFolders
                .FirstOrDefault(f => f.Id == folderId);

            if (folderToRemove != null)
            {
                folderToRemove.Clear();
                NavFolders.Remove(folderToRemove);

                OnPropertyChanged("HasSubfolders");
            }
        }

        /// <summary>
        /// Unlike RemoveFolder, takes the node itself and leaves its subtree intact.
        /// </summary>
        public void MoveFolder(NavFolderModel folderToRemove)
        {
            NavFolders.Remove(folderToRemove);

            OnPropertyChanged("HasSubfolders");
            OnPropertyChanged("NavFolders");
        }

        /// <summary>
        /// The recursive call returns nothing, so after a match inside a child's subtree the loop
        /// still goes on to later siblings. A duplicate id there would be renamed too.
        /// </summary>
        public void FindAndRenameFolder(Guid? folderId, string name)
        {
            foreach (var folder in NavFolders)
            {
                if (folder.Id == folderId)
                {
                    folder.Name = name;
                    break;
                }

                folder.FindAndRenameFolder(folderId, name);
            }
        }

        /// <summary>
        /// Empties the subtree bottom-up, and each node announces HasSubfolders.
        /// ObservableCollection.Clear also raises its own reset notice.
        /// </summary>
        public void Clear()
        {

            foreach (var folder in NavFolders)
            {
                folder.Clear();
            }

            NavFolders.Clear();

            OnPropertyChanged("HasSubfolders");
        }

        /// <summary>
        /// Returns true when the id is this node or lies below it, and expands each ancestor on the
        /// path but not the target. For root&gt;A&gt;B, root.ExpandIfIncludes(B.Id) expands A, then
        /// root. When nothing matches, the method returns the current IsExpanded, so an already
        /// expanded child also expands its parent.
        /// </summary>
        public bool ExpandIfIncludes(Guid? folderId)
        {
            if (Id == folderId)
            {
                return true;
            }

            if (NavFolders.Any(f => f.Id == folderId))
            {
                IsExpanded = true;
                return IsExpanded;
            }

            foreach (var nav in NavFolders)
            {
                if (nav.ExpandIfIncludes(folderId))
                {
                    IsExpanded = true;
                    return IsExpanded;
                }
            }

            return IsExpanded;
        }

        /// <summary>
        /// True if any descendant at any depth has the id. This node's own Id is not checked.
        /// </summary>
        public bool HasFolder(Guid? id)
            => NavFolders.Any(item => item.Id == id || item.HasFolder(id));
    }
}
