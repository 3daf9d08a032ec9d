namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {

	/// <summary>
	/// Specifies a type of cell content.
	/// </summary>
	public enum CellContentType {
		/// <summary>
		/// No cell content will be displayed.
		/// </summary>
		None,
		/// <summary>
		/// The cell content type will be determined by the current state.
		/// </summary>
		Auto,
		/// <summary>
		/// The <see cref="PropertyItem.DisplayMemberPath"/> value will be displayed.
		/// </summary>
		DisplayMemberOnly,
		/// <summary>
		/// A custom data presenter will be displayed.
		/// </summary>
		PresenterContentOnly
	}

}
