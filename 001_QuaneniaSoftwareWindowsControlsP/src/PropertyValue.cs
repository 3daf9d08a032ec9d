using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>
	/// Represents the value of a property as the value editors of a <see cref="PropertyGrid"/> see it. Reads and writes go
	/// through the property's accessor, so the accessor's own rules for setting a value apply.
	/// </summary>
	public class PropertyValue : INotifyPropertyChanged, IDataErrorInfo {

		private IPropertyDataAccessor accessor;

		/// <summary>
		/// Occurs when a property value has changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyValue"/> class.
		/// </summary>
		/// <param name="accessor">The accessor of the property.</param>
		public PropertyValue(IPropertyDataAccessor accessor) {
			if (accessor == null) throw new ArgumentNullException("accessor");
			this.accessor = accessor;

			// A weak listener, so the accessor does not keep editors alive that the grid has discarded
			INotifyPropertyChanged propertyChanged = accessor as INotifyPropertyChanged;
			if (propertyChanged != null)
				PropertyChangedEventManager.AddHandler(propertyChanged, this.OnAccessorPropertyChanged, string.Empty);
		}

		private void OnAccessorPropertyChanged(object sender, PropertyChangedEventArgs e) {
			this.OnPropertyChanged(e.PropertyName);
			if (e.PropertyName == "Value")
				this.OnPropertyChanged("ValueAsString");
		}

		private void OnPropertyChanged(string propertyName) {
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Gets the accessor of the property.
		/// </summary>
		public IPropertyDataAccessor Accessor {
			get { return this.accessor; }
		}

		/// <summary>
		/// Gets a value indicating whether the property is limited to its standard values.
		/// </summary>
		public bool IsLimitedToStandardValues {
			get { return this.accessor.IsLimitedToStandardValues; }
		}

		/// <summary>
		/// Gets a value indicating whether the property is read-only.
		/// </summary>
		public bool IsReadOnly {
			get { return this.accessor.IsReadOnly; }
		}

		/// <summary>
		/// Gets the standard values of the property.
		/// </summary>
		public IEnumerable StandardValues {
			get { return this.accessor.StandardValues; }
		}

		/// <summary>
		/// Gets the standard values of the property as strings.
		/// </summary>
		public IEnumerable<string> StandardValuesAsStrings {
			get { return this.accessor.StandardValuesAsStrings; }
		}

		/// <summary>
		/// Gets or sets the value of the property.
		/// </summary>
		public object Value {
			get { return this.accessor.Value; }
			set { this.accessor.Value = value; }
		}

		/// <summary>
		/// Gets or sets the value of the property as a string.
		/// </summary>
		public string ValueAsString {
			get { return this.accessor.ValueAsString; }
			set { this.accessor.ValueAsString = value; }
		}

		/// <summary>
		/// Gets the error of the accessor, if it reports errors.
		/// </summary>
		string IDataErrorInfo.Error {
			get {
				IDataErrorInfo dataErrorInfo = this.accessor as IDataErrorInfo;
				return (dataErrorInfo != null) ? dataErrorInfo.Error : null;
			}
		}

		/// <summary>
		/// Gets the error the accessor reports for the named property, if it reports errors.
		/// </summary>
		string IDataErrorInfo.this[string columnName] {
			get {
				IDataErrorInfo dataErrorInfo = this.accessor as IDataErrorInfo;
				return (dataErrorInfo != null) ? dataErrorInfo[columnName] : null;
			}
		}
	}
}
