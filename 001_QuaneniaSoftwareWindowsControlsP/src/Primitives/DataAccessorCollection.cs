using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Windows.Media;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives
{
	/// <summary>
	/// Manages a list of <see cref="IDataAccessor"/> objects for logical parenting and FrameworkTemplate even handling.
	/// </summary>
	public class DataAccessorCollection : QuaneniaSoftware.Windows.LogicalChildrenCollection<IDataAccessor>
	{
		/// <summary>Initializes a new instance of the <see cref="DataAccessorCollection"/> class.</summary>
		public DataAccessorCollection() : base(null) {}

		/// <summary>Initializes a new instance of the <see cref="DataAccessorCollection"/> class.</summary>
		/// <param name="parent">An <see cref="QuaneniaSoftware.Windows.ILogicalParent"/> representing the parent of this collection.</param>
		public DataAccessorCollection(QuaneniaSoftware.Windows.ILogicalParent parent) : base(parent) {}

		/// <summary>
		/// Gets the <see cref="IDataAccessor"/> with the specified name.
		/// </summary>
		/// <param name="name">The name of the <see cref="IDataAccessor"/> to locate.</param>
		/// <value>
		/// The <see cref="IDataAccessor"/> with the specified name.
		/// </value>
		public IDataAccessor this[string name] {
			get {
				// A linear scan that compares DisplayName rather than any other name; the first
				// match wins, so duplicate display names hide the later entries.
				foreach (var dataAccessor in this) {
					if ((dataAccessor != null) && dataAccessor.DisplayName == name)
						return dataAccessor;
				}
				// Returns null when nothing matches instead of throwing.
				return null;
			}
		}

	}
}
