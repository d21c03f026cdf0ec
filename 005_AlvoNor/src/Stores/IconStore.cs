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

            bitmap = Icon.ExtractAssociatedIcon(filePath).ToBitmap();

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

            // Creates an empty file with that name so the shell can resolve the icon for its
            // extension, then deletes it.
            var file = Path.Combine(Constants.LOCAL_APP_DATA_PATH, fileName);

            using (var sw = new StreamWriter(file))
            {

            }

            bitmap = Icon.ExtractAssociatedIcon(file).ToBitmap();

            fileIcons.Add(extension, bitmap);

            File.Delete(file);

            return bitmap;
        }
    }
}
