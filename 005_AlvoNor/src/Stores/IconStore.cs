using BrariZo.Utils;
using System.Drawing;

namespace AlvoNor.Stores
{
    /// <summary>
    /// Caches one bitmap per extension for the app's lifetime; the first file seen for an extension
    /// decides its icon.
    /// </summary>
    internal class IconStore : IIconStore
    {
        private Dictionary<string, Bitmap> fileIcons = new Dictionary<string, Bitmap>();

        /// <summary>
        /// filePath must exist, since the icon is read from the file itself.
        /// </summary>
        public Bitmap GetFilePathAssociatedIcon(string filePath)
        {
            var extension = Path.GetExtension(filePath);

            if (fileIcons.TryGetValue(extension, out var bitmap))
            {
                return bitmap;
            }

            using (var icon = Icon.ExtractAssociatedIcon(filePath))
            {
                bitmap = icon.ToBitmap();
            }

            fileIcons.Add(extension, bitmap);

            return bitmap;
        }

        public Bitmap GetFileAssociatedIcon(string fileName)
        {
            var extension = Path.GetExtension(fileName);

            if (fileIcons.TryGetValue(extension, out var bitmap))
            {
                return bitmap;
            }

            // Creates an empty file under a fresh name with that extension so the shell can
            // resolve the icon for it, then deletes it; the item name itself never becomes a path.
            var file = Path.Combine(Constants.LOCAL_APP_DATA_PATH, Guid.NewGuid() + extension);

            using (var sw = new StreamWriter(file))
            {

            }

            using (var icon = Icon.ExtractAssociatedIcon(file))
            {
                bitmap = icon.ToBitmap();
            }

            fileIcons.Add(extension, bitmap);

            File.Delete(file);

            return bitmap;
        }
    }
}
