using System.Windows;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors {

	/// <summary>
	/// Represents a property editor that renders a check box.
	/// </summary>
	public class CheckBoxPropertyEditor : PropertyEditor {

		/// <summary>
		/// Gets or sets the value template.
		/// </summary>
		/// <value>Always <see langword="null"/>; setting the value has no effect.</value>
		public override DataTemplate ValueTemplate {
			// The template and the selector are always null and assignments are discarded, so
			// ValueTemplateKey is the only template source this editor exposes.
			get { return null; }
			set { }
		}

		/// <summary>
		/// Gets the value template key.
		/// </summary>
		/// <value>The value template key.</value>
		public override object ValueTemplateKey {
			// This is the same key that BuiltinEditors registers for Boolean values.
			get { return BuiltinEditors.CheckBoxValueTemplateKey; }
		}

		/// <summary>
		/// Gets or sets the value template selector.
		/// </summary>
		/// <value>Always <see langword="null"/>; setting the value has no effect.</value>
		public override DataTemplateSelector ValueTemplateSelector {
			get { return null; }
			set { }
		}

	}

}
