using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;
using System.Windows.Markup;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors
{
	/// <summary>
	/// Represents an object capable of modifying the property editors.
	/// </summary>
	public class PropertyEditorsModifier : ListModifier<PropertyEditor>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyEditorsModifier"/> class.
		/// </summary>
		public PropertyEditorsModifier()
			: base(BuiltinEditors.PropertyEditors)
		{
		}
	}
}
