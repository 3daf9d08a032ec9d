/*
 * Converts enums and a few settings classes to display text for property grids and bindings.
 * `EnumEx` and `EnumConverterEx` list enum values or names and can drop those marked
 * `[Browsable(false)]`. `EnumDescriptionConverter` and `ScanResPassTypeConverter` map values to
 * and from their `[Description]` text, falling back to field names.
 * `FileNamingPrefixTypeConverter` wraps each expanded property so that reset and serialization
 * compare against a snapshot of the object. `ScanLexEnumToNameConverter` looks each value up in
 * `ScannerLexicon` instead of reading attributes.
 */
using System;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;

namespace Agilent.MicroArrayScanner.UtilLib
{

    public class EnumEx
    {
        /// <summary>
        /// Returns the values in `Enum.GetValues` order. Values with no `BrowsableAttribute` are
        /// kept; only an explicit `[Browsable(false)]` removes a value, and only when
        /// `browsableOnly` is set.
        /// </summary>
        public static Array GetValuesList(Type type, bool browsableOnly)
        {
            ArrayList list = new ArrayList();
            foreach (object o in Enum.GetValues(type))
            {
                FieldInfo file = type.GetField(o.ToString());
                if (file != null)
                {
                    if (browsableOnly)
                    {
                        // The `BrowsableAttribute` is read from the enum field, so attributes on
                        // the enum type itself have no effect here.
                        if (file.IsDefined(typeof(BrowsableAttribute), false))
                        {
                            BrowsableAttribute[] attr = file.GetCustomAttributes(typeof(BrowsableAttribute), false) as BrowsableAttribute[];
                            if (attr != null && attr.Length > 0)
                            {
                                if (!attr[0].Browsable)
                                {
                                    continue; //don't add this value as not browsable
                                }
                            }
                        }
                    }
                }
                // Also reached when `GetField` finds no field for the name, so such values are
                // kept without any attribute check.
                list.Add(o);
            }
            return list.ToArray();
        }
    }



    /// <summary>
    /// Shows an enum's `[Description]` text instead of its field name and parses that text (or the
    /// plain name) back into the value.
    /// </summary>
    public class EnumDescriptionConverter : EnumConverter
    {
        private Type type;
        /// <summary>
        /// With no type stored, `ConvertTo` yields empty text for strings. `Convert` still works
        /// because it uses the value's runtime type.
        /// </summary>
        public EnumDescriptionConverter() : base(null)
        {
            type = null;
        }
        public EnumDescriptionConverter(Type type) : base(type)
        {
            this.type = type;

        }
        /// <summary>
        /// Only strings go through `GetValue`; any other input is left to `EnumConverter`.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string stringValue = value as string;
            if (stringValue != null)
            {
                return GetValue(type, stringValue);
            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// A null destination throws, as `TypeConverter.ConvertTo` requires.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("DestinationType");
            }
            if (value != null &&
                destinationType == typeof(string))
            {
                // Looks up the field by `value.ToString()`. A combined flags value such as "A, B"
                // matches no field and is returned as that text.
                return GetDescription(type, value.ToString());
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Returns the field's first `[Description]`, the field name when the field has none or
        /// does not exist, and an empty string when either argument is null.
        /// </summary>
        public static string GetDescription(Type type, string fieldName)
        {
            if (type != null && fieldName != null)
            {
                FieldInfo file = type.GetField(fieldName);
                if (file != null)
                {
                    DescriptionAttribute[] attr = file.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                    if (attr != null && attr.Length > 0)
                    {
                        return attr[0].Description;
                    }
                }
                return fieldName;
            }
            return string.Empty;
        }
        /// <summary>
        /// Scans the type's public fields in declaration order. Each field is tested on its
        /// description first and then on its name, so the first field matching either way wins.
        /// </summary>
        public static object GetValue(Type type, string description)
        {
            foreach (FieldInfo file in type.GetFields())
            {

                DescriptionAttribute[] attr = file.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                if (attr != null && attr.Length > 0 && attr[0].Description == description)
                {
                    // For an enum's static fields the argument to `GetValue` is ignored and the
                    // boxed enum value is returned. For example, with `[Description("Fast scan")]
                    // Fast`, both "Fast scan" and "Fast" give `Fast`.
                    return file.GetValue(file.Name);

                }
                if (file.Name == description)
                {
                    return file.GetValue(file.Name);

                }

            }
            // When nothing matches, the input string itself is returned, so callers can receive a
            // `string` rather than an enum value.
            return description;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return base.GetProperties(context, value, attributes);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return base.GetPropertiesSupported(context);
        }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return base.GetStandardValues(context);
        }
        /// <summary>
        /// Returning true for both marks the property as having a closed drop-down list, filled by
        /// `EnumConverter`'s standard values.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        #region IValueConverter Members

        /// <summary>
        /// Uses the value's own runtime type, so it works even when the converter was built with no
        /// type; a null value gives an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                return GetDescription(value.GetType(), value.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// One-way only: converting display text back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("Cant convert back");
        }

        #endregion
    }

    /// <summary>
    /// Same description mapping as `EnumDescriptionConverter`, but it can only be built with a
    /// specific enum type.
    /// </summary>
    public class ScanResPassTypeConverter : EnumConverter
    {
        private Type type;
        public ScanResPassTypeConverter(Type type)
            : base(type)
        {
            this.type = type;

        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string stringValue = value as string;
            if (stringValue != null)
            {
                return GetValue(type, stringValue);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException("DestinationType");
            }
            if (value != null &&
                destinationType == typeof(string))
            {
                return GetDescription(type, value.ToString());
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public static string GetDescription(Type type, string fieldName)
        {
            if (type != null && fieldName != null)
            {
                FieldInfo file = type.GetField(fieldName);
                if (file != null)
                {
                    DescriptionAttribute[] attr = file.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                    if (attr != null && attr.Length > 0)
                    {
                        return attr[0].Description;
                    }
                }
                return fieldName;
            }
            return string.Empty;
        }
        public static object GetValue(Type type, string description)
        {
            foreach (FieldInfo file in type.GetFields())
            {

                DescriptionAttribute[] attr = file.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                if (attr != null && attr.Length > 0 && attr[0].Description == description)
                {
                    return file.GetValue(file.Name);

                }
                if (file.Name == description)
                {
                    return file.GetValue(file.Name);

                }

            }
            return description;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return base.GetProperties(context, value, attributes);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return base.GetPropertiesSupported(context);
        }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return base.GetStandardValues(context);
        }
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }



    }

    public class EnumConverterEx : EnumConverter
    {
        protected Type type;
        public EnumConverterEx(Type type)
            : base(type)
        {
            this.type = type;

        }
        /// <summary>
        /// Returns string forms in `Enum.GetValues` order. `useDescription` swaps in the first
        /// `[Description]` text where one exists, and the `browsableOnly` filter works as in
        /// `EnumEx.GetValuesList`.
        /// </summary>
        public static System.Collections.Generic.List<string> GetValuesStringList(Type type, bool browsableOnly, bool useDescription)
        {
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            foreach (object o in Enum.GetValues(type))
            {
                string strValue = o.ToString();
                FieldInfo file = type.GetField(o.ToString());
                if (file != null)
                {
                    if (browsableOnly)
                    {
                        if (file.IsDefined(typeof(BrowsableAttribute), false))
                        {
                            BrowsableAttribute[] attr = file.GetCustomAttributes(typeof(BrowsableAttribute), false) as BrowsableAttribute[];
                            if (attr != null && attr.Length > 0)
                            {
                                if (!attr[0].Browsable)
                                {
                                    continue; //don't add this value as not browsable
                                }
                            }
                        }
                    }
                    // The description is read only when the field is found; otherwise `ToString()`
                    // is kept.
                    if (useDescription)
                    {
                        DescriptionAttribute[] attr = file.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                        if (attr != null && attr.Length > 0 )
                        {
                            strValue = attr[0].Description;
                        }
                    }
                }
                list.Add(strValue);
            }
            return list;
        }
    }


    /// <summary>
    /// Shows a `ScanRegionClass` by its `Name` and lets the grid expand its properties.
    /// </summary>
    public class ScanRegionTypeConverter : ExpandableObjectConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string stringValue = value as string;
            // `stringValue` is not used; all input goes to the base converter, so text is not
            // parsed into a `ScanRegionClass` here.
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // The cast requires a `ScanRegionClass`; any other object throws
                // `InvalidCastException`, and null throws `NullReferenceException`.
                return ((ScanRegionClass)value).Name;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }


        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return base.CanConvertTo(context, destinationType);
        }

        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            return base.IsValid(context, value);
        }
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return base.GetProperties(context, value, attributes);
        }
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return base.GetPropertiesSupported(context);
        }
    }

    /// <summary>
    /// Converts to a string by reading `Name` from a `ScanRegionClass`, and leaves every other
    /// conversion to `TypeConverter`.
    /// </summary>
    public class XDRRatioStrTypeConverter : TypeConverter
    {
        /// <summary>
        /// The type argument lets `TypeDescriptor` construct this converter through a `Type`
        /// constructor; it is not stored.
        /// </summary>
        public XDRRatioStrTypeConverter(Type type)
        {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string stringValue = value as string;
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                   // As in `ScanRegionTypeConverter`, the value must be a `ScanRegionClass` or the
                   // cast throws.
                   return ((ScanRegionClass)value).Name;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            return base.IsValid(context, value);
        }
    }

    /// <summary>
    /// Expands a `FileNamingPrefixClass` in a property grid with sub-properties whose reset and
    /// bold state depend on a snapshot of the object.
    /// </summary>
    public class FileNamingPrefixTypeConverter : ExpandableObjectConverter
    {
        public FileNamingPrefixTypeConverter()
            : base()
        {
        }


        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return base.CanConvertTo(context, destinationType);
        }

        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
            return base.IsValid(context, value);
        }
        /// <summary>
        /// Wraps each base descriptor so that `ShouldSerializeValue` and `ResetValue` compare
        /// against the current object. A null result from the base is passed through unchanged.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            PropertyDescriptorCollection propDesc = base.GetProperties(context, value, attributes);

            if (propDesc == null)
            {
                return null;
            }

            PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor pd in propDesc)
            {

                // `value` must be a `FileNamingPrefixClass`; its `PrefixType` and `Customized` are
                // copied into the wrapper when the properties are listed.
                pdc.Add(new FileNamingPrefixDescriptor(pd, (FileNamingPrefixClass)value));

            }
            return pdc;
        }
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return base.GetPropertiesSupported(context);
        }

        /// <summary>
        /// Forwards type, read-only state, get and set to the wrapped descriptor, and overrides
        /// only the default-value logic.
        /// </summary>
        protected class FileNamingPrefixDescriptor : PropertyDescriptor
        {
            PropertyDescriptor m_DefaultDescriptor;
            /// <summary>
            /// A private copy so that later edits to the live object don't change the baseline the
            /// comparisons use.
            /// </summary>
            FileNamingPrefixClass m_DefaultValue = new FileNamingPrefixClass();

            /// <summary>
            /// The snapshot is taken now, so "default" means the values at the time `GetProperties`
            /// last ran.
            /// </summary>
            public FileNamingPrefixDescriptor(PropertyDescriptor defDescr, FileNamingPrefixClass defValue)
                : base(defDescr)
            {
                m_DefaultDescriptor = defDescr;
                m_DefaultValue.PrefixType = defValue.PrefixType;
                m_DefaultValue.Customized = defValue.Customized;
            }

            public override Type ComponentType
            {
                get
                {
                    return m_DefaultDescriptor.ComponentType;
                }
            }

            public override bool IsReadOnly
            {
                get
                {
                    return m_DefaultDescriptor.IsReadOnly;
                }
            }

            public override Type PropertyType
            {
                get
                {
                    return m_DefaultDescriptor.PropertyType;
                }
            }

            public override object
                GetValue(object component)
            {
                return m_DefaultDescriptor.GetValue(component);
            }

            public override void SetValue(object component, object value)
            {
                m_DefaultDescriptor.SetValue(component, value);
            }

            /// <summary>
            /// True when the component's `Customized` text differs from the snapshot's, which the
            /// property grid typically shows in bold. The component must be a
            /// `FileNamingPrefixClass` or the cast throws.
            /// </summary>
            public override bool ShouldSerializeValue(object component)
            {
                FileNamingPrefixClass p;
                p = (FileNamingPrefixClass)component;
                return (p.Customized.ToString() != m_DefaultValue.Customized.ToString());
            }

            /// <summary>
            /// Writes the snapshot's `Customized` text through the wrapped descriptor, whichever
            /// property that descriptor represents.
            /// </summary>
            public override void ResetValue(object component)
            {
                m_DefaultDescriptor.SetValue(component, m_DefaultValue.Customized.ToString());
            }

            /// <summary>
            /// Reset is offered exactly when the value differs from the snapshot.
            /// </summary>
            public override bool CanResetValue(object component)
            {
                return ShouldSerializeValue(component);
            }

            protected override void OnValueChanged(object component, EventArgs e)
            {
                base.OnValueChanged(component, e);
            }
        }
    }

    /* Converts enums in our Lexicon to their name. Most 
     * ScanLexEnum-based enums get used in the GUI. Instead
     * of showing the enum names (which are arbitrarily fixed and possibly
     * non-descriptive) we show their descriptive names, as stored in
     * the Lexicon
     */
    [System.Windows.Data.ValueConversion(typeof(Object), typeof(String))]
    public class ScanLexEnumToNameConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The value is unboxed to `int` to index `ScannerLexicon`, so it must be an `int`-based
        /// enum or an `int`. A value with no `LexiconEntry` makes `le.Attr` throw.
        /// </summary>
        public static string GetValueName(object value)
        {
            Lexicon.LexiconEntry le
                = Lexicon.ScannerLexicon.Instance[(int)value] as Lexicon.LexiconEntry;
            // Prefers the full name, then the brief name, and falls back to the enum's
            // `ToString()` when both are empty.
            if (le.Attr.NameFull != String.Empty)
                return le.Attr.NameFull;
            else if (le.Attr.NameBrief != String.Empty)
                return le.Attr.NameBrief;
            else
                return value.ToString();

        }
        /// <summary>
        /// Filters on the lexicon entry's `Browsable` flag rather than on `[Browsable]` attributes;
        /// the unfiltered path returns `Enum.GetValues` directly.
        /// </summary>
        public static Array GetValues(Type type, bool browsableOnly)
        {
            Array allValues = Enum.GetValues(type);
            if (!browsableOnly)
                return allValues;
            ArrayList arrValues = new ArrayList();

            foreach (Object o in allValues)
            {
                Lexicon.LexiconEntry le
                    = Lexicon.ScannerLexicon.Instance[(int)o]
                    as Lexicon.LexiconEntry;
                // As in `GetValueName`, every value of the enum needs a lexicon entry, or this
                // line throws.
                if (le.Attr.Browsable)
                {
                    arrValues.Add(o);
                }
            }
            return arrValues.ToArray();
        }
        /// <summary>
        /// Builds display names in `Enum.GetValues` order through `GetValueName`, applying the same
        /// lexicon browsable filter when requested.
        /// </summary>
        public static Array GetBrowseableValueNames(Type type, bool browsableOnly)
        {
            ArrayList list = new ArrayList();
            foreach (object o in Enum.GetValues(type))
            {
                Lexicon.LexiconEntry le
                    = Lexicon.ScannerLexicon.Instance[(int)o]
                    as Lexicon.LexiconEntry;
                if ((!browsableOnly) || (le.Attr.Browsable))
                {
                        list.Add(GetValueName(o));
                }
            }
            return list.ToArray();
            
        }
        #region IValueConverter Members


        /// <summary>
        /// A null value gives an empty string; any other value is resolved through the lexicon.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                return GetValueName(value);
            }
            return string.Empty;
        }

        /// <summary>
        /// One-way only: mapping display names back to values always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("ScanLexEnumToNameConverter error: Cant convert back yet!");
        }

        #endregion
    }

}
