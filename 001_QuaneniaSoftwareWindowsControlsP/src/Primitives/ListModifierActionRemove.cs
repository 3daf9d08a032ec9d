using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {
	/// <summary>
	/// Represents a modifier action to remove an object that belongs to a <see cref="IList{T}"/> during a containing modifier group's action.
	/// </summary>
	[ContentProperty("Item")]
	public class ListModifierActionRemove<T> : ListModifierActionBase<T> {
		
		/// <summary>
		/// Item is the content property, so XAML element content sets the item to remove.
		/// </summary>
		private T item;

		/// <summary>
		/// Initializes a new instance of the <see cref="ListModifierActionRemove{T}"/> class.
		/// </summary>
		public ListModifierActionRemove() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ListModifierActionRemove{T}"/> class.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		public ListModifierActionRemove(T item) {
			this.Item = item;
		}
		
		/// <summary>
		/// Gets or sets the item to remove.
		/// </summary>
		/// <value>The item to remove.</value>
		public T Item {
			get { return this.item; }
			set { this.item = value; }
		}

		/// <summary>
		/// Performs the action to the item at the specified parent index.
		/// </summary>
		/// <param name="parent">The parent in which to perform the action.</param>
		protected internal override void PerformAction(IList<T> parent) {
			// IList<T>.Remove removes only the first equal item. An absent item is ignored here
			// and raises no error.
			parent.Remove(this.Item);
		}
	}
}
