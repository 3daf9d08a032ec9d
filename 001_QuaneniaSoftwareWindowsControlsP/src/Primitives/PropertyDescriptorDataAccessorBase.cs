using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Represents a base class to provide access to a <see cref="PropertyDescriptor" /> property.
	/// </summary>
	/// <threadsafety static="true" instance="false" />
	public abstract class PropertyDescriptorDataAccessorBase : CachedPropertyDataAccessorBase,
		IDataErrorInfo, ITypeDescriptorContext, IServiceProvider {

		#region IServiceProvider Interface Implementation
		
		/// <summary>
		/// Gets a service of the specified type.
		/// </summary>
		/// <param name="serviceType">The service to find.</param>
		/// <returns>A service of the specified type.</returns>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		object IServiceProvider.GetService(Type serviceType) {
			// No services are offered. Converters that ask this context for a service always get
			// null.
			return null;
		}

		#endregion

		#region ITypeDescriptorContext Interface Implementation

		/// <summary>
		/// Gets the container representing this <see cref="ITypeDescriptorContext"/>.
		/// </summary>
		/// <value>The container that represents this <see cref="ITypeDescriptorContext"/>.</value>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		IContainer ITypeDescriptorContext.Container {
			get { return null; }
		}

		/// <summary>
		/// Gets the object that is connected with this type descriptor request.
		/// </summary>
		/// <value>
		/// The object that invokes the method on the type descriptor.
		/// </value>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		object ITypeDescriptorContext.Instance {
			// The context's Instance is the Target, so converters see the edited object as
			// context.Instance.
			get { return this.Target; }
		}

		/// <summary>
		/// Raises the <see cref="IComponentChangeService.ComponentChanged"/> event.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		void ITypeDescriptorContext.OnComponentChanged() {
			// Component change notification through this context is not supported and always
			// throws.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Raises the <see cref="IComponentChangeService.ComponentChanging"/> event.
		/// </summary>
		/// <returns><see langword="true" /> if this object can be changed; otherwise <see langword="false" />.</returns>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		bool ITypeDescriptorContext.OnComponentChanging() {
			// This always throws, as OnComponentChanged does.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the <see cref="PropertyDescriptor"/> that is taking responsibility for this <see cref="ITypeDescriptorContext"/> object.
		/// </summary>
		/// <value>The <see cref="PropertyDescriptor"/> that is taking responsibility for this <see cref="ITypeDescriptorContext"/> object.</value>
		PropertyDescriptor ITypeDescriptorContext.PropertyDescriptor {
			// The explicit member forwards to the public abstract property.
			get { return this.PropertyDescriptor; }
		}

		#endregion

		#region IDataErrorInfo Interface Implementation

		/// <summary>
		/// Gets an error message indicating what is wrong with this object. 
		/// </summary>
		/// <value>An error message indicating what is wrong with this object.</value>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		string IDataErrorInfo.Error {
			get {
				// The object-level error comes from the target only when it implements
				// IDataErrorInfo. Otherwise null means no error.
				IDataErrorInfo dataErrorInfo = this.Target as IDataErrorInfo;
				if (null != dataErrorInfo)
					return dataErrorInfo.Error;
				return null;
			}
		}
	
		/// <summary>
		/// Gets the error message for the property with the given name.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		string IDataErrorInfo.this[string columnName] {
			get {
				// Only the Value and ValueAsString bindings map to the target's error for this
				// property, looked up by ValueName. Every other column name reports no error.
				if (("Value" == columnName) || ("ValueAsString" == columnName)) {
					IDataErrorInfo dataErrorInfo = this.Target as IDataErrorInfo;
					if (null != dataErrorInfo)
						return dataErrorInfo[this.ValueName];
				}
				return null;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the <see cref="PropertyDescriptor"/> for the accessor.
		/// </summary>
		/// <value>The <see cref="PropertyDescriptor"/> for the accessor.</value>
		public abstract PropertyDescriptor PropertyDescriptor { get; }

		/// <summary>
		/// Gets the target of the accessor.
		/// </summary>
		/// <value>The target of the accessor.</value>
		public abstract object Target { get; }

		#endregion

		#region Overrides

		/// <summary>
		/// Gets a value indicating whether the property can be reset to its initial value.
		/// </summary>
		/// <value><see langword="true" /> if the property can be reset; otherwise <see langword="false" />.</value>
		public override bool CanReset {
			// This is evaluated on every access against the current Target.
			get { return this.PropertyDescriptor.CanResetValue(this.Target); }
		}

		/// <summary>
		/// Gets a category for the property.
		/// </summary>
		/// <value>The category for the property.</value>
		protected override string CategoryInternal {
			get { return this.PropertyDescriptor.Category; }
		}

		/// <summary>
		/// Gets the type converter for the property.
		/// </summary>
		/// <value>The type converter for the property.</value>
		protected override TypeConverter ConverterInternal {
			// The descriptor's converter is used first. When it is null, the converter registered
			// for ValueType is used.
			get { return (this.PropertyDescriptor.Converter ?? TypeDescriptor.GetConverter(this.ValueType)); }
		}

		/// <summary>
		/// Gets the description for the property.
		/// </summary>
		/// <value>The description for the property.</value>
		protected override string DescriptionInternal {
			get { return this.PropertyDescriptor.Description; }
		}

		/// <summary>
		/// Gets the display name for the property.
		/// </summary>
		/// <value>The display name for the property.</value>
		protected override string DisplayNameInternal {
			get {
				string result = this.PropertyDescriptor.DisplayName;
				// AttributeCollection returns the attribute's default when the property does not
				// declare it. When NeedParenthesis is true, "Name" is shown as "(Name)".
				if (((ParenthesizePropertyNameAttribute)this.PropertyDescriptor.Attributes[typeof(ParenthesizePropertyNameAttribute)]).NeedParenthesis)
					result = "(" + result + ")";
				return result;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the property is limited to the standard values.
		/// </summary>
		/// <value>
		/// <see langword="true" /> if the property is limited to the standard values; otherwise <see langword="false" />.
		/// </value>
		protected override bool IsLimitedToStandardValuesInternal {
			get {
				// Only the descriptor's own converter is checked here, not the ValueType fallback
				// used by ConverterInternal. With no descriptor converter, the property is not
				// limited.
				TypeConverter converter = this.PropertyDescriptor.Converter;
				return (converter != null ? converter.GetStandardValuesExclusive(this) : false);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the property is mergable.
		/// </summary>
		/// <value><see langword="true" /> if the property is mergable; otherwise <see langword="false" />.</value>
		protected override bool IsMergableInternal {
			get {
				MergablePropertyAttribute mergablePropertyAttribute = this.PropertyDescriptor.Attributes[typeof(MergablePropertyAttribute)] as MergablePropertyAttribute;
				// The default MergableProperty is Yes, so a property is mergable unless it is
				// marked otherwise.
				return mergablePropertyAttribute.IsDefaultAttribute();
			}
		}

		/// <summary>
		/// Determines whether the property value should be serialized.
		/// </summary>
		/// <value><see langword="true" /> if the property value requires serialization; otherwise <see langword="false" />.</value>
		protected override bool IsModifiedInternal {
			// ShouldSerializeValue is true when the value differs from its default or should be
			// persisted, which is shown as modified.
			get { return this.PropertyDescriptor.ShouldSerializeValue(this.Target); }
		}

		/// <summary>
		/// Gets a value indicating whether the property is read-only.
		/// </summary>
		/// <value><see langword="true" /> if the property is read-only; otherwise <see langword="false" />.</value>
		protected override bool IsReadOnlyInternal {
			get { return this.PropertyDescriptor.IsReadOnly; }
		}

		/// <summary>
		/// Gets a template that is associated with the name block.
		/// </summary>
		/// <value>A template that is associated with the name block.</value>
		protected override DataTemplate NameTemplateInternal {
			get {
				// The editor comes from GetEditor for PropertyEditor. With no editor the template
				// is null, and the key and selector getters below follow the same pattern.
				PropertyEditor propertyEditor = this.PropertyDescriptor.GetEditor(typeof(PropertyEditor)) as PropertyEditor;
				return (propertyEditor != null ? propertyEditor.NameTemplate : null);
			}
		}

		/// <summary>
		/// Gets the key that references a template that is associated with the name block.
		/// </summary>
		/// <value>The key that references a template that is associated with the name block.</value>
		protected override object NameTemplateKeyInternal {
			get {
				PropertyEditor propertyEditor = this.PropertyDescriptor.GetEditor(typeof(PropertyEditor)) as PropertyEditor;
				return (propertyEditor != null ? propertyEditor.NameTemplateKey : null);
			}
		}

		/// <summary>
		/// Gets a template selector that selects a template that is associated with the name block.
		/// </summary>
		/// <value>A template selector that attempts to select a template that is associated with the name block.</value>
		protected override DataTemplateSelector NameTemplateSelectorInternal {
			get {
				PropertyEditor propertyEditor = this.PropertyDescriptor.GetEditor(typeof(PropertyEditor)) as PropertyEditor;
				return (propertyEditor != null ? propertyEditor.NameTemplateSelector : null);
			}
		}

		/// <summary>
		/// Resets the property back to its initial value.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public override void Reset() {
			// The reset happens first, so handlers of the three notifications read the reset
			// state. CanReset, IsModified and Value can all change after a reset.
			this.PropertyDescriptor.ResetValue(this.Target);
			OnCanResetChanged();
			OnIsModifiedChanged();
			OnValueChanged();
		}

		/// <summary>
		/// Gets a value indicating whether to notify the parent when changed.
		/// </summary>
		/// <value>
		/// <see langword="true" /> if the property has the <see cref="NotifyParentPropertyAttribute" /> attribute; otherwise <see langword="false" />.
		/// </value>
		protected override bool ShouldNotifyParent {
			get {
				NotifyParentPropertyAttribute notifyParentPropertyAttribute = this.PropertyDescriptor.Attributes[typeof(NotifyParentPropertyAttribute)] as NotifyParentPropertyAttribute;
				// NotifyParentProperty defaults to false, so the parent is notified only when the
				// property explicitly opts in.
				return !notifyParentPropertyAttribute.IsDefaultAttribute();
			}
		}

		/// <summary>
		/// Gets the standard values for the property.
		/// </summary>
		/// <value>The standard values for the property.</value>
		protected override IEnumerable StandardValuesInternal {
			get {
				TypeConverter converter = this.Converter;
				// The result is null when there is no converter or it does not support standard
				// values.
				if ((null == converter) || (!converter.GetStandardValuesSupported(this)))
					return null;

				ICollection standardValues = converter.GetStandardValues(this);
				if (null == standardValues)
					return null;
				// An empty set is returned as null, just like a missing one, so callers never get
				// an empty list.
				if (0 == standardValues.Count)
					return null;
				// The values are copied into a snapshot array. For example, three standard values
				// give an object[3].
				object[] result = new object[standardValues.Count];
				standardValues.CopyTo(result, 0);
				return result;
			}
		}

		/// <summary>
		/// Gets the name of the primary value.
		/// </summary>
		/// <value>The name of the primary value.</value>
		protected override string ValueNameInternal {
			// A null name becomes the empty string, so the error lookup by ValueName always gets a
			// non-null key.
			get { return (this.PropertyDescriptor.Name ?? string.Empty); }
		}

		/// <summary>
		/// Gets a template that is associated with the value block.
		/// </summary>
		/// <value>A template that is associated with the value block.</value>
		protected override DataTemplate ValueTemplateInternal {
			get {
				PropertyEditor propertyEditor = this.PropertyDescriptor.GetEditor(typeof(PropertyEditor)) as PropertyEditor;
				return (propertyEditor != null ? propertyEditor.ValueTemplate : null);
			}
		}

		/// <summary>
		/// Gets the key that references a template that is associated with the value block.
		/// </summary>
		/// <value>The key that references a template that is associated with the value block.</value>
		protected override object ValueTemplateKeyInternal {
			get {
				PropertyEditor propertyEditor = this.PropertyDescriptor.GetEditor(typeof(PropertyEditor)) as PropertyEditor;
				return (propertyEditor != null ? propertyEditor.ValueTemplateKey : null);
			}
		}

		/// <summary>
		/// Gets a template selector that selects a template that is associated with the value block.
		/// </summary>
		/// <value>A template selector that attempts to select a template that is associated with the value block.</value>
		protected override DataTemplateSelector ValueTemplateSelectorInternal {
			get {
				PropertyEditor propertyEditor = this.PropertyDescriptor.GetEditor(typeof(PropertyEditor)) as PropertyEditor;
				return (propertyEditor != null ? propertyEditor.ValueTemplateSelector : null);
			}
		}

		/// <summary>
		/// Gets the type of value.
		/// </summary>
		/// <value>The type of value.</value>
		protected override Type ValueTypeInternal {
			// This is the declared property type from the descriptor, not the runtime type of the
			// current value.
			get { return this.PropertyDescriptor.PropertyType; }
		}

		#endregion

	}

}
