/*
 * Pairs a language's display Name with its ShortName.
 */
namespace AlvoNor.Models;

internal class LanguageItem
{
    public string Name { get; set; }
    public string ShortName { get; set; }
}
