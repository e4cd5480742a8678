using System.Windows;

// LedRedGreen's style lies in this assembly's Themes/Generic.xaml; there are no theme-specific
// dictionaries.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
