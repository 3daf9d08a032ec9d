using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {
	/// <summary>
	/// Represents an action that a <see cref="ListModifier{T}"/> performs on a list.
	/// </summary>
	/// <typeparam name="T">The type of the items in the list.</typeparam>
	public abstract class ListModifierActionBase<T> {

		/// <summary>
		/// Performs the action on the passed list.
		/// </summary>
		/// <param name="parent">The list on which to perform the action.</param>
		protected internal abstract void PerformAction(IList<T> parent);
	}
}
