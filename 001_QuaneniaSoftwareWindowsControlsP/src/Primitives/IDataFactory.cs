using System.Collections.Generic;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {
	/// <summary>
	/// Represents the ability to create property and category objects for a specified value.
	/// </summary>
	/// <remarks>Data classes implement this interface to provide properties that will appear on a <see cref="DataPresenter"/>.</remarks>
	public interface IDataFactory {

		/// <summary>
		/// Returns a list of <see cref="IDataAccessor"/> objects to be rendered with a <see cref="DataPresenter"/> for the specified value.
		/// </summary>
		/// <param name="values">The values for which the properties will be generated.</param>
		/// <param name="options">A <see cref="DataFactoryOptions"/> that indicates how the values should be analyzed.</param>
		/// <returns>A list of <see cref="IDataAccessor"/> objects to be rendered with a <see cref="DataPresenter"/> for the specified value.</returns>
		IList<IDataAccessor> GetDataAccessors(object[] values, DataFactoryOptions options);
	}
}
