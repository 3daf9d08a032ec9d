/*
 * Serializes a control's Template to XAML text, indented, with each attribute on its own line, and
 * returns it as a string.
 */
using System.Xml;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

public static class ControlTemplateExtension
{
    public static string DumpControlTemplate(Control ctrl)
    {
        var settings = new XmlWriterSettings { Indent = true,  NewLineOnAttributes = true };
        var sb = new StringBuilder();
        var writer = XmlWriter.Create(sb, settings);
        XamlWriter.Save(ctrl.Template, writer);

        return sb.ToString();
    }
}
