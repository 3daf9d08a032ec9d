using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace QuaneniaSoftware.Windows {
	/// <summary>
	/// Represents an observable collection whose change notifications can be deferred while a batch of changes is made.
	/// </summary>
	/// <typeparam name="T">The type of the items in the collection.</typeparam>
	public class DeferrableObservableCollection<T> : ObservableCollection<T> {

		/// <summary>
		/// Nesting depth of BeginUpdate calls, and whether anything changed while deferred.
		/// </summary>
		private int updateCount;
		private bool isChangePending;

		/// <summary>
		/// Initializes a new instance of the <see cref="DeferrableObservableCollection{T}"/> class.
		/// </summary>
		public DeferrableObservableCollection() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeferrableObservableCollection{T}"/> class that contains the specified items.
		/// </summary>
		/// <param name="collection">The items to copy into the new collection.</param>
		public DeferrableObservableCollection(IEnumerable<T> collection) : base(collection) {}

		/// <summary>
		/// Gets a value indicating whether change notifications are currently deferred.
		/// </summary>
		public bool IsUpdating {
			get { return (this.updateCount > 0); }
		}

		/// <summary>
		/// Defers change notifications until the matching <see cref="EndUpdate"/> call.
		/// </summary>
		public void BeginUpdate() {
			this.updateCount++;
		}

		/// <summary>
		/// Ends a deferral started by <see cref="BeginUpdate"/>. When the outermost deferral ends and the collection changed
		/// meanwhile, a single reset notification is raised.
		/// </summary>
		public void EndUpdate() {
			if (this.updateCount == 0)
				return;
			this.updateCount--;
			if ((this.updateCount == 0) && (this.isChangePending)) {
				this.isChangePending = false;
				base.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
				base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
				base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		/// <summary>
		/// Raises the <see cref="ObservableCollection{T}.CollectionChanged"/> event, unless notifications are deferred.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
			if (this.IsUpdating)
				this.isChangePending = true;
			else
				base.OnCollectionChanged(e);
		}

		/// <summary>
		/// Raises the <see cref="ObservableCollection{T}.PropertyChanged"/> event, unless notifications are deferred.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e) {
			if (this.IsUpdating)
				this.isChangePending = true;
			else
				base.OnPropertyChanged(e);
		}
	}
}
