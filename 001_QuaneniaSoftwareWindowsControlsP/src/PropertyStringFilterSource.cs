namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {

	/// <summary>
	/// Specifies a source of a string property filter comparison.
	/// </summary>
	public enum PropertyStringFilterSource {
		/// <summary>
		/// Gets a property's category.
		/// </summary>
		Category,
		/// <summary>
		/// Gets a property's display name.
		/// </summary>
		DisplayName,
		/// <summary>
		/// Gets an explanation of how to use the property.
		/// </summary>
		Description,
		/// <summary>
		/// Gets a property(s) value's name.
		/// </summary>
		ValueName,
		/// <summary>
		/// Gets a property(s) base value type name.
		/// </summary>
		ValueType
	}

}
