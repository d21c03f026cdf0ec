// Stand-in for the maker's WPF controls assembly L8P8Controls: the default styles of its controls live in Themes/Generic.xaml.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
