using System.Windows;
using System.Windows.Markup;

// The default styles of the controls and the built-in value editors live in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// The XAML namespace under which the property grid, its editors and its primitives are used.
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/propgrid", "QuaneniaSoftware.Windows.Controls.PropertyGrid")]
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/propgrid", "QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors")]
[assembly: XmlnsDefinition("http://schemas.quaneniasoftware.com/winfx/xaml/propgrid", "QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives")]
[assembly: XmlnsPrefix("http://schemas.quaneniasoftware.com/winfx/xaml/propgrid", "propgrid")]
