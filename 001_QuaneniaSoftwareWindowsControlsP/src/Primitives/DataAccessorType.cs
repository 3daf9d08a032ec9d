namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Specifies one of the possible data accessor types.
	/// </summary>
	public enum DataAccessorType {
		/// <summary>
		/// The <see cref="IDataAccessor"/> type has not been determined or is unknown.
		/// </summary>
		None,
		/// <summary>
		/// The <see cref="IDataAccessor"/> is an <see cref="ICategoryDataAccessor"/>.
		/// </summary>
		Category,
		/// <summary>
		/// The <see cref="IDataAccessor"/> is an <see cref="ICategoryEditorDataAccessor"/>.
		/// </summary>
		CategoryEditor,
		/// <summary>
		/// The <see cref="IDataAccessor"/> is an <see cref="IPropertyDataAccessor"/>.
		/// </summary>
		Property
	}
}
