using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>
	/// Represents a category item.
	/// </summary>
	[ContentProperty("Accessors")]
	public class PropertyGridCategoryItem : PropertyGridItem, ICategoryDataAccessor {

		private DataAccessorCollection accessors;

		/// <summary>
		/// Initializes the <see cref="PropertyGridCategoryItem"/> class.
		/// </summary>
		static PropertyGridCategoryItem() {
			// Category items sort with Category importance instead of the inherited default, so
			// they order apart from plain property items.
			SortImportanceProperty.OverrideMetadata(typeof(PropertyGridCategoryItem), new FrameworkPropertyMetadata(PropertyGridSortImportance.Category));
		}

		/// <summary>
		/// Initializes a new instance of the PropertyGridCategoryItem class.
		/// </summary>
		public PropertyGridCategoryItem() {
			// The collection is created with this item as its owner.
			this.accessors = new DataAccessorCollection(this);
		}

		/// <summary>
		/// Gets the accessors.
		/// </summary>
		/// <value>The accessors.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public DataAccessorCollection Accessors {
			get { return accessors; }
		}

		/// <summary>
		/// Gets an enumerator to the logical children.
		/// </summary>
		/// <value>An enumerator to the logical children.</value>
		protected override IEnumerator LogicalChildren {
			// The accessors are added to the logical children next to the base children, so
			// walking the logical tree reaches them.
			get { return QuaneniaSoftware.Windows.LogicalTreeHelperExtended.Merge(new object[] { base.LogicalChildren, this.Accessors }); }
		}

	}

}
