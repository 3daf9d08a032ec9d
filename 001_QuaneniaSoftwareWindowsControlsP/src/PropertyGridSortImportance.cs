namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {

	/// <summary>
	/// Specifies one of the possible sort importance levels.
	/// </summary>
	public enum PropertyGridSortImportance {
		/// <summary>
		/// Values start at 0 and rise in declaration order, so reordering members changes their
		/// numbers.
		/// </summary>
		BeforeCategory,
		Category,
		AfterCategory,
		BeforeCategoryEditor,
		CategoryEditor,
		AfterCategoryEditor,
		BeforeProperties,
		Properties,
		AfterProperties
	}
}
