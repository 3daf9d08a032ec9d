using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>
	/// Represents the ability to access the value and the description of a property.
	/// </summary>
	public interface IPropertyDataAccessor : IDataAccessor {

		/// <summary>
		/// Gets a value indicating whether the property can be reset to its initial value.
		/// </summary>
		bool CanReset { get; }

		/// <summary>
		/// Gets the category of the property.
		/// </summary>
		string Category { get; }

		/// <summary>
		/// Gets the type converter of the property.
		/// </summary>
		TypeConverter Converter { get; }

		/// <summary>
		/// Gets a value indicating whether the property is limited to its standard values.
		/// </summary>
		bool IsLimitedToStandardValues { get; }

		/// <summary>
		/// Gets a value indicating whether the property can be merged in a view of several objects.
		/// </summary>
		bool IsMergable { get; }

		/// <summary>
		/// Gets a value indicating whether the value differs from its initial value.
		/// </summary>
		bool IsModified { get; }

		/// <summary>
		/// Gets a value indicating whether the property is read-only.
		/// </summary>
		bool IsReadOnly { get; }

		/// <summary>
		/// Gets a template that is associated with the name block.
		/// </summary>
		DataTemplate NameTemplate { get; }

		/// <summary>
		/// Gets the key that references a template that is associated with the name block.
		/// </summary>
		object NameTemplateKey { get; }

		/// <summary>
		/// Gets a template selector that selects a template that is associated with the name block.
		/// </summary>
		DataTemplateSelector NameTemplateSelector { get; }

		/// <summary>
		/// Gets the accessor of the property whose value holds this property, or <c>null</c> at the top level.
		/// </summary>
		IPropertyDataAccessor Parent { get; }

		/// <summary>
		/// Refreshes the property and requeries the owner.
		/// </summary>
		void Refresh();

		/// <summary>
		/// Resets the property back to its initial value.
		/// </summary>
		void Reset();

		/// <summary>
		/// Gets the standard values of the property, or <c>null</c>.
		/// </summary>
		IEnumerable StandardValues { get; }

		/// <summary>
		/// Gets the standard values of the property as strings, or <c>null</c>.
		/// </summary>
		IEnumerable<string> StandardValuesAsStrings { get; }

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		object Value { get; set; }

		/// <summary>
		/// Gets or sets the value as a string.
		/// </summary>
		string ValueAsString { get; set; }

		/// <summary>
		/// Gets the name of the property.
		/// </summary>
		string ValueName { get; }

		/// <summary>
		/// Gets all values, one for each object whose property is accessed.
		/// </summary>
		object[] Values { get; }

		/// <summary>
		/// Gets a template that is associated with the value block.
		/// </summary>
		DataTemplate ValueTemplate { get; }

		/// <summary>
		/// Gets the key that references a template that is associated with the value block.
		/// </summary>
		object ValueTemplateKey { get; }

		/// <summary>
		/// Gets a template selector that selects a template that is associated with the value block.
		/// </summary>
		DataTemplateSelector ValueTemplateSelector { get; }

		/// <summary>
		/// Gets the type of the value.
		/// </summary>
		Type ValueType { get; }
	}
}
