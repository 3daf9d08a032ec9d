using System.Windows;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors
{
	/// <summary>
	/// Represents a <see cref="PropertyEditor"/> that edits brush values.
	/// </summary>
	public class BrushPropertyEditor : PropertyEditor {

		/// <summary>Gets the <see cref="DataTemplate"/> used to display the property value.</summary>
		/// <value>The <see cref="DataTemplate"/> used to display the property value.</value>
		public override DataTemplate ValueTemplate {
			get {
				// Always null, and the setter ignores assigned values, so the template always
				// comes from ValueTemplateKey.
				return null;
			}
			set {
				// Do nothing for this template
			}
		}

		/// <summary>Gets the key to the <see cref="DataTemplate"/> used to display the property value.</summary>
		/// <value>The key to the <see cref="DataTemplate"/> used to display the property value.</value>
		public override object ValueTemplateKey {
			// Only the resource key is supplied, so the grid finds the template with FindResource
			// at selection time.
			get { return BuiltinEditors.BrushValueTemplateKey; }
		}

		/// <summary>Gets the <see cref="DataTemplateSelector"/> used to determine which <see cref="DataTemplate"/> is used to display the property value.</summary>
		/// <value>The <see cref="DataTemplateSelector"/> used to determine which <see cref="DataTemplate"/> is used to display the property value.</value>
		public override DataTemplateSelector ValueTemplateSelector {
			get {
				return null;
			}
			set {
				// Do nothing for this template
			}
		}
	}
}
