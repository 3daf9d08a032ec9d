using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>
	/// Represents a property that is described and held by the item itself rather than read from an object, for use in
	/// <see cref="PropertyGrid.Properties"/>.
	/// </summary>
	public class PropertyGridPropertyItem : PropertyGridItem, IPropertyDataAccessor {

		/// <summary>
		/// Identifies the <see cref="CanReset"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CanResetProperty = DependencyProperty.Register("CanReset", typeof(bool?), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="Category"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CategoryProperty = DependencyProperty.Register("Category", typeof(string), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="DefaultValue"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(object), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnValuePropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="IsReadOnly"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(false, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="NameTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NameTemplateProperty = DependencyProperty.Register("NameTemplate", typeof(DataTemplate), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="NameTemplateKey"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NameTemplateKeyProperty = DependencyProperty.Register("NameTemplateKey", typeof(object), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="NameTemplateSelector"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NameTemplateSelectorProperty = DependencyProperty.Register("NameTemplateSelector", typeof(DataTemplateSelector), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="StandardValues"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty StandardValuesProperty = DependencyProperty.Register("StandardValues", typeof(IEnumerable), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="Value"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnValuePropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="ValueName"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueNameProperty = DependencyProperty.Register("ValueName", typeof(string), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="ValueTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueTemplateProperty = DependencyProperty.Register("ValueTemplate", typeof(DataTemplate), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="ValueTemplateKey"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueTemplateKeyProperty = DependencyProperty.Register("ValueTemplateKey", typeof(object), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="ValueTemplateSelector"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueTemplateSelectorProperty = DependencyProperty.Register("ValueTemplateSelector", typeof(DataTemplateSelector), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="ValueType"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(Type), typeof(PropertyGridPropertyItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyGridPropertyItem"/> class.
		/// </summary>
		public PropertyGridPropertyItem() {}

		/// <summary>
		/// A change of the value or the default value also changes the string form, the modified state and whether a reset is possible.
		/// </summary>
		private static void OnValuePropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			PropertyGridPropertyItem item = (PropertyGridPropertyItem)d;
			item.OnPropertyChanged(e.Property.Name);
			if (e.Property == ValueProperty)
				item.OnPropertyChanged("ValueAsString");
			item.OnPropertyChanged("IsModified");
			item.OnPropertyChanged("CanReset");
		}

		/// <summary>
		/// Gets or sets a value indicating whether the property can be reset. If <b>null</b>, it can be reset when it is modified.
		/// </summary>
		public virtual bool? CanReset {
			get {
				bool? canReset = (bool?)this.GetValue(CanResetProperty);
				return canReset.HasValue ? canReset : this.IsModified;
			}
			set { this.SetValue(CanResetProperty, value); }
		}

		/// <summary>
		/// Gets or sets the category of the property.
		/// </summary>
		[Localizability(LocalizationCategory.Label)]
		public string Category {
			get { return (string)this.GetValue(CategoryProperty); }
			set { this.SetValue(CategoryProperty, value); }
		}

		/// <summary>
		/// Gets the type converter of the property: that of <see cref="ValueType"/>, or else that of the value.
		/// </summary>
		public TypeConverter Converter {
			get {
				if (this.ValueType != null)
					return TypeDescriptor.GetConverter(this.ValueType);
				object value = this.Value;
				return (value != null) ? TypeDescriptor.GetConverter(value) : null;
			}
		}

		/// <summary>
		/// Gets or sets the value to which <see cref="Reset"/> returns the property.
		/// </summary>
		public virtual object DefaultValue {
			get { return this.GetValue(DefaultValueProperty); }
			set { this.SetValue(DefaultValueProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether the property is limited to the standard values of its converter.
		/// </summary>
		public bool IsLimitedToStandardValues {
			get {
				TypeConverter converter = this.Converter;
				return (converter != null) && (converter.GetStandardValuesSupported()) && (converter.GetStandardValuesExclusive());
			}
		}

		/// <summary>
		/// Gets a value indicating whether the property is mergable; items always are.
		/// </summary>
		public bool IsMergable {
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether the value differs from <see cref="DefaultValue"/>.
		/// </summary>
		public bool IsModified {
			get { return !object.Equals(this.Value, this.DefaultValue); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the property is read-only.
		/// </summary>
		public bool IsReadOnly {
			get { return (bool)this.GetValue(IsReadOnlyProperty); }
			set { this.SetValue(IsReadOnlyProperty, value); }
		}

		/// <summary>
		/// Gets or sets a template that is associated with the name block.
		/// </summary>
		public DataTemplate NameTemplate {
			get { return (DataTemplate)this.GetValue(NameTemplateProperty); }
			set { this.SetValue(NameTemplateProperty, value); }
		}

		/// <summary>
		/// Gets or sets the key that references a template that is associated with the name block.
		/// </summary>
		public object NameTemplateKey {
			get { return this.GetValue(NameTemplateKeyProperty); }
			set { this.SetValue(NameTemplateKeyProperty, value); }
		}

		/// <summary>
		/// Gets or sets a template selector that selects a template that is associated with the name block.
		/// </summary>
		public DataTemplateSelector NameTemplateSelector {
			get { return (DataTemplateSelector)this.GetValue(NameTemplateSelectorProperty); }
			set { this.SetValue(NameTemplateSelectorProperty, value); }
		}

		/// <summary>
		/// Tells listeners that every property of the item may have changed, so that they read it again.
		/// </summary>
		public virtual void Refresh() {
			this.OnPropertyChanged(string.Empty);
		}

		/// <summary>
		/// Resets the value to <see cref="DefaultValue"/>.
		/// </summary>
		public virtual void Reset() {
			this.Value = this.DefaultValue;
		}

		/// <summary>
		/// Gets or sets the standard values of the property. If none are set, those of the property's converter are used.
		/// </summary>
		public virtual IEnumerable StandardValues {
			get {
				IEnumerable standardValues = (IEnumerable)this.GetValue(StandardValuesProperty);
				if (standardValues != null)
					return standardValues;
				TypeConverter converter = this.Converter;
				if ((converter == null) || (!converter.GetStandardValuesSupported()))
					return null;
				ICollection values = converter.GetStandardValues();
				if ((values == null) || (values.Count == 0))
					return null;
				object[] result = new object[values.Count];
				values.CopyTo(result, 0);
				return result;
			}
			set { this.SetValue(StandardValuesProperty, value); }
		}

		/// <summary>
		/// Gets the standard values as strings.
		/// </summary>
		public IEnumerable<string> StandardValuesAsStrings {
			get {
				IEnumerable standardValues = this.StandardValues;
				if (standardValues == null)
					return null;
				List<string> result = new List<string>();
				foreach (object standardValue in standardValues)
					result.Add(this.ConvertToString(standardValue));
				return result;
			}
		}

		/// <summary>
		/// Gets or sets the value of the property.
		/// </summary>
		public virtual object Value {
			get { return this.GetValue(ValueProperty); }
			set { this.SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// Gets or sets the value as a string, converted by the property's <see cref="Converter"/>.
		/// </summary>
		public string ValueAsString {
			get { return this.ConvertToString(this.Value); }
			set {
				TypeConverter converter = this.Converter;
				if ((converter != null) && (converter.CanConvertFrom(typeof(string))))
					this.Value = converter.ConvertFromString(null, CultureInfo.CurrentCulture, value);
				else
					this.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the property.
		/// </summary>
		public string ValueName {
			get { return (string)this.GetValue(ValueNameProperty); }
			set { this.SetValue(ValueNameProperty, value); }
		}

		/// <summary>
		/// Gets or sets a template that is associated with the value block.
		/// </summary>
		public DataTemplate ValueTemplate {
			get { return (DataTemplate)this.GetValue(ValueTemplateProperty); }
			set { this.SetValue(ValueTemplateProperty, value); }
		}

		/// <summary>
		/// Gets or sets the key that references a template that is associated with the value block.
		/// </summary>
		public object ValueTemplateKey {
			get { return this.GetValue(ValueTemplateKeyProperty); }
			set { this.SetValue(ValueTemplateKeyProperty, value); }
		}

		/// <summary>
		/// Gets or sets a template selector that selects a template that is associated with the value block.
		/// </summary>
		public DataTemplateSelector ValueTemplateSelector {
			get { return (DataTemplateSelector)this.GetValue(ValueTemplateSelectorProperty); }
			set { this.SetValue(ValueTemplateSelectorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the type of the value.
		/// </summary>
		public Type ValueType {
			get { return (Type)this.GetValue(ValueTypeProperty); }
			set { this.SetValue(ValueTypeProperty, value); }
		}

		/// <summary>
		/// Converts a value of the property to a string with the property's converter.
		/// </summary>
		private string ConvertToString(object value) {
			TypeConverter converter = this.Converter;
			if ((converter != null) && (converter.CanConvertTo(typeof(string))))
				return converter.ConvertToString(null, CultureInfo.CurrentCulture, value);
			return (value != null) ? value.ToString() : null;
		}

		#region IPropertyDataAccessor Interface Implementation

		bool IPropertyDataAccessor.CanReset {
			get { return (this.CanReset == true); }
		}

		IPropertyDataAccessor IPropertyDataAccessor.Parent {
			get { return null; }
		}

		object[] IPropertyDataAccessor.Values {
			get { return new object[] { this.Value }; }
		}

		#endregion
	}
}
