namespace AlvoNor.Stores;

/// <summary>
/// Adds nothing; a separate type gives pairing its own singleton navigation store.
/// </summary>
internal interface IPairingNavigationStore : INavigationStore
{
}
