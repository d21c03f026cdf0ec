namespace AlvoNor.Stores;

/// <summary>
/// Adds nothing; a separate type gives settings its own singleton navigation store.
/// </summary>
internal interface ISettingsNavigationStore : INavigationStore
{
}
