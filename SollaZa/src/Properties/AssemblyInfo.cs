using System.Windows;

// Themes/Generic.xaml in this assembly holds the default styles of its own controls (KeyControl).
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
