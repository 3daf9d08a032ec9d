namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Provides data access for a category of properties.
	/// </summary>
	public class CategoryDataAccessor : DataAccessorBase, ICategoryDataAccessor {

		private DataAccessorCollection accessors = new DataAccessorCollection();
		private string displayName;

		/// <summary>
		/// Initializes a new instance of the <see cref="CategoryDataAccessor"/> class.
		/// </summary>
		/// <param name="displayName">The title of the category.</param>
		public CategoryDataAccessor(string displayName) {
			this.displayName = displayName;
		}

		/// <summary>
		/// Gets the accessors of the properties and category editors in the category.
		/// </summary>
		public DataAccessorCollection Accessors {
			get { return this.accessors; }
		}

		/// <summary>
		/// Gets the description of the category; categories have none.
		/// </summary>
		public override string Description {
			get { return null; }
		}

		/// <summary>
		/// Gets the title of the category.
		/// </summary>
		public override string DisplayName {
			get { return this.displayName; }
		}

		/// <summary>
		/// Gets the sorting importance of categories.
		/// </summary>
		public override PropertyGridSortImportance SortImportance {
			get { return PropertyGridSortImportance.Category; }
		}

		/// <summary>
		/// Releases the accessors of the category together with the category.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if ((disposing) && (!this.IsDisposed)) {
				foreach (IDataAccessor accessor in this.accessors) {
					System.IDisposable disposable = accessor as System.IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns the title of the category.
		/// </summary>
		public override string ToString() {
			return this.displayName ?? base.ToString();
		}
	}
}
