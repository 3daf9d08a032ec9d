using QuaneniaSoftware.Windows;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	
	/// <summary>
	/// Represents a collection of <see cref="IPropertyDataAccessor"/> objects.
	/// </summary>
	public class PropertyDataAccessorCollection : LogicalChildrenCollection<IPropertyDataAccessor> {
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyDataAccessorCollection"/> class.
		/// </summary>
		public PropertyDataAccessorCollection() : base(null) { }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyDataAccessorCollection"/> class.
		/// </summary>
		/// <param name="parent">The instance of <see cref="ILogicalParent"/> that owns this collection.</param>
		public PropertyDataAccessorCollection(ILogicalParent parent) : base(parent) { }

		/// <summary>
		/// Gets the <see cref="IPropertyDataAccessor"/> with a specified value name.
		/// </summary>
		/// <value>The <see cref="IPropertyDataAccessor"/> with the specified value name.</value>
		public IPropertyDataAccessor this[string name] {
			get {
				// This is a linear scan that returns the first match and skips null entries. The
				// string comparison is ordinal and case-sensitive.
				foreach (IPropertyDataAccessor item in this) {
					if ((item != null) && (item.ValueName == name))
						return item;
				}
				// An unknown name returns null rather than throwing.
				return null;
			}
		}
	}
}
