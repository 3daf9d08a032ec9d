using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors {
	/// <summary>
	/// Provides access to built-in <see cref="PropertyEditor"/> instances.
	/// </summary>
	public static class BuiltinEditors {

		/// <summary>
		/// Every key is created on first access and then cached. Each one is a ComponentResourceKey
		/// scoped to PropertyGrid, so resources defined under it are found by that type and id.
		/// </summary>
		private static ComponentResourceKey propertyEditorsModifierKey;
		private static ComponentResourceKey textBlockNameTemplateKey;
		private static ComponentResourceKey brushValueTemplateKey;
		private static ComponentResourceKey checkBoxValueTemplateKey;
		private static ComponentResourceKey comboBoxStringValueTemplateKey;
		private static ComponentResourceKey comboBoxValueTemplateKey;
		private static ComponentResourceKey dynamicStringValueTemplateKey;
		private static ComponentResourceKey dynamicValueTemplateKey;
		private static ComponentResourceKey radioButtonListStringValueTemplateKey;
		private static ComponentResourceKey radioButtonListValueTemplateKey;
		private static ComponentResourceKey textBoxValueTemplateKey;
		private static ComponentResourceKey threeStateCheckBoxValueTemplateKey;

		/// <summary>
		/// Identifies the component resource key at which the <see cref="PropertyEditorCollection"/> may be replaced in order to supply custom <see cref="PropertyEditor"/> instances.
		/// </summary>
		public static ResourceKey PropertyEditorsModifierKey {
			// Resources stored under this key can replace the editor collection with custom
			// PropertyEditor instances.
			get {
				if (propertyEditorsModifierKey == null)
					propertyEditorsModifierKey = new ComponentResourceKey(typeof(PropertyGrid), "PropertyEditorsModifier");
				return propertyEditorsModifierKey;
			}
		}

		/// <summary>
		/// Identifies the component resource key for a <see cref="DataTemplate"/> that displays a name using a <see cref="TextBlock"/>.
		/// </summary>
		public static ResourceKey TextBlockNameTemplateKey {
			get {
				if (textBlockNameTemplateKey == null)
					textBlockNameTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "TextBlockNameTemplate");
				return textBlockNameTemplateKey;
			}
		}

		/// <summary>
		/// Identifies the component resource key for a <see cref="DataTemplate"/> that displays a <see cref="Brush"/> using a <see cref="TextBlock"/> with its <see cref="TextBlock"/> populated with an empty <see cref="Run"/>.
		/// </summary>
		public static ResourceKey BrushValueTemplateKey {
			get {
				if (brushValueTemplateKey == null)
					brushValueTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "BrushValueTemplate");
				return brushValueTemplateKey;
			}
		}

		/// <summary>
		/// Identifies the component resource key for a <see cref="DataTemplate"/> that displays a <see cref="Boolean"/> using a <see cref="CheckBox"/>.
		/// </summary>
		public static ResourceKey CheckBoxValueTemplateKey {
			get {
				if (checkBoxValueTemplateKey == null)
					checkBoxValueTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "CheckBoxValueTemplate");
				return checkBoxValueTemplateKey;
			}
		}

		/// <summary>
		/// Identifies the component resource key for a <see cref="DataTemplate"/> that displays a <see cref="String"/> using a stylized <see cref="ComboBox"/>.
		/// </summary>
		public static ResourceKey ComboBoxStringValueTemplateKey {
			get {
				if (comboBoxStringValueTemplateKey == null)
					comboBoxStringValueTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "ComboBoxStringValueTemplate");
				return comboBoxStringValueTemplateKey;
			}
		}

		/// <summary>
		/// Identifies the component resource key for a <see cref="DataTemplate"/> that displays an <see cref="Enum"/> using a stylized <see cref="ComboBox"/>.
		/// </summary>
		public static ResourceKey ComboBoxValueTemplateKey {
			get {
				if (comboBoxValueTemplateKey == null)
					comboBoxValueTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "ComboBoxValueTemplate");
				return comboBoxValueTemplateKey;
			}
		}

		/// <summary>
		/// Identifies the component resource key for a <see cref="DataTemplate"/> that intelligently displays property values based on their inspected type.
		/// </summary>
		public static ResourceKey DynamicStringValueTemplateKey {
			get {
				if (dynamicStringValueTemplateKey == null)
					dynamicStringValueTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "DynamicStringValueTemplate");
				return dynamicStringValueTemplateKey;
			}
		}

		/// <summary>
		/// Identifies the component resource key for a <see cref="DataTemplate"/> that intelligently displays property values based on their inspected type.
		/// </summary>
		public static ResourceKey DynamicValueTemplateKey {
			get {
				if (dynamicValueTemplateKey == null)
					dynamicValueTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "DynamicValueTemplate");
				return dynamicValueTemplateKey;
			}
		}

		/// <summary>
		/// Identifies the component resource key for a <see cref="DataTemplate"/> that displays a <see cref="String"/> using a stylized <see cref="RadioButton"/> list.
		/// </summary>
		public static ResourceKey RadioButtonListStringValueTemplateKey {
			get {
				if (radioButtonListStringValueTemplateKey == null)
					radioButtonListStringValueTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "RadioButtonListStringValueTemplate");
				return radioButtonListStringValueTemplateKey;
			}
		}

		/// <summary>
		/// Identifies the component resource key for a <see cref="DataTemplate"/> that displays an <see cref="Enum"/> using a stylized <see cref="RadioButton"/> list.
		/// </summary>
		public static ResourceKey RadioButtonListValueTemplateKey {
			get {
				if (radioButtonListValueTemplateKey == null)
					radioButtonListValueTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "RadioButtonListValueTemplate");
				return radioButtonListValueTemplateKey;
			}
		}

		/// <summary>
		/// Identifies the component resource key for a <see cref="DataTemplate"/> that displays a <see cref="String"/> using a <see cref="TextBox"/>.
		/// </summary>
		public static ResourceKey TextBoxValueTemplateKey {
			get {
				if (textBoxValueTemplateKey == null)
					textBoxValueTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "TextBoxValueTemplateKey");
				return textBoxValueTemplateKey;
			}
		}

		/// <summary>
		/// Identifies the component resource key for a <see cref="DataTemplate"/> that displays a three-state <see cref="Boolean"/> using a <see cref="CheckBox"/>.
		/// </summary>
		public static ResourceKey ThreeStateCheckBoxValueTemplateKey {
			get {
				if (threeStateCheckBoxValueTemplateKey == null)
					threeStateCheckBoxValueTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "ThreeStateCheckBoxValueTemplate");
				return threeStateCheckBoxValueTemplateKey;
			}
		}

		/// <summary>
		/// Gets or sets the default <see cref="PropertyEditor.NameTemplate"/> key.
		/// </summary>
		public static ResourceKey DefaultNameTemplateKey { get; set; }

		/// <summary>
		/// Gets or sets the default <see cref="PropertyEditor.ValueTemplate"/> key.
		/// </summary>
		public static ResourceKey DefaultValueTemplateKey { get; set; }

		/// <summary>
		/// Gets the <see cref="PropertyEditorCollection"/> of built-in <see cref="PropertyEditor"/> instances.
		/// </summary>
		/// <value>A <see cref="PropertyEditorCollection"/> of built-in <see cref="PropertyEditor"/> instances.</value>
		public static PropertyEditorCollection PropertyEditors { get; private set; }

		/// <summary>
		/// Initializes the <see cref="BuiltinEditors"/> class.
		/// </summary>
		static BuiltinEditors() {
			// These defaults apply program-wide and can be reassigned. Names default to the
			// TextBlock template, and values to the dynamic template.
			BuiltinEditors.DefaultNameTemplateKey = BuiltinEditors.TextBlockNameTemplateKey;
			BuiltinEditors.DefaultValueTemplateKey = BuiltinEditors.DynamicValueTemplateKey;
			// The collection reference cannot be replaced from outside, though its contents stay
			// mutable.
			BuiltinEditors.PropertyEditors = new PropertyEditorCollection();
			BuiltinEditors.PropertyEditors.Add(new PropertyEditor(typeof(Boolean), BuiltinEditors.CheckBoxValueTemplateKey));
			// Nullable Boolean is registered as its own type, so it gets the three-state check box
			// instead of the two-state one.
			BuiltinEditors.PropertyEditors.Add(new PropertyEditor(typeof(Boolean?), BuiltinEditors.ThreeStateCheckBoxValueTemplateKey));
			BuiltinEditors.PropertyEditors.Add(new PropertyEditor(typeof(Brush), BuiltinEditors.BrushValueTemplateKey));
		}

	}
}
