using System;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors
{
	/// <summary>
	/// Represents a property accessed for a <see cref="CategoryEditor"/>.
	/// </summary>
	public class CategoryEditorProperty
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CategoryEditorProperty"/> class.
		/// </summary>
		public CategoryEditorProperty()
		{

		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CategoryEditorProperty"/> class with a <see cref="PropertyName"/> and <see cref="PropertyType"/>.
		/// </summary>
		public CategoryEditorProperty(string name, Type type)
		{
			// Neither value is checked, so a null name or type is stored as given; callers that
			// look the property up must handle that.
			this.PropertyName = name;
			// The type is kept as passed and is not compared with the actual type of any property
			// bearing this name.
			this.PropertyType = type;
		}
		
		/// <summary>
		/// Gets or sets the name of the property.
		/// </summary>
		public string PropertyName { get; set; }

		/// <summary>
		/// Gets or sets the type of the property.
		/// </summary>
		public Type PropertyType { get; set; }
	}
}
