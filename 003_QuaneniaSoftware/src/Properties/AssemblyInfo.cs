using System.Windows;
using System.Windows.Markup;

// The default styles of the controls live in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// The XAML namespace under which the wizard controls are used.
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/wizard", "QuaneniaSoftware.Windows.Controls.Wizard")]
[assembly: XmlnsPrefix("http://schemas.quaneniasoftware.com/winfx/xaml/wizard", "wizard")]
