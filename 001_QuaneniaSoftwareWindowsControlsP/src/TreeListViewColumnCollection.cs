using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>
	/// Represents the columns of a <see cref="TreeListView"/>.
	/// </summary>
	public class TreeListViewColumnCollection : ObservableCollection<GridViewColumn> {
	}
}
