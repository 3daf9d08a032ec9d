using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QuaneniaSoftware.Windows.Controls.Calendar {
		
	/// <summary>
	/// Converts a <see cref="DateTime"/> to a <see cref="String"/> and
	/// from a <see cref="String"/> to a <see cref="DateTime"/>.
	/// </summary>
	[ValueConversion(typeof(DateTime), typeof(String))]
	public class DateTimeToStringConverter : IValueConverter {

		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// Determine if a pattern enum value was passed in
			DateTimeToStringPattern pattern = DateTimeToStringPattern.Default;
			// An enum parameter selects a predefined pattern. Any other parameter leaves Default.
			if (parameter is DateTimeToStringPattern)
				pattern = (DateTimeToStringPattern)parameter;

			// Convert DateTime to string
			if (value is DateTime) {
				// A string parameter is used as a custom pattern and takes precedence. The enum
				// check above has already left Default in that case.
				string stringPattern = parameter as String;
				if (stringPattern != null)
					return DateTimeHelper.ConvertDateTimeToString((DateTime)value, stringPattern, culture);
				else
					return DateTimeHelper.ConvertDateTimeToString((DateTime)value, pattern, culture);
			}
			else
				return String.Empty;
		}

		/// <summary>
		/// Converts a value.
		/// </summary>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		/// <param name="value">The value produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			// The culture is required only here. Convert passes it through without checking it.
			if (culture == null) throw new ArgumentNullException("culture");
			String stringValue = value as String;
			if (stringValue != null) {
				// Text that does not parse with the culture's date format throws rather than
				// returning null.
				return DateTime.Parse(stringValue, culture.DateTimeFormat);
			}
			// Non-string input, including null, converts back to null.
			return null;
		}
	}
}
