using System;
using System.Collections.Generic;
using System.Windows.Markup;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives
{
	/// <summary>
	/// Represents an object capable of modifying a list.
	/// </summary>
	/// <typeparam name="T">The type of the items in the list.</typeparam>
	[ContentProperty("Actions")]
	public class ListModifier<T>
	{
		private ListModifierActionCollection<T> actions;

		/// <summary>
		/// Initializes a new instance of the <see cref="ListModifier&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="parent">The parent list.</param>
		public ListModifier(IList<T> parent)
		{
			// Rejecting a null parent guarantees that Actions always wraps a real list.
			if (null == parent)
				throw new ArgumentNullException("parent");

			// Actions is assigned only here and has a private setter, so it is never null after
			// construction.
			this.Actions = new ListModifierActionCollection<T>(parent);
		}

		/// <summary>
		/// Gets the collection of actions to perform.
		/// </summary>
		public ListModifierActionCollection<T> Actions { get => actions; private set => actions = value; }
	}
}
