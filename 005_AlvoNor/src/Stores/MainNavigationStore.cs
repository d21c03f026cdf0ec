/*
 * Reuses NavigationStore unchanged, giving a separate store typed as IMainNavigationStore.
 */
namespace AlvoNor.Stores
{
    internal class MainNavigationStore : NavigationStore, IMainNavigationStore
    {
    }
}
