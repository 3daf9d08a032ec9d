using System.Windows.Markup;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors {
	/// <summary>
	/// Represents a modifier action to remove a property editor during a containing grid modifier group's action.
	/// </summary>
	public class PropertyEditorsModifierActionRemove : ListModifierActionRemove<PropertyEditor> { }
}
