/*
 * User settings holding one SecuritySettings group of three boolean flags, created by default so
 * it is not null.
 */
namespace AlvoNor.Models
{
    public class UserSettings
    {
        public SecuritySettings SecuritySettings { get; set; } = new();
    }

    public class SecuritySettings
    {
        public bool NeedToExport { get; set; }
        public bool OpenFile { get; set; }
        public bool SaveChanges { get; set; }
    }
}
