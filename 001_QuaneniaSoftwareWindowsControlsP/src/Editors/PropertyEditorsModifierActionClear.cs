using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors {
	/// <summary>
	/// Clears all items in a list.
	/// </summary>
	public class PropertyEditorsModifierActionClear : ListModifierActionClear<PropertyEditor> {
	}
}
