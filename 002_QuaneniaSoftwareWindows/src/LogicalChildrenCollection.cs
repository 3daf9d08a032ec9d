using System.Collections.Generic;

namespace QuaneniaSoftware.Windows {
	/// <summary>
	/// Represents a collection whose items are made logical children of the collection's parent.
	/// </summary>
	/// <typeparam name="T">The type of the items in the collection.</typeparam>
	public class LogicalChildrenCollection<T> : DeferrableObservableCollection<T> {

		/// <summary>
		/// May be null, in which case the collection parents nothing.
		/// </summary>
		private ILogicalParent parent;

		/// <summary>
		/// Initializes a new instance of the <see cref="LogicalChildrenCollection{T}"/> class.
		/// </summary>
		/// <param name="parent">The <see cref="ILogicalParent"/> that owns this collection, or <c>null</c>.</param>
		public LogicalChildrenCollection(ILogicalParent parent) {
			this.parent = parent;
		}

		/// <summary>
		/// Gets the <see cref="ILogicalParent"/> that owns this collection.
		/// </summary>
		public ILogicalParent Parent {
			get { return this.parent; }
		}

		/// <summary>
		/// Removes all items and detaches them from the parent.
		/// </summary>
		protected override void ClearItems() {
			List<T> oldItems = new List<T>(this);
			base.ClearItems();
			foreach (T item in oldItems)
				this.RemoveFromParent(item);
		}

		/// <summary>
		/// Inserts an item and makes it a logical child of the parent.
		/// </summary>
		/// <param name="index">The zero-based index at which to insert.</param>
		/// <param name="item">The item to insert.</param>
		protected override void InsertItem(int index, T item) {
			base.InsertItem(index, item);
			this.AddToParent(item);
		}

		/// <summary>
		/// Removes an item and detaches it from the parent.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		protected override void RemoveItem(int index) {
			T item = this[index];
			base.RemoveItem(index);
			this.RemoveFromParent(item);
		}

		/// <summary>
		/// Replaces an item, detaching the old one and attaching the new one.
		/// </summary>
		/// <param name="index">The zero-based index of the item to replace.</param>
		/// <param name="item">The new item.</param>
		protected override void SetItem(int index, T item) {
			T oldItem = this[index];
			base.SetItem(index, item);
			this.RemoveFromParent(oldItem);
			this.AddToParent(item);
		}

		private void AddToParent(T item) {
			if ((this.parent != null) && (item != null))
				this.parent.AddLogicalChild(item);
		}

		private void RemoveFromParent(T item) {
			if ((this.parent != null) && (item != null))
				this.parent.RemoveLogicalChild(item);
		}
	}
}
