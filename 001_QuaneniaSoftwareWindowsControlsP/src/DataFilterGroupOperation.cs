namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {

	/// <summary>
	/// Specifies an operation to perform when combining data filters.
	/// </summary>
	public enum DataFilterGroupOperation {

		/// <summary>
		/// A logical AND operation is performed.
		/// </summary>
		And,
		/// <summary>
		/// A logical OR operation is performed.
		/// </summary>
		Or

	}

}
