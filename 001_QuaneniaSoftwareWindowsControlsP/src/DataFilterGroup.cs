using System.Windows;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>Represents a group of filters that are connected by a logical operation.</summary>
	public class DataFilterGroup : DataFilterMultipleChildBase {
		/// <summary>Gets the identifier for the Operation property.</summary>
		public static readonly DependencyProperty OperationProperty = DependencyProperty.Register(
			"Operation",
			typeof(DataFilterGroupOperation),
			typeof(DataFilterGroup),
			new FrameworkPropertyMetadata(DataFilterGroupOperation.And, OnOperationPropertyValueChanged)
		);

		/// <summary>Called when the value of the OperationProperty property changes.</summary>
		/// <param name="d">The <see cref="DependencyObject"/> on which the property has changed value.</param>
		/// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
		private static void OnOperationPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			// Any change of Operation is reported as a filter change, so results that depend on
			// this group are evaluated again.
			DataFilterGroup dataFilterGroup = (DataFilterGroup)d;	
			dataFilterGroup.OnFilterChanged();
		}

		/// <summary>Filters the specified data accessor.</summary>
		/// <param name="dataAccessor">An <see cref="IDataAccessor"/> to filter.</param>
		/// <returns><b>true</b> if the data accessor should be available; otherwise, <b>false</b>.</returns>
		public override bool Filter(IDataAccessor dataAccessor) {
			// Check this filter
			if (!this.IsEnabled) return false;

			// A disabled group rejects every accessor before any child is looked at; children that
			// are null or disabled are skipped in both branches.
			if (DataFilterGroupOperation.Or == this.Operation) {
				// The operation is 'or', so process all enabled filters
				foreach (IDataFilter dataFilter in this.DataFilters) {
					if ((dataFilter != null) && dataFilter.IsEnabled) {
						if (dataFilter.Filter(dataAccessor))
							return true;
					}
				}
				return false;
			}
			else {
				// The operation is 'and', so process all enabled filters
				bool filterChildFound = false;
				// Only enabled, non-null children count; with none of them present this branch
				// returns false.
				foreach (IDataFilter dataFilter in this.DataFilters) {
					if ((dataFilter != null) && dataFilter.IsEnabled) {
						if (!dataFilter.Filter(dataAccessor))
							return false;

						// Ensures that at least one child filter is enabled
						filterChildFound = true;
					}
				}
				// filterChildFound stays false when every child is null or disabled, so an empty
				// group rejects the accessor.
				return filterChildFound;
			}
		}
		
		/// <summary>
		/// Gets or sets the logical operation that will be applied to all child filters.
		/// </summary>
		/// <value>
		/// A <see cref="DataFilterGroupOperation"/> representing the logical operation that will be applied to all child filters.
		/// The default value is <see cref="DataFilterGroupOperation.And"/>.
		/// </value>
		public DataFilterGroupOperation Operation {
			get { 
				return (DataFilterGroupOperation)this.GetValue(OperationProperty); 
			}
			set { 
				this.SetValue(OperationProperty, value); 
			}
		}
		
	}
}
