namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {

	/// <summary>
	/// Specifies a mode for displaying modified properties.
	/// </summary>
	public enum ModifiedPropertyDisplayMode {
		/// <summary>
		/// Modified properties are not highlighted.
		/// </summary>
		None,
		/// <summary>
		/// Property values are bold when modified.
		/// </summary>
		BoldValue,
		/// <summary>
		/// Property names are bold when modified.
		/// </summary>
		BoldName,
		/// <summary>
		/// Property values are italic when modified.
		/// </summary>
		ItalicValue,
		/// <summary>
		/// Property names are italic when modified.
		/// </summary>
		ItalicName
	}
}
