namespace AlvoNor.Stores;

/// <summary>
/// Adds nothing; a separate type gives the main area its own singleton store.
/// </summary>
internal interface IMainNavigationStore : INavigationStore
{
}
