using QuaneniaSoftware.Windows.Themes;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Themes {

	/// <summary>
	/// Represents a collection of shared tree list view resources for a common theme.
	/// </summary>
	/// <preliminary />
	public abstract class TreeListViewCommonDictionary : TreeListViewBaseDictionary {
	}

}
