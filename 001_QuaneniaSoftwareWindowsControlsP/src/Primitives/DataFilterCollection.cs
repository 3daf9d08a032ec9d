namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {
	/// <summary>
	/// Represents a collection of <see cref="IDataFilter"/> objects that are logical children of the filter owning them.
	/// </summary>
	public class DataFilterCollection : QuaneniaSoftware.Windows.LogicalChildrenCollection<IDataFilter> {

		/// <summary>
		/// Initializes a new instance of the <see cref="DataFilterCollection"/> class.
		/// </summary>
		/// <param name="parent">The <see cref="ILogicalParent"/> that owns this collection.</param>
		public DataFilterCollection(ILogicalParent parent) : base(parent) {}
	}
}
