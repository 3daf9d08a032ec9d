using System;
using System.Windows;
using System.Windows.Media;

namespace QuaneniaSoftware.Windows.Themes {
/// <summary>
/// Identifies a group to which controls are tinted.
/// </summary>
public class TintGroup {
/// <summary>
/// Identifies the TintGroup.Name dependency property.
/// </summary>
private static readonly DependencyProperty NameProperty =
    DependencyProperty.RegisterAttached(
        "Name", typeof(string), typeof(TintGroup),
        new FrameworkPropertyMetadata((PropertyChangedCallback)null));

/// <summary>
/// Initializes a new instance of the TintGroup class.
/// </summary>
public TintGroup() {
}

/// <summary>
/// Initializes a new instance of the <see cref="TintGroup"/> class.
/// </summary>
/// <param name="name">The name of the group.</param>
/// <param name="tintColor">The <see cref="Color"/> to use when tinting items.</param>
public TintGroup(string name, Color tintColor) {
    this.name = name;
    this.tintColor = tintColor;
}

/// <summary>
/// Gets or sets the name of the group.
/// </summary>
/// <value>The name of the group.</value>
public string Name {
    // This name lives in a plain field, separate from the attached TintGroup.Name value that tags
    // elements. Setting one does not change the other.
    get { return name; }
    set { name = value; }
}

/// <summary>
/// Gets the name of the group.
/// </summary>
/// <param name="obj">The <see cref="DependencyObject"/> on which to set the <c>TintGroup.Name</c> dependency property value.</param>
/// <returns>The name of the group.</returns>
public static string GetName(DependencyObject obj) {
    // An element that was never tagged returns null, because the attached property is registered
    // with no default value.
    if (obj == null)
        throw new ArgumentNullException("obj");
    else
        return (string)obj.GetValue(NameProperty);
}

/// <summary>
/// Sets the name of the group.
/// </summary>
/// <param name="obj">The <see cref="DependencyObject"/> on which to set the <see cref="TintGroup.Name"/> attached property value.</param>
/// <param name="value">The name of the group.</param>
public static void SetName(DependencyObject obj, string value) {
    // A null value is stored as given and reads back the same as an untagged element.
    if (obj == null)
        throw new ArgumentNullException("obj");
    else
        obj.SetValue(NameProperty, value);
}

/// <summary>
/// Gets or sets the tint color.
/// </summary>
/// <value>The tint color.</value>
public Color TintColor {
    get { return tintColor; }
    set { tintColor = value; }
}

private string name;
/// <summary>
/// Until set, the tint is fully transparent, so a group built with the parameterless constructor
/// gives no visible tint.
/// </summary>
private Color tintColor = Colors.Transparent;

} // Class TintGroup
} // Namespace QuaneniaSoftware.Windows.Themes
