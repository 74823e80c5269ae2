using System.Windows;

// Themes/Generic.xaml holds the default styles named by each control's DefaultStyleKey.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
