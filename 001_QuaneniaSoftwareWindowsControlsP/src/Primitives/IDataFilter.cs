using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {
	/// <summary>
	/// Represents the ability to filter (omit) property and category accessors from a property collection.
	/// </summary>
	public interface IDataFilter {

		/// <summary>
		/// Gets a value indicating whether the filter is enabled or not.
		/// </summary>
		/// <value><c>true</c> if the filter is enabled; otherwise, <c>false</c>.</value>
		bool IsEnabled { get; }

		/// <summary>
		/// Gets a value indicating whether the specified property accessor should be included in the property collection or not.
		/// </summary>
		/// <param name="dataAccessor">The <see cref="IDataAccessor"/> to analyze in order to allow or filter it.</param>
		/// <returns><c>true</c> if the property accessor should be allowed in the property collection; otherwise, <c>false</c>.</returns>
		bool Filter(IDataAccessor dataAccessor);

		/// <summary>
		/// Occurs when the filter has changed.
		/// </summary>
		event EventHandler<RoutedEventArgs> FilterChanged;
	}
}
