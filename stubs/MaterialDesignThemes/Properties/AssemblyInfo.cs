// Stand-in for the MaterialDesignThemes library, written for SYNORIO (only the members SYNORIO uses):
// maps the library's XAML namespace to MaterialDesignThemes.Wpf and names Themes/Generic.xaml as the default styles.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
[assembly: XmlnsPrefix("http://materialdesigninxaml.net/winfx/xaml/themes", "materialDesign")]
