using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Represents a factory that defines properties using reflection.
	/// </summary>
	public class TypeReflectionFactory : DataFactory {

		/// <summary>
		/// Creates a new <see cref="PropertyDescriptor"/>.
		/// </summary>
		/// <param name="valueType">The value type.</param>
		/// <param name="propertyInfo">The property info.</param>
		/// <param name="checkDependencyPropertyDescriptor"><see langword="true"/> to check for an existing dependency property descriptor; otherwise, <see langword="false"/>.</param>
		/// <returns>A <see cref="PropertyDescriptor"/>.</returns>
		private static PropertyDescriptor CreateProperty(Type valueType, PropertyInfo propertyInfo, Boolean checkDependencyPropertyDescriptor) {
			// For DependencyObject types, a same-named dependency property descriptor is preferred
			// so the value goes through the property system. Other properties use a reflection
			// descriptor.
			if (checkDependencyPropertyDescriptor) {
				DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromName(propertyInfo.Name, valueType, valueType);
				if (dpd != null)
					return dpd;
			}

			return new ReflectionPropertyDescriptor(valueType, propertyInfo, null);
		}

		/// <summary>
		/// Gets the binding flags to use when enumerating properties.
		/// </summary>
		/// <value>A <see cref="BindingFlags"/>.</value>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
		protected virtual BindingFlags BindingFlags {
			// Only public instance properties by default. Subclasses may override to change this.
			get { return BindingFlags.Instance | BindingFlags.Public; }
		}

		/// <summary>
		/// Returns a value indicating whether the specified property info inherited permits browsing with the specified attributes.
		/// </summary>
		/// <param name="prop">The <see cref="MemberInfo"/> to test.</param>
		/// <param name="attributes">The attributes to evaluate.</param>
		/// <returns><see langword="true"/> if the specified property info inherited is browsable; otherwise, <see langword="false"/>.</returns>
		protected static Boolean IsBrowsable(MemberInfo prop, Attribute[] attributes) {
			// For each filter attribute, the member's first attribute of that type must equal it.
			// A member lacking that type passes only if the filter is the default. For example,
			// with BrowsableAttribute.Yes, an unmarked member passes and [Browsable(false)] fails.
			if (prop == null)
				return false;

			if ((attributes != null) && (attributes.Length != 0)) {
				foreach (Attribute attr in attributes) {
					if (attr == null)
						continue;

					object[] attrs = prop.GetCustomAttributes(attr.GetType(), true);
					if ((attrs != null) && (attrs.Length != 0)) {
						if (!attr.Equals(attrs[0]))
							// match strategy is NOT default, so the attributes must match
							return false;
					}
					else if (!attr.IsDefaultAttribute()) {
						// match strategy IS default, so the presence of a NON-default attribute means the match cannot be made
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns property definitions for the specified value.
		/// </summary>
		/// <param name="value">The value to discover the properties of.</param>
		/// <param name="options">Options to instruct the factory implementation.</param>
		/// <returns>A set of property definitions to represent the specified value.</returns>
		protected override IList<IPropertyDataAccessor> GetProperties(Object value, DataFactoryOptions options) {
			if (value == null)
				return null;

			IPropertyDataAccessor parentAccessor = options.ParentAccessor as IPropertyDataAccessor;

			Boolean isImmutable = false;
			BindingFlags bindingFlags = this.BindingFlags;
			// Only an explicit false limits discovery to declared properties.
			if (options.AreInheritedPropertiesBrowsable == false)
				bindingFlags |= BindingFlags.DeclaredOnly;
			PropertyInfo[] propertyInfos = null;
			// Root values always list their properties.
			if (parentAccessor == null) {
				// If there is no parentAccessor for the component (i.e. this is the root level), then get its properties as is
				propertyInfos = value.GetType().GetProperties(bindingFlags);
			}
			else {
				// A missing ImmutableObject attribute resolves to its default, No. Root values are
				// therefore never treated as immutable.
				isImmutable = TypeDescriptor.GetAttributes(value)[typeof(ImmutableObjectAttribute)].Equals(ImmutableObjectAttribute.Yes);

				TypeConverter converter = parentAccessor.Converter;
				// Nested values without a parent converter, or whose converter does not support
				// properties, show no children. A converter that can create instances marks the
				// value immutable.
				if (converter != null) {
					// The parent accessor is the converter context only if it implements
					// ITypeDescriptorContext; otherwise the context is null.
					ITypeDescriptorContext context = parentAccessor as ITypeDescriptorContext;
					if (converter.GetCreateInstanceSupported(context))
						isImmutable = true;

					if (converter.GetPropertiesSupported(context))
						propertyInfos = value.GetType().GetProperties(bindingFlags);
				}
			}

			if ((propertyInfos == null) || (propertyInfos.Length == 0))
				return null;

			Type valueType = value.GetType();
			Boolean isDpd = typeof(DependencyObject).IsAssignableFrom(valueType);

			// Build the property list
			List<IPropertyDataAccessor> properties = new List<IPropertyDataAccessor>(propertyInfos.Length);
			foreach (PropertyInfo propertyInfo in propertyInfos) {
				// Ensure the property is browsable
				if (TypeReflectionFactory.IsBrowsable(propertyInfo, options.BrowsableAttributes)) {
					// Get the attributes
					Attribute[] attributes = null;
					Object[] attrs = propertyInfo.GetCustomAttributes(true);
					if ((attrs == null) || (attrs.Length == 0)) {
						attributes = new Attribute[0];
					} else {
						attributes = new Attribute[attrs.Length];
						Array.Copy(attrs, attributes, attrs.Length);
					}

					// Create the property descriptor
					PropertyDescriptor pd = TypeReflectionFactory.CreateProperty(valueType, propertyInfo, isDpd);
					if (pd == null)
						continue;

					PropertyDataAccessorBase propertyDataAccessor = null;
					// Immutable accessors receive the parent accessor and the descriptor but not
					// the value instance.
					if (isImmutable)
						propertyDataAccessor = new ImmutablePropertyDescriptorDataAccessor(parentAccessor, pd);
					else
						propertyDataAccessor = new PropertyDescriptorDataAccessor(parentAccessor, value, pd);
					properties.Add(propertyDataAccessor);
				}
			}

			// This may be an empty list when every property was filtered out, unlike the null
			// returns above.
			return properties;
		}
		
	}
}
