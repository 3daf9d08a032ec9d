namespace QuaneniaSoftware.Windows {
	using System;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.Windows;

	/// <summary>
	/// Represents a length object which can be expressed in both unit and pixel sizes.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(UnitConverter))]
	public struct Unit {

		/// <summary>
		/// Returns an <see cref="Unit"/> which is the result of instantiating the class using its default constructor.  This is used in place of a null <see cref="Unit"/> value.
		/// <para>To determine whether a <see cref="Unit"/> value is the <see cref="Empty"/> unit, get the value of its <see cref="Unit.IsEmpty"/> property.</para></summary>
		public static readonly Unit Empty = new Unit();

		private readonly UnitType	type;
		private readonly double		value;

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> struct.
		/// </summary>
		/// <param name="value">The value in pixels.</param>
		public Unit(double value) {
			this.value = value;
			this.type = UnitType.Pixel;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> struct.
		/// </summary>
		/// <param name="value">The value in the specified unit type.</param>
		/// <param name="type">The type or measurement of the unit.</param>
		public Unit(double value, UnitType type) {
			this.value = value;
			this.type = type;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> struct.
		/// </summary>
		/// <param name="value">The combined numeric and type value.</param>
		/// <exception cref="FormatException">The value string was invalid.</exception>
		public Unit(string value) : this(value, CultureInfo.CurrentCulture, UnitType.Pixel) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> struct.
		/// </summary>
		/// <param name="value">The combined numeric and type value.</param>
		/// <param name="culture">The culture.</param>
		/// <exception cref="FormatException">The value string was invalid.</exception>
		public Unit(string value, CultureInfo culture) : this(value, culture, UnitType.Pixel) { }

		/// <summary>
		/// Null or empty input gives the Empty unit instead of throwing. A number with no suffix
		/// takes defaultType, so "12" is 12 pixels and " 12 CM " is 12 centimetres.
		/// </summary>
		internal Unit(string value, CultureInfo culture, UnitType defaultType) {
            if (string.IsNullOrEmpty(value)) {
				// Set an empty default value
				this.value = 0;
				// Only the type marks this as Empty; IsEmpty, ToString and Equals all test it.
				this.type = UnitType.Empty;
			}
			else {
				// Ensure there is a culture to use
				if (culture == null)
					culture = CultureInfo.CurrentCulture;

				// Trim the value
				string trimmedValue = value.Trim();

				// Loop forward in the trimmed value to find the numeric portion of the string
				int trimmedValueLength = trimmedValue.Length;
				// Stays -1 when the first character is not numeric, so "px12" throws below.
				int endOfNumericPortion = -1;
				for (int index = 0; index < trimmedValueLength; index++) {
					char c = trimmedValue[index];
					// Digits, minus, period and comma are accepted anywhere in the leading run, so
					// "1-2" or "1,5" reach DoubleConverter, which rejects or accepts them by
					// culture. The run stops at the first other character, so "1e3" splits into 1
					// and the suffix "e3".
					if (((((c >= '0') && (c <= '9')) || (c == '-')) || ((c == '.') || (c == ','))))
						endOfNumericPortion = index;
					else
						break;
				}

				// If there is no numeric portion
				if (endOfNumericPortion == -1) {
					// Throw an exception
					throw new FormatException(string.Format(CultureInfo.CurrentCulture, "'{0}' cannot be parsed as a unit as there are no numeric values in it. Examples of valid unit strings are '1px' and '50%'.", value));
				}

				// Get the type portion of the string
				if (endOfNumericPortion < (trimmedValueLength - 1))
					this.type = GetTypeFromString(trimmedValue.Substring(endOfNumericPortion + 1).Trim());
				else
					this.type = defaultType;

				// Set the numeric value
				string numericPortion = trimmedValue.Substring(0, endOfNumericPortion + 1);
				// The type is set before the value so the message can name it. Any conversion
				// failure, such as "1.2.3" or a lone "-", becomes a FormatException quoting the
				// numeric part.
				try {
					TypeConverter	converter = new DoubleConverter();
					this.value = (double)converter.ConvertFromString(null, culture, numericPortion);
				}
				catch {
					// Generate a more pertinent exception
					throw new FormatException(string.Format(CultureInfo.CurrentCulture, "The numeric part ('{1}') of '{0}' cannot be parsed as the value of a {2} unit.", value, numericPortion, this.type.ToString("G")));
				}
			}
		}

		/// <summary>
		/// The inverse of GetTypeFromString. Types without a case, including Empty, get no suffix.
		/// </summary>
		private static string GetStringFromType(UnitType type) {
			switch (type) {
				case UnitType.Pixel	:
					return "px";
				case UnitType.Percentage:
					return "%";
				case UnitType.Inch:
					return "in";
				case UnitType.Centimeter:
					return "cm";
				case UnitType.Point:
					return "pt";
				default	:
					return string.Empty;
			}
		}

		/// <summary>
		/// Matching ignores case, so "Cm", "cm" and "CM" are the same.
		/// </summary>
		private static UnitType GetTypeFromString(string value) {
			if (value != null) {
				string	upperValue = value.ToUpperInvariant();
				if (upperValue.Equals("%", StringComparison.Ordinal))
					return UnitType.Percentage;
				else if (upperValue.Equals("IN", StringComparison.Ordinal))
					return UnitType.Inch;
				else if (upperValue.Equals("CM", StringComparison.Ordinal))
					return UnitType.Centimeter;
				else if (upperValue.Equals("PT", StringComparison.Ordinal))
					return UnitType.Point;
			}
			// An unrecognised suffix is not an error. "px", "e3" and "abc" all give Pixel.
			return UnitType.Pixel;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> struct with the centimeter unit type.
		/// </summary>
		/// <param name="value">The value in centimeters.</param>
		/// <returns>A <see cref="Unit"/> initialized with the centimeter unit type.</returns>
		public static Unit Centimeter(double value) {
			return new Unit(value, UnitType.Centimeter);
		}

		/// <summary>
		/// Indicates whether this instance and a specified object are equal.
		/// </summary>
		/// <param name="obj">Another object to compare to.</param>
		/// <returns>
		/// true if <paramref name="obj"/> and this instance are the same type and represent the same value; otherwise, false.
		/// </returns>
		public override bool Equals(object obj) {
			if (!(obj is Unit))
				return false;

			Unit	unit = (Unit)obj;
			// Compares the stored type, not Type, so Empty differs from a 0 pixel unit even though
			// both report Pixel.
			return unit.type == this.type && unit.value == this.value;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>
		/// A 32-bit signed integer that is the hash code for this instance.
		/// </returns>
		public override int GetHashCode() {
			int typeHash = this.type.GetHashCode();
			// Shift binds before addition and addition before XOR, so this is (typeHash * 33) ^
			// valueHash. A typeHash of 2 gives 66 ^ valueHash.
			return (typeHash << 5) + typeHash ^ this.value.GetHashCode();
		}

		/// <summary>
		/// Returns the current unit in pixel measure.
		/// </summary>
		/// <param name="width">The width to use when the type of this instance is equal to <see cref="UnitType.Percentage"/>.</param>
		/// <returns>The pixel measure.</returns>
		public double GetPixels(double width) {
			// Uses Type, so an Empty unit counts as 0 pixels. Rates assume 96 pixels per inch: 1cm
			// is 96 / 2.54, 1pt is 96 / 72. For example, 12pt is 16 pixels, and 50% of a width of
			// 200 is 100.
			switch (this.Type) {
				case UnitType.Percentage:
					return this.Value / 100 * width;
				case UnitType.Inch:
					return this.Value * 96;
				case UnitType.Centimeter:
					return this.Value * 37.795275590551178;
				case UnitType.Point:
					return this.Value * 1.3333333333333333;
				default:
					return this.Value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> struct with the inch unit type.
		/// </summary>
		/// <param name="value">The value in inches.</param>
		/// <returns>A <see cref="Unit"/> initialized with the inch unit type.</returns>
		public static Unit Inch(double value) {
			return new Unit(value, UnitType.Inch);
		}

		/// <summary>
		/// Returns a value indicating if the instance is the empty unit.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the instance is the empty unit; otherwise, <c>false</c>.
		/// </value>
		public bool IsEmpty { get { return UnitType.Empty == this.type; } }

		/// <summary>
		/// Determines if two <see cref="Unit"/> instances are equal.
		/// </summary>
		/// <param name="left">The <see cref="Unit"/> on the left-hand side.</param>
		/// <param name="right">The <see cref="Unit"/> on the right-hand side.</param>
		/// <returns>
		/// <c>true</c> if the units are equal.
		/// </returns>
		public static bool operator ==(Unit left, Unit right) {
			return left.type == right.type && left.value == right.value;
		}

		/// <summary>
		/// Determines if two <see cref="Unit"/> instances are not equal.
		/// </summary>
		/// <param name="left">The <see cref="Unit"/> on the left-hand side.</param>
		/// <param name="right">The <see cref="Unit"/> on the right-hand side.</param>
		/// <returns>
		/// <c>true</c> if the units are not equal.
		/// </returns>
		public static bool operator !=(Unit left, Unit right) {
			return !(left == right);
		}

		/// <summary>
		/// Converts a <see cref="Double"/> value to a <see cref="Unit"/> structure.
		/// </summary>
		/// <param name="value">The value to use.</param>
		/// <returns>A <see cref="Unit"/> structure based on the supplied value.</returns>
		public static implicit operator Unit(double value) {
			// A bare double always means pixels, so 10 converts to "10px".
			return Unit.Pixel(value);
		}

		/// <summary>
		/// Parses the specified value to return a <see cref="Unit"/> representation.
		/// </summary>
		/// <param name="value">A combined numeric and type value.</param>
		/// <returns>A <see cref="Unit"/> instance initialized with the supplied value.</returns>
		/// <exception cref="FormatException">The value string was invalid.</exception>
		public static Unit Parse(string value) {
			return new Unit(value, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Parses the specified value to return a <see cref="Unit"/> representation.
		/// </summary>
		/// <param name="value">A combined numeric and type value.</param>
		/// <param name="culture">The culture to use.</param>
		/// <returns>A <see cref="Unit"/> instance initialized with the supplied value.</returns>
		/// <exception cref="FormatException">The value string was invalid.</exception>
		public static Unit Parse(string value, CultureInfo culture) {
			return new Unit(value, culture);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> struct with the percentage unit type.
		/// </summary>
		/// <param name="value">The value in percentage.</param>
		/// <returns>A <see cref="Unit"/> initialized with the percentage unit type.</returns>
		public static Unit Percentage(double value) {
			return new Unit(value, UnitType.Percentage);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> struct with the pixel unit type.
		/// </summary>
		/// <param name="value">The value in pixels.</param>
		/// <returns>A <see cref="Unit"/> initialized with the pixel unit type.</returns>
		public static Unit Pixel(double value) {
			return new Unit(value);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Unit"/> struct with the point unit type.
		/// </summary>
		/// <param name="value">The value in points.</param>
		/// <returns>A <see cref="Unit"/> initialized with the point unit type.</returns>
		public static Unit Point(double value) {
			return new Unit(value, UnitType.Point);
		}

		/// <summary>
		/// Converts the current unit to a string using the current culture.
		/// </summary>
		/// <returns>The formatted string representation.</returns>
		public override string ToString() {
			return this.ToString(CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the current unit to a string using the specified culture.
		/// </summary>
		/// <param name="formatProvider">The culture to use.</param>
		/// <returns>The string representation.</returns>
		public string ToString(IFormatProvider formatProvider) {
			// Empty prints as an empty string, which parses back to Empty. The number uses the
			// provider's decimal separator, so parse it back with the same culture.
			if (this.IsEmpty)
				return string.Empty;
			else
				return this.value.ToString(formatProvider) + GetStringFromType(this.type);
		}

		/// <summary>
		/// Gets the type of the unit.
		/// </summary>
		/// <value>The <see cref="UnitType"/> value.</value>
		[SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
		public UnitType Type {
			// Empty reports Pixel here. Use IsEmpty to tell it apart.
			get { return this.IsEmpty ? UnitType.Pixel : this.type; }
		}

		/// <summary>
		/// Validates that a value is a positive number.
		/// </summary>
		/// <param name="value">The value to validate.</param>
		/// <returns>True if the value is valid.</returns>
		public static bool ValidateIsPositive(object value) {
			if (!(value is Unit))
				return false;

			// Zero passes. The unit type is ignored, so -1% and -1in both fail. NaN fails because
			// the comparison is false.
			return ((Unit)value).Value >= 0d;
		}

		/// <summary>
		/// Gets the value of the unit.
		/// </summary>
		/// <value>The value.</value>
		public double Value {
			get { return this.value; }
		}
	}
}
