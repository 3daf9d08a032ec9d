using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {
	/// <summary>
	/// Converts the depth of a <see cref="TreeListViewItem"/> and its indentation width into the left margin of its first cell.
	/// </summary>
	public sealed class IndentationConverter : IMultiValueConverter {

		/// <summary>
		/// Returns a <see cref="Thickness"/> whose left side is depth times width.
		/// </summary>
		/// <param name="values">The depth (<see cref="int"/>) and the indentation width (<see cref="double"/>).</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">Not used.</param>
		/// <param name="culture">Not used.</param>
		/// <returns>The margin.</returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
			if ((values == null) || (values.Length < 2) || (!(values[0] is int)) || (!(values[1] is double)))
				return new Thickness();
			return new Thickness((int)values[0] * (double)values[1], 0, 0, 0);
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
