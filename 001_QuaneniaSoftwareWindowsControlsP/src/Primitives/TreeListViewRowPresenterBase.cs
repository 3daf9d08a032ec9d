using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;


namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {
	/// <summary>
	/// Represents the base class for columns within a <see cref="TreeListView"/> control to be presented in a <see cref="Primitives.TreeListViewRowPresenter"/> control.
	/// </summary>
	public abstract class TreeListViewRowPresenterBase : ItemsControl {
	
		/// <summary>
		/// Performs shared class constructor logic.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static TreeListViewRowPresenterBase() {
			// Disable the Focusable and IsTabStop
			UIElement.FocusableProperty.OverrideMetadata(typeof(TreeListViewRowPresenterBase), new FrameworkPropertyMetadata(false));
			// Together with the Focusable override, this keeps the row presenter out of keyboard
			// focus and tab order. Focus then goes to the cells it hosts.
			Control.IsTabStopProperty.OverrideMetadata(typeof(TreeListViewRowPresenterBase), new FrameworkPropertyMetadata(false));
			// Overriding metadata on the attached Columns property lets every presenter react when
			// a column collection is assigned or replaced. That includes a value that reaches it
			// by inheritance.
			TreeListView.ColumnsProperty.OverrideMetadata(typeof(TreeListViewRowPresenterBase), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnColumnsPropertyValueChanged), null));
		}

		/// <summary>
		/// Occurs when the <see cref="ObservableCollection{TreeListViewColumn}"/> has changed.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// Any add, remove, move or reset in the column collection triggers a full rebuild
			// rather than an incremental update.
			this.UpdateItems();
		}

		/// <summary>
		/// Occurs when the <see cref="TreeListView.ColumnsProperty"/> value has changed.
		/// </summary>
		/// <param name="d">The <see cref="DependencyObject"/> that the property exists on.</param>
		/// <param name="e">Event arguments for the <see cref="DependencyPropertyChangedEventArgs"/>.</param>
		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Windows.DependencyObject.ClearValue(System.Windows.DependencyPropertyKey)")]
		private static void OnColumnsPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			// The callback is static and shared, so the concrete presenter is recovered from the
			// sender. Any other object type is ignored.
			TreeListViewRowPresenterBase instance = d as TreeListViewRowPresenterBase;
			if (instance == null) return;

			TreeListViewColumnCollection oldCollection = e.OldValue as TreeListViewColumnCollection;
			// Unhooking from the old collection must happen before hooking the new one. Otherwise
			// a replaced collection keeps the presenter alive and keeps triggering rebuilds for
			// columns it no longer shows.
			if (oldCollection != null) oldCollection.CollectionChanged -= new NotifyCollectionChangedEventHandler(instance.OnColumnsChanged);

			TreeListViewColumnCollection newCollection = e.NewValue as TreeListViewColumnCollection;
			// A null or non-column value leaves the presenter with no subscription. The rebuild
			// below still runs so the cells reflect the empty state.
			if (newCollection != null) newCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(instance.OnColumnsChanged);

			// The rebuild runs after the handler swap, so UpdateItems sees the new collection
			// through Columns.
			instance.UpdateItems();
		}

		/// <summary>
		/// Updates the control's items to reflect the current columns.
		/// </summary>
		protected abstract void UpdateItems();

		/// <summary>
		/// Gets a reference to the parent <see cref="TreeListView"/> control's <see cref="ObservableCollection{TreeListViewColumn}"/> collection.
		/// </summary>
		protected TreeListViewColumnCollection Columns {
			// This reads the attached value on this element, which may come through inheritance
			// from the parent TreeListView. It can be null when no columns are set.
			get { return TreeListView.GetColumns(this); }
		}
	}
}
