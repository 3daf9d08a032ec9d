using System;
using System.Collections.Generic;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Represents a collection of <see cref="ListModifierActionBase{T}" /> objects.
	/// </summary>
	/// <typeparam name="T">The contained value type.</typeparam>
	/// <threadsafety static="true" instance="true" />
	public class ListModifierActionCollection<T> : QuaneniaSoftware.Windows.DeferrableObservableCollection<ListModifierActionBase<T>> {

		private IList<T> listParent;

		/// <summary>
		/// Initializes a new instance of the <see cref="ListModifierActionCollection&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="parent">An <see cref="IList&lt;T&gt;"/> that is the parent of the collection.</param>
		/// <exception cref="ArgumentNullException"><paramref name="parent" /> is <see langword="null" />.</exception>
		public ListModifierActionCollection(IList<T> parent) {
			// Parent is never null afterwards, since its setter is private and only set here.
			if (null == parent)
				throw new ArgumentNullException("parent");
			Parent = parent;
		}

		/// <summary>
		/// Removes all elements from the <see cref="QuaneniaSoftware.Collections.LimitedObservableCollectionBase{T}" />.
		/// </summary>
		protected override void ClearItems() {}

		/// <summary>
		/// Inserts an item into the <see cref="QuaneniaSoftware.Collections.LimitedObservableCollectionBase{T}" /> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which the item should be inserted.</param>
		/// <param name="item">The item to insert into the collection.</param>
		protected override void InsertItem(Int32 index, ListModifierActionBase<T> item) {
			// An added action runs against Parent at once. Because the base is not called, the
			// action itself is not kept and the collection stays empty. Null items are ignored.
			if (null != item)
				item.PerformAction(Parent);
		}

		/// <summary>
		/// Removes the item at the specified index from the <see cref="QuaneniaSoftware.Collections.LimitedObservableCollectionBase{T}" />.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		protected override void RemoveItem(Int32 index) {}

		/// <summary>
		/// Gets the <see cref="IList&lt;T&gt;"/> that is the parent of the collection.
		/// </summary>
		/// <value>The <see cref="IList&lt;T&gt;"/> that is the parent of the collection.</value>
		public IList<T> Parent {
			get { return listParent; }
			private set { listParent = value; }
		}

		/// <summary>
		/// Sets the item at the specified index to a new value.
		/// </summary>
		/// <param name="index">The zero-based index of the item to replace.</param>
		/// <param name="item">The new value for the item at the specified index.</param>
		protected override void SetItem(Int32 index, ListModifierActionBase<T> item) {
			// Replacing an item runs the new action against Parent just as an insert does. The
			// index is ignored and nothing is stored.
			if (null != item)
				item.PerformAction(Parent);
		}

	}

}
