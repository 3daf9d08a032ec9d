using QuaneniaSoftware.Windows.Themes;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Themes {
	/// <summary>
	/// Represents the base resource dictionary for themed tree list views.
	/// </summary>
	/// <preliminary />
	public abstract class TreeListViewBaseDictionary : ThemedResourceDictionary {

		/// <summary>
		/// Gets the <see cref="ThemedResourceDictionary.Group"/> property value for tree list views.
		/// </summary>
		public const string GroupName = "TreeListView";

		/// <summary>
		/// Gets the group for the resource dictionary.
		/// </summary>
		/// <value>The group for the resource dictionary.</value>
		public override string Group {
			// All tree list dictionaries report the same group, "TreeListView". Each theme
			// dictionary sets its own Theme.
			get { return TreeListViewBaseDictionary.GroupName; }
		}

	}

}
