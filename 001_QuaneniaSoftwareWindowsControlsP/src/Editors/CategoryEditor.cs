using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors
{
	/// <summary>
	/// Represents an editor that shows several properties of a category together in one template.
	/// </summary>
	[ContentProperty("Properties")]
	public class CategoryEditor
	{
		private Collection<CategoryEditorProperty> properties;

		/// <summary>
		/// Gets or sets the category whose properties the editor takes.
		/// </summary>
		public string Category { get; set; }

		/// <summary>
		/// Gets or sets the description of the editor.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the display name of the editor.
		/// </summary>
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="DataTemplate"/> used to edit the properties.
		/// </summary>
		public DataTemplate EditorTemplate { get; set; }

		/// <summary>
		/// Gets or sets the key of the <see cref="DataTemplate"/> used to edit the properties.
		/// </summary>
		public object EditorTemplateKey { get; set; }

		/// <summary>
		/// Gets the properties the editor takes.
		/// </summary>
		public Collection<CategoryEditorProperty> Properties
		{
			get
			{
				if (this.properties == null)
					this.properties = new Collection<CategoryEditorProperty>();
				return this.properties;
			}
		}

		/// <summary>
		/// Returns a value indicating whether the editor takes the specified property. Properties are matched by name.
		/// </summary>
		/// <param name="property">The property to test.</param>
		/// <returns><c>true</c> if one of <see cref="Properties"/> has the property's name; otherwise, <c>false</c>.</returns>
		public virtual bool ConsumesProperty(IPropertyDataAccessor property)
		{
			if (property == null)
				return false;
			foreach (CategoryEditorProperty editorProperty in this.Properties)
			{
				if ((editorProperty != null) && (editorProperty.PropertyName == property.ValueName))
					return true;
			}
			return false;
		}
	}
}
