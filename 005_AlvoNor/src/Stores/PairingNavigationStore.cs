/*
 * Reuses NavigationStore unchanged, giving a separate store typed as IPairingNavigationStore.
 */
namespace AlvoNor.Stores
{
    internal class PairingNavigationStore : NavigationStore, IPairingNavigationStore
    {
    }
}
