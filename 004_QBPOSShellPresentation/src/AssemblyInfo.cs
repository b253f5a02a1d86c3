using System.Windows;

// Default styles of the controls that set DefaultStyleKey are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
