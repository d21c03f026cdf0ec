/*
 * Picks the folder to export into: the saved download path when DownloadPathFixed is set,
 * otherwise the folder the user chooses in a folder browser dialog.
 */
using BrariZo.Services;

namespace AlvoNor.Services
{
    class HelperService : IHelperService
    {
        public string GetExportPath()
        {
            string exportPath = string.Empty;

            if (AlvoNor.Properties.Settings.Default.DownloadPathFixed)
            {
                exportPath = Properties.Settings.Default.DownloadPath;
            }
            else
            {
                using (System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog())
                {
                    System.Windows.Forms.DialogResult result = fbd.ShowDialog();

                    // Cancelling or a blank selection returns an empty string, which callers must
                    // treat as no path.
                    if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                    {
                        exportPath = fbd.SelectedPath;
                    }
                    else
                        return exportPath;

                }
            }
            return exportPath;
        }
    }
}
