namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {

	/// <summary>
	/// Specifies an operation to perform when filtering data that is a <see cref="System.Boolean"/> value.
	/// </summary>
	public enum BooleanFilterOperation {
		/// <summary>
		/// The values must be equal.
		/// </summary>
		Equals,
		/// <summary>
		/// The values must not be equal.
		/// </summary>
		NotEquals,
		/// <summary>
		/// A logical AND operation is performed.
		/// </summary>
		And,
		/// <summary>
		/// A logical OR operation is performed.
		/// </summary>
		Or,
		/// <summary>
		/// A logical XOR operation is performed.
		/// </summary>
		Xor
	}
}
