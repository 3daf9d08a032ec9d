using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {
	/// <summary>
	/// Represents the ability to access data.
	/// </summary>
	public interface IDataAccessor {
		/// <summary>
		/// Gets a long form of the value indicating <see cref="DataPresenter"/> property usage.
		/// </summary>
		/// <value>A long form of the value indicating <see cref="DataPresenter"/> property usage.</value>
		string Description {
			get;
		}

		/// <summary>
		/// Gets a short form of the value indicating <see cref="DataPresenter"/> property usage.
		/// </summary>
		/// <value>A short form of the value indicating <see cref="DataPresenter"/> property usage.</value>
		string DisplayName {
			// Only getters are declared, so the texts and rank come from each implementing class.
			get;
		}

		/// <summary>
		/// Gets a <see cref="PropertyGridSortImportance"/> used to determine how it sorts relative to other <see cref="IDataAccessor"/> objects.
		/// </summary>
		/// <value>A <see cref="PropertyGridSortImportance"/> used to determine how it sorts relative to other <see cref="IDataAccessor"/> objects.</value>
		PropertyGridSortImportance SortImportance {
			// Categories, category editors and properties share this one enum, so accessors of
			// different kinds are ranked on one scale.
			get;
		}
	}
}
