using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Represents a base class for property accessors that read the description of their property once and keep it until <see cref="Refresh"/>.
	/// </summary>
	/// <threadsafety static="true" instance="false" />
	public abstract class CachedPropertyDataAccessorBase : PropertyDataAccessorBase {

		/// <summary>
		/// Descriptive values read so far, by property name. The value itself, its modified state and its standard values
		/// are read on every access.
		/// </summary>
		private Dictionary<string, object> cache = new Dictionary<string, object>();

		#region Abstract Members

		/// <summary>Gets the category for the property.</summary>
		protected abstract string CategoryInternal { get; }

		/// <summary>Gets the type converter for the property.</summary>
		protected abstract TypeConverter ConverterInternal { get; }

		/// <summary>Gets the description for the property.</summary>
		protected abstract string DescriptionInternal { get; }

		/// <summary>Gets the display name for the property.</summary>
		protected abstract string DisplayNameInternal { get; }

		/// <summary>Gets a value indicating whether the property is limited to the standard values.</summary>
		protected abstract bool IsLimitedToStandardValuesInternal { get; }

		/// <summary>Gets a value indicating whether the property is mergable.</summary>
		protected abstract bool IsMergableInternal { get; }

		/// <summary>Gets a value indicating whether the property value differs from its initial value.</summary>
		protected abstract bool IsModifiedInternal { get; }

		/// <summary>Gets a value indicating whether the property is read-only.</summary>
		protected abstract bool IsReadOnlyInternal { get; }

		/// <summary>Gets a template that is associated with the name block.</summary>
		protected abstract DataTemplate NameTemplateInternal { get; }

		/// <summary>Gets the key that references a template that is associated with the name block.</summary>
		protected abstract object NameTemplateKeyInternal { get; }

		/// <summary>Gets a template selector that selects a template that is associated with the name block.</summary>
		protected abstract DataTemplateSelector NameTemplateSelectorInternal { get; }

		/// <summary>Gets the standard values for the property.</summary>
		protected abstract IEnumerable StandardValuesInternal { get; }

		/// <summary>Gets or sets the value of the property.</summary>
		protected abstract object ValueInternal { get; set; }

		/// <summary>Gets the name of the primary value.</summary>
		protected abstract string ValueNameInternal { get; }

		/// <summary>Gets a template that is associated with the value block.</summary>
		protected abstract DataTemplate ValueTemplateInternal { get; }

		/// <summary>Gets the key that references a template that is associated with the value block.</summary>
		protected abstract object ValueTemplateKeyInternal { get; }

		/// <summary>Gets a template selector that selects a template that is associated with the value block.</summary>
		protected abstract DataTemplateSelector ValueTemplateSelectorInternal { get; }

		/// <summary>Gets the type of value.</summary>
		protected abstract Type ValueTypeInternal { get; }

		#endregion

		/// <summary>
		/// Gets a value indicating whether to refresh the parent when the value changes.
		/// </summary>
		protected virtual bool ShouldNotifyParent {
			get { return false; }
		}

		/// <summary>
		/// Returns the cached value of the named property, reading it first if needed.
		/// </summary>
		private T GetCached<T>(string name, Func<T> read) {
			object value;
			if (!this.cache.TryGetValue(name, out value)) {
				value = read();
				this.cache[name] = value;
			}
			return (T)value;
		}

		#region Overrides

		/// <summary>Gets the category for the property.</summary>
		public override string Category {
			get { return this.GetCached("Category", () => this.CategoryInternal); }
		}

		/// <summary>Gets the type converter for the property.</summary>
		public override TypeConverter Converter {
			get { return this.GetCached("Converter", () => this.ConverterInternal); }
		}

		/// <summary>Gets the description for the property.</summary>
		public override string Description {
			get { return this.GetCached("Description", () => this.DescriptionInternal); }
		}

		/// <summary>Gets the display name for the property.</summary>
		public override string DisplayName {
			get { return this.GetCached("DisplayName", () => this.DisplayNameInternal); }
		}

		/// <summary>Gets a value indicating whether the property is limited to the standard values.</summary>
		public override bool IsLimitedToStandardValues {
			get { return this.GetCached("IsLimitedToStandardValues", () => this.IsLimitedToStandardValuesInternal); }
		}

		/// <summary>Gets a value indicating whether the property is mergable.</summary>
		public override bool IsMergable {
			get { return this.GetCached("IsMergable", () => this.IsMergableInternal); }
		}

		/// <summary>Gets a value indicating whether the property value differs from its initial value.</summary>
		public override bool IsModified {
			get { return this.IsModifiedInternal; }
		}

		/// <summary>Gets a value indicating whether the property is read-only.</summary>
		public override bool IsReadOnly {
			get { return this.GetCached("IsReadOnly", () => this.IsReadOnlyInternal); }
		}

		/// <summary>Gets a template that is associated with the name block.</summary>
		public override DataTemplate NameTemplate {
			get { return this.GetCached("NameTemplate", () => this.NameTemplateInternal); }
		}

		/// <summary>Gets the key that references a template that is associated with the name block.</summary>
		public override object NameTemplateKey {
			get { return this.GetCached("NameTemplateKey", () => this.NameTemplateKeyInternal); }
		}

		/// <summary>Gets a template selector that selects a template that is associated with the name block.</summary>
		public override DataTemplateSelector NameTemplateSelector {
			get { return this.GetCached("NameTemplateSelector", () => this.NameTemplateSelectorInternal); }
		}

		/// <summary>Gets a value indicating how the property sorts among other accessors.</summary>
		public override PropertyGridSortImportance SortImportance {
			get { return PropertyGridSortImportance.Properties; }
		}

		/// <summary>Gets the standard values for the property.</summary>
		public override IEnumerable StandardValues {
			get { return this.StandardValuesInternal; }
		}

		/// <summary>Gets the standard values as strings for the property.</summary>
		public override IEnumerable<string> StandardValuesAsStrings {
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
		/// Gets or sets the value. Setting it raises the value, modified and reset notifications, and refreshes the parent when
		/// <see cref="ShouldNotifyParent"/> says so.
		/// </summary>
		public override object Value {
			get { return this.ValueInternal; }
			set {
				this.ValueInternal = value;
				this.OnCanResetChanged();
				this.OnIsModifiedChanged();
				this.OnValueChanged();
				if ((this.ShouldNotifyParent) && (this.Parent != null))
					this.Parent.Refresh();
			}
		}

		/// <summary>
		/// Gets or sets the value as a string, converted by the property's <see cref="Converter"/>.
		/// </summary>
		public override string ValueAsString {
			get { return this.ConvertToString(this.Value); }
			set {
				TypeConverter converter = this.Converter;
				ITypeDescriptorContext context = this as ITypeDescriptorContext;
				if ((converter != null) && (converter.CanConvertFrom(context, typeof(string))))
					this.Value = converter.ConvertFromString(context, CultureInfo.CurrentCulture, value);
				else
					this.Value = value;
			}
		}

		/// <summary>Gets the name of the primary value.</summary>
		public override string ValueName {
			get { return this.GetCached("ValueName", () => this.ValueNameInternal); }
		}

		/// <summary>Gets a list of all primary values.</summary>
		public override object[] Values {
			get { return new object[] { this.Value }; }
		}

		/// <summary>Gets a template that is associated with the value block.</summary>
		public override DataTemplate ValueTemplate {
			get { return this.GetCached("ValueTemplate", () => this.ValueTemplateInternal); }
		}

		/// <summary>Gets the key that references a template that is associated with the value block.</summary>
		public override object ValueTemplateKey {
			get { return this.GetCached("ValueTemplateKey", () => this.ValueTemplateKeyInternal); }
		}

		/// <summary>Gets a template selector that selects a template that is associated with the value block.</summary>
		public override DataTemplateSelector ValueTemplateSelector {
			get { return this.GetCached("ValueTemplateSelector", () => this.ValueTemplateSelectorInternal); }
		}

		/// <summary>Gets the type of value.</summary>
		public override Type ValueType {
			get { return this.GetCached("ValueType", () => this.ValueTypeInternal); }
		}

		/// <summary>
		/// Forgets the cached description of the property and tells listeners that every property may have changed.
		/// </summary>
		public override void Refresh() {
			this.cache.Clear();
			this.OnPropertyChanged(string.Empty);
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Converts a value of the property to a string with the property's converter.
		/// </summary>
		private string ConvertToString(object value) {
			TypeConverter converter = this.Converter;
			if ((converter != null) && (converter.CanConvertTo(this as ITypeDescriptorContext, typeof(string))))
				return converter.ConvertToString(this as ITypeDescriptorContext, CultureInfo.CurrentCulture, value);
			return (value != null) ? value.ToString() : null;
		}

		/// <summary>
		/// Raises the change notification for <see cref="PropertyDataAccessorBase.CanReset"/>.
		/// </summary>
		protected void OnCanResetChanged() {
			this.OnPropertyChanged("CanReset");
		}

		/// <summary>
		/// Raises the change notification for <see cref="IsModified"/>.
		/// </summary>
		protected void OnIsModifiedChanged() {
			this.OnPropertyChanged("IsModified");
		}

		/// <summary>
		/// Raises the change notifications for <see cref="Value"/> and <see cref="ValueAsString"/>.
		/// </summary>
		protected void OnValueChanged() {
			this.OnPropertyChanged("Value");
			this.OnPropertyChanged("ValueAsString");
		}

		#endregion
	}
}
