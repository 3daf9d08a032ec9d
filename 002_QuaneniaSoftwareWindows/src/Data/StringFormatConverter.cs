namespace QuaneniaSoftware.Windows.Data {
	using System;
	using System.Globalization;
	using System.Windows;
	using System.Windows.Data;

	/// <summary>
	/// Provides a multi value converter that uses the <see cref="O:System.String.Format"/>
	/// method to convert values.
	/// </summary>
	[ValueConversion(typeof(object), typeof(string))]
	public class StringFormatConverter : IMultiValueConverter, IValueConverter {

		/// <summary>
		/// Converts multi values to a single value.
		/// </summary>
		/// <param name="values">The source data.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter binding parameter</param>
		/// <param name="culture">The culture information to use in the convert operation.</param>
		/// <returns>The converted value.</returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
			// A parameter that is not a string also throws here, not only a null one.
			string formatString = parameter as string;
			if (null == formatString)
				throw new ArgumentException("A format string must be passed in the converter's parameter.");
			// values[0] fills {0}, values[1] fills {1}, and so on. With "{0} of {1}", 3 and 10
			// give "3 of 10". A placeholder beyond the last value makes String.Format throw a
			// FormatException. The binding culture formats numbers and dates.
			return String.Format(culture, formatString, values);
		}

		/// <summary>
		/// Converts a value back into one or more source values if binding is set to <see cref="BindingMode.TwoWay"/>.
		/// </summary>
		/// <param name="value">The converted binding value.</param>
		/// <param name="targetTypes">The array of types to convert to.</param>
		/// <param name="parameter">The converter binding parameter</param>
		/// <param name="culture">The culture information to use in the convert operation.</param>
		/// <returns>An array containing values corresponding to the types in <paramref name="targetTypes"/>.</returns>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Converts values.
		/// </summary>
		/// <param name="value">The source data.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter binding parameter</param>
		/// <param name="culture">The culture information to use in the convert operation.</param>
		/// <returns>The converted value.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// As in the multi-value Convert, the format must come from the converter parameter.
			string formatString = parameter as string;
			if (null == formatString)
				throw new ArgumentException("A format string must be passed in the converter's parameter.");
			// The single value fills {0}, so any higher placeholder throws a FormatException.
			return String.Format(culture, formatString, value);
		}

		/// <summary>
		/// Converts a value back into one or more source values if binding is set to <see cref="BindingMode.TwoWay"/>.
		/// </summary>
		/// <param name="value">The converted binding value.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter binding parameter</param>
		/// <param name="culture">The culture information to use in the convert operation.</param>
		/// <returns>The converted value.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotImplementedException();
		}
	}
}
