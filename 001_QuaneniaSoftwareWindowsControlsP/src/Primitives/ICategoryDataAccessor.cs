using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Represents the ability to access data for categories of properties.
	/// </summary>
	public interface ICategoryDataAccessor : IDataAccessor {

		/// <summary>
		/// Gets a collection of data accessor objects.
		/// </summary>
		/// <value>A collection of data accessor objects.</value>
		DataAccessorCollection Accessors { get; }

	}
}
