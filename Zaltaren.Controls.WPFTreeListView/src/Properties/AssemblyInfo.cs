using System.Windows;

// The default styles of TreeListView, RowExpander and RowExpanderNoMargin (their DefaultStyleKey)
// are in Themes/Generic.xaml of this assembly; there are no per-theme dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
