/*
 * Holds the names used to label traced app operations. Most are paired with a short description of
 * the work they cover; the two delete entries have no description.
 */
namespace AlvoNor.Sentry
{
    static class TransactionNames
    {
        public static string UPLOAD_FILE = "upload-file";
        public static string UPLOAD_FILE_OPERATION = $"encrypting and compressing file and updating on UI";

        public static string EXPORT_FILE = "export-file";
        public static string EXPORT_FILE_OPERATION = $"decrypting and decompressing file and placing it in the selected place";

        public static string EXPORT_FOLDER = "export-folder";
        public static string EXPORT_FOLDER_OPERATION = $"decrypting and decompressing files inside folder and placing it in the selected place";

        public static string DELETE_FOLDER = "delete-folder";
        public static string DELETE_FILE = "delete-file";

        public static string SAVE_MANIFEST = "save-manifest";
        public static string SAVE_MANIFEST_OPERATION = $"saving file/folder structure in a file";
        
        /// <summary>
        /// Covers a batch of files or folders, as opposed to UPLOAD_FILE for a single file.
        /// </summary>
        public static string UPLOAD_MULTIPLE_ITEMS = "upload-multiple-items";
        public static string UPLOAD_MULTIPLE_ITEMS_OPERATION = "upload multiple files or folders";
    }
}
