using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives
{
	/// <summary>
	/// Clears all items in a list.
	/// </summary>
	/// <typeparam name="T">The type to use for the items in the list.</typeparam>
	/// <remarks>
	/// A 'clear' action can be created in two ways in XAML. Below is an example of creating
	/// the action explicitly.
	/// <code language="XAML">
	/// &lt;ListModifierActionClear /&gt;
	/// </code>
	/// The second way is to omit the 'clear' action element entirely and only supply a list of
	/// actions to include, as an example;
	/// <code language="XAML">
	/// &lt;my:MyCustomView&gt;
	///		&lt;my:MyCustomView.Sorts&gt;
	///			&lt;my:FileInfoCreationDateDescendingSorter /&gt;
	///			&lt;my:FileInfoNameAscendingSorter /&gt;
	///		&lt;/my:MyCustomView.Sorts&gt;
	/// &lt;/my:MyCustomView&gt;
	/// </code>
	/// In the second example, the 'CreationDate' and 'Name' sorts are completely separate instances
	/// of the <b>FileInfo...Sorter</b> types. The implication here is that the 'Name' sorter will always
	/// add to the sorts defined by the 'CreationDate' sorter, each time they're applied.
	/// <para></para>
	/// Because the 'Name' sort action is physically specified after the 'Creationdate' sort
	/// action, the 'Name' sorting will only be applied for items that showed equality under the
	/// 'CreationDate' sorting. If the two sort actions are specified in reverse order, it can be
	/// easily seen that subsequent sorts would have fewer items to sort, one of the most important
	/// reasons that you should specify the 'clear' sort action in almost every case.
	/// </remarks>
	public class ListModifierActionClear<T> : ListModifierActionBase<T> {

		/// <summary>
		/// Performs the action on the passed list.
		/// </summary>
		/// <param name="parent">The list on which to perform the action.</param>
		protected internal override void PerformAction(IList<T> parent) {
			// Empties the whole list, so actions listed after this one start from an empty list
			// instead of adding to earlier entries.
			parent.Clear();
		}
	}
}
