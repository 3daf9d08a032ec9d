using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives
{
	/// <summary>
	/// Represents a property editor style that will be used.
	/// </summary>
	public class PropertyEditorStyle
	{
		/// <summary>
		/// Both values default to null, and neither setter validates its input.
		/// </summary>
		private object key;
		private Style style;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyEditorStyle"/> class.
		/// </summary>
		public PropertyEditorStyle()
		{
		}

		/// <summary>
		/// Gets or sets the key for the style.
		/// </summary>
		public object Key { get => key; set => key = value; }

		/// <summary>
		/// Gets or sets the style.
		/// </summary>
		public Style Style { get => style; set => style = value; }
	}
}
