/*
 * Initializes or disables a plugin of type T; the name parameter defaults to "GoogleDrive".
 */
namespace BrariZo.Providers
{
    public interface IPluginProvider<T>
    {
        T InitializePlugin(string name = "GoogleDrive");
        void DisablePlugin();
    }
}
