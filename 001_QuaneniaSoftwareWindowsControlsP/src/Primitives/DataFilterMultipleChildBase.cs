using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {
	/// <summary>
	/// Represents the abstract base class for data filters with multiple child data filters.
	/// </summary>
	[ContentProperty("DataFilters")]
	public abstract class DataFilterMultipleChildBase : DataFilter {

		private DataFilterCollection dataFilters;
		
		/// <summary>
		/// Initializes a new instance of the DataFilterMultipleChildBase class.
		/// </summary>
		protected DataFilterMultipleChildBase() {
			this.dataFilters = new DataFilterCollection(this);
			// The collection is created once and never replaced, so this single subscription lasts
			// for the object's lifetime. Every add, remove, replace or reset in the child filters
			// raises this filter's own change notification.
			this.dataFilters.CollectionChanged += new NotifyCollectionChangedEventHandler(OnDataFiltersCollectionChanged);
		}

		/// <summary>
		/// Occurs when the data filters collection changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event arguments.</param>
		private void OnDataFiltersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			this.OnFilterChanged();
		}
		
		/// <summary>
		/// Gets the <see cref="DataFilterCollection"/> containing child data filters.
		/// </summary>
		/// <value>A <see cref="DataFilterCollection"/> containing the child data filters.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public DataFilterCollection DataFilters {
			get { return this.dataFilters; }
		}

		/// <summary>
		/// Gets an enumerator to the logical children.
		/// </summary>
		/// <value>An enumerator to the logical children.</value>
		protected override IEnumerator LogicalChildren {
			// Child filters are merged into the logical children after the base children, so they
			// are reached when the logical tree is walked.
			get { return QuaneniaSoftware.Windows.LogicalTreeHelperExtended.Merge(new object[] { base.LogicalChildren, this.DataFilters }); }
		}

	}

}
