using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuaneniaSoftware.Windows.Controls.Calendar {
		
	/// <summary>
	/// Converts a <see cref="DayOfWeek"/> object to a <see cref="DayOfWeekItem"/>.
	/// </summary>
	[ValueConversion(typeof(DayOfWeek), typeof(DayOfWeekItem))]
	[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId = "ToDay")]
	public class DayOfWeekToDayOfWeekItemConverter : IValueConverter {

		/// <summary>
		/// Converts a <see cref="DayOfWeek"/> to a <see cref="DayOfWeekItem"/>.
		/// </summary>
		/// <returns>The <see cref="DayOfWeekItem"/> object that represents the formatted <paramref name="value"/>.</returns>
		/// <param name="value">The <see cref="DayOfWeek"/> to convert to an object.</param>
		/// <param name="targetType">The type of object to return. This parameter is unused.</param>
		/// <param name="parameter">The value to use as the converter parameter. This parameter is unused.</param>
		/// <param name="culture">The culture to use when performing the conversion. This parameter is unused.</param>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// Validate
			if (!(value is DayOfWeek)) throw new ArgumentException("value must be of type DayOfWeek.", "value");

			// Convert
			return new DayOfWeekItem((DayOfWeek)value);
		}

		/// <summary>
		/// Converts a <see cref="DayOfWeekItem"/> back to a <see cref="DayOfWeek"/>.
		/// </summary>
		/// <returns>null. Convert back is not supported.</returns>
		/// <param name="value">The <see cref="DayOfWeekItem"/> to convert to a <see cref="DayOfWeek"/>.</param>
		/// <param name="targetType">The target type. This parameter is unused.</param>
		/// <param name="parameter">The value to use as the converter parameter. This parameter is unused.</param>
		/// <param name="culture">The culture to use when performing the conversion. This parameter is unused.</param>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// Ignore
			return null;
		}
	}
}
