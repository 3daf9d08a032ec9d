using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Represents a factory that defines properties using the <see cref="TypeDescriptor"/>.
	/// </summary>
	public class TypeDescriptorFactory : DataFactory {

		/// <summary>
		/// Returns property definitions for the specified value. At the top level these are the browsable properties the
		/// <see cref="TypeDescriptor"/> reports; below a property they are those its type converter reports, if it supports properties.
		/// </summary>
		/// <param name="value">The value to discover the properties of.</param>
		/// <param name="options">Options to instruct the factory implementation.</param>
		/// <returns>A set of property definitions to represent the specified value.</returns>
		protected override IList<IPropertyDataAccessor> GetProperties(Object value, DataFactoryOptions options) {
			if (value == null)
				return null;

			IPropertyDataAccessor parentAccessor = options.ParentAccessor as IPropertyDataAccessor;
			Attribute[] attributes = options.BrowsableAttributes ?? new Attribute[] { BrowsableAttribute.Yes };

			Boolean isImmutable = false;
			PropertyDescriptorCollection descriptors = null;
			if (parentAccessor == null) {
				descriptors = TypeDescriptor.GetProperties(value, attributes);
			}
			else {
				// As in TypeReflectionFactory, a nested value is immutable when its type says so or when the parent's
				// converter rebuilds instances; then edits replace the parent value instead of changing it in place.
				isImmutable = TypeDescriptor.GetAttributes(value)[typeof(ImmutableObjectAttribute)].Equals(ImmutableObjectAttribute.Yes);

				TypeConverter converter = parentAccessor.Converter;
				if (converter != null) {
					ITypeDescriptorContext context = parentAccessor as ITypeDescriptorContext;
					if (converter.GetCreateInstanceSupported(context))
						isImmutable = true;

					if (converter.GetPropertiesSupported(context))
						descriptors = converter.GetProperties(context, value, attributes);
				}
			}

			if ((descriptors == null) || (descriptors.Count == 0))
				return null;

			Type valueType = value.GetType();
			List<IPropertyDataAccessor> properties = new List<IPropertyDataAccessor>(descriptors.Count);
			foreach (PropertyDescriptor pd in descriptors) {
				// Attached properties are left out unless asked for
				if (!options.AreAttachedPropertiesBrowsable) {
					DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(pd);
					if ((dpd != null) && (dpd.IsAttached))
						continue;
				}
				// Only an explicit false limits the properties to those declared by the value's own type
				if ((options.AreInheritedPropertiesBrowsable == false) && (pd.ComponentType != valueType))
					continue;

				if (isImmutable)
					properties.Add(new ImmutablePropertyDescriptorDataAccessor(parentAccessor, pd));
				else
					properties.Add(new PropertyDescriptorDataAccessor(parentAccessor, value, pd));
			}

			return properties;
		}
	}
}
