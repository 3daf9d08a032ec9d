namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {

	/// <summary>
	/// Specifies a source of a boolean property filter comparison.
	/// </summary>
	public enum PropertyBooleanFilterSource {
		/// <summary>
		/// Gets whether a property can be reset.
		/// </summary>
		CanReset,
		/// <summary>
		/// Gets whether a property is limited to standard values.
		/// </summary>
		IsLimitedToStandardValues,
		/// <summary>
		/// Gets whether a property is mergable.
		/// </summary>
		IsMergable,
		/// <summary>
		/// Gets whether a property is modified.
		/// </summary>
		IsModified,
		/// <summary>
		/// Gets whether a property is read-only.
		/// </summary>
		IsReadOnly
	}

}
