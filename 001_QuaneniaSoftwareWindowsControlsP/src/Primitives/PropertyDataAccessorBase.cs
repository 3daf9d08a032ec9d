using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {

	/// <summary>
	/// Represents a base class to provide access to a property.
	/// </summary>
	/// <threadsafety static="true" instance="false" />
	public abstract class PropertyDataAccessorBase : DataAccessorBase, IPropertyDataAccessor {

		#region IPropertyDataAccessor Interface Implementation

		/// <summary>
		/// Gets a value indicating whether the property can be reset to its initial value.
		/// </summary>
		/// <value><see langword="true" /> if the property can be reset; otherwise <see langword="false" />.</value>
		public abstract bool CanReset { get; }

		/// <summary>
		/// Gets a category for the property.
		/// </summary>
		/// <value>The category for the property.</value>
		public abstract string Category { get; }

		/// <summary>
		/// Gets a type converter for the property.
		/// </summary>
		/// <value>The type converter for the property.</value>
		public abstract TypeConverter Converter { get; }

		/// <summary>
		/// Gets a value indicating whether the property is limited to the standard values.
		/// </summary>
		/// <value>
		/// <see langword="true" /> if the property is limited to the standard values; otherwise <see langword="false" />.
		/// </value>
		public abstract bool IsLimitedToStandardValues { get; }

		/// <summary>
		/// Gets a value indicating whether the property is mergable in a combined property view.
		/// </summary>
		/// <value><see langword="true" /> if the property is mergable; otherwise <see langword="false" />.</value>
		public abstract bool IsMergable { get; }

		/// <summary>
		/// Determines whether the property value should be serialized.
		/// </summary>
		/// <value><see langword="true" /> if the property value requires serialization; otherwise <see langword="false" />.</value>
		public abstract bool IsModified { get; }

		/// <summary>
		/// Gets a value indicating whether the property is read-only.
		/// </summary>
		/// <value><see langword="true" /> if the property is read-only; otherwise <see langword="false" />.</value>
		public abstract bool IsReadOnly { get; }

		/// <summary>
		/// Gets a template that is associated with the name block.
		/// </summary>
		/// <value>A template that is associated with the name block.</value>
		public abstract DataTemplate NameTemplate { get; }

		/// <summary>
		/// Gets the key that references a template that is associated with the name block.
		/// </summary>
		/// <value>The key that references a template that is associated with the name block.</value>
		public abstract object NameTemplateKey { get; }

		/// <summary>
		/// Gets a template selector that selects a template that is associated with the name block.
		/// </summary>
		/// <value>A template selector that attempts to select a template that is associated with the name block.</value>
		public abstract DataTemplateSelector NameTemplateSelector { get; }

		/// <summary>
		/// Gets the parent of the property.
		/// </summary>
		/// <value>The parent of the property.</value>
		public abstract IPropertyDataAccessor Parent { get; }

		/// <summary>
		/// Refreshes the property and requeries the owner.
		/// </summary>
		public abstract void Refresh();

		/// <summary>
		/// Resets the property back to its initial value.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public abstract void Reset();

		/// <summary>
		/// Gets the standard values for the property.
		/// </summary>
		/// <value>The standard values for the property.</value>
		public abstract IEnumerable StandardValues { get; }
		
		/// <summary>
		/// Gets the standard values as strings for the property.
		/// </summary>
		/// <value>The standard values as strings for the property.</value>
		public abstract IEnumerable<string> StandardValuesAsStrings { get; }

		/// <summary>
		/// Gets or sets the primary value.
		/// </summary>
		/// <value>The primary value.</value>
		/// <threadsafety static="true" instance="false" />
		public abstract object Value { get; set; }

		/// <summary>
		/// Gets or sets the primary value as a string.
		/// </summary>
		/// <value>The primary value as a string.</value>
		/// <threadsafety static="true" instance="false" />
		public abstract string ValueAsString { get; set; }
	
		/// <summary>
		/// Gets the name of the primary value.
		/// </summary>
		/// <value>The name of the primary value.</value>
		public abstract string ValueName { get; }
	
		/// <summary>
		/// Gets a list of all primary values.
		/// </summary>
		/// <value>A list of all primary values.</value>
		public abstract object[] Values { get; }
	
		/// <summary>
		/// Gets a template that is associated with the value block.
		/// </summary>
		/// <value>A template that is associated with the value block.</value>
		public abstract DataTemplate ValueTemplate { get; }
	
		/// <summary>
		/// Gets the key that references a template that is associated with the value block.
		/// </summary>
		/// <value>The key that references a template that is associated with the value block.</value>
		public abstract object ValueTemplateKey { get; }
	
		/// <summary>
		/// Gets a template selector that selects a template that is associated with the value block.
		/// </summary>
		/// <value>A template selector that attempts to select a template that is associated with the value block.</value>
		public abstract DataTemplateSelector ValueTemplateSelector { get; }

		/// <summary>
		/// Gets the type of value.
		/// </summary>
		/// <value>The type of value.</value>
		public abstract Type ValueType { get; }

		#endregion

	}

}
