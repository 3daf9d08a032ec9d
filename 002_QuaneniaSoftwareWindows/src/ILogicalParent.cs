namespace QuaneniaSoftware.Windows {
	/// <summary>
	/// Represents an element that can take objects as logical children on behalf of a collection it owns.
	/// </summary>
	public interface ILogicalParent {

		/// <summary>
		/// Adds the specified object as a logical child.
		/// </summary>
		/// <param name="child">The child to add.</param>
		void AddLogicalChild(object child);

		/// <summary>
		/// Removes the specified object from the logical children.
		/// </summary>
		/// <param name="child">The child to remove.</param>
		void RemoveLogicalChild(object child);
	}
}
