namespace BrariZo.Utils
{
    /// <summary>
    /// The folders and files the app keeps under the user's local app data.
    /// </summary>
    public static class Constants
    {
        public static readonly string LOCAL_APP_DATA_PATH =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PELDAZO", "MySafe");

        /// <summary>Where the installer leaves its vault of paired clients.</summary>
        public static readonly string INSTALLER_LOCAL_APP_DATA_PATH =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PELDAZO");

        public static readonly string TEMP_PATH = Path.Combine(LOCAL_APP_DATA_PATH, "temp");
        public static readonly string LOG_FILE = Path.Combine(LOCAL_APP_DATA_PATH, "log.txt");
        public static readonly string LOGIN_GUID_PATH = Path.Combine(LOCAL_APP_DATA_PATH, "login.guid");

        static Constants()
        {
            Directory.CreateDirectory(LOCAL_APP_DATA_PATH);
            Directory.CreateDirectory(TEMP_PATH);
        }
    }
}
