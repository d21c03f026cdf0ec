/*
 * Describes a file or folder on disk by path. Its size is read from the file system on every
 * access.
 */
namespace Domain.Models
{
    public sealed class ItemInfo
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsFolder { get; set; }
        public Guid? TargetFolderId { get; set; }
        /// <summary>
        /// For a folder, sums the sizes of all files in every subfolder. If the path is missing,
        /// DirectoryInfo or FileInfo throws.
        /// </summary>
        public long Length
        {
            get
            {
                if (IsFolder)
                {
                    return new DirectoryInfo(Path).EnumerateFiles("*", SearchOption.AllDirectories).
                        Sum(file => file.Length);
                }

                return new FileInfo(Path).Length;
            }
        }
    }
}
