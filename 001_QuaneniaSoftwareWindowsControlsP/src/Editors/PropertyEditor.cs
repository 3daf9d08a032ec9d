using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using QuaneniaSoftware.Windows.Controls.PropertyGrid;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors {
	/// <summary>
	/// Represents an item that describes an editor for a property.
	/// </summary>
	public class PropertyEditor {

		private PropertyEditorStyleCollection nameStyles;
		private PropertyEditorStyleCollection valueStyles;

		private DataTemplate nameTemplate;
		private object nameTemplateKey;
		private DataTemplateSelector nameTemplateSelector;
		private string propertyName;
		private Type propertyType;
		private DataTemplate valueTemplate;
		private object valueTemplateKey;
		private DataTemplateSelector valueTemplateSelector;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyEditor"/> class.
		/// </summary>
		public PropertyEditor() {}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyEditor"/> class.
		/// </summary>
		/// <param name="propertyName">The name of the property to match.</param>
		/// <param name="valueTemplateKey">The key of the template used to display the property's value.</param>
		public PropertyEditor(string propertyName, ResourceKey valueTemplateKey) : this (propertyName, null, valueTemplateKey, null) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyEditor"/> class.
		/// </summary>
		/// <param name="propertyType">The type of the property to match.</param>
		/// <param name="valueTemplateKey">The key of the template used to display the property's value.</param>
		public PropertyEditor(Type propertyType, ResourceKey valueTemplateKey) : this(null, propertyType, valueTemplateKey, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyEditor"/> class.
		/// </summary>
		/// <param name="propertyName">The name of the property to match.</param>
		/// <param name="propertyType">The type of the property to match.</param>
		/// <param name="valueTemplateKey">The key of the template used to display the property's value.</param>
		public PropertyEditor(string propertyName, Type propertyType, ResourceKey valueTemplateKey) : this(propertyName, propertyType, valueTemplateKey, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyEditor"/> class.
		/// </summary>
		/// <param name="propertyName">The name of the property to match.</param>
		/// <param name="propertyType">The type of the property to match.</param>
		/// <param name="valueTemplateKey">The key of the template used to display the property's value.</param>
		/// <param name="nameTemplateKey">The key of the template used to display the property's name.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public PropertyEditor(string propertyName, Type propertyType, ResourceKey valueTemplateKey, ResourceKey nameTemplateKey) {
			// The constructor goes through the setters, and ResourceKey arguments are stored as
			// plain objects in the key properties.
			this.PropertyName = propertyName;
			this.PropertyType = propertyType;
			this.ValueTemplateKey = valueTemplateKey;
			this.NameTemplateKey = nameTemplateKey;
		}

		/// <summary>
		/// Retrieves the match order for the specified target compared to the info provided by this <see cref="PropertyEditor"/>.
		/// </summary>
		/// <param name="target">The <see cref="PropertyEditor"/> to match.</param>
		/// <returns>An <see cref="Int32"/> value indicating how closely the <see cref="PropertyEditor"/> matches the target.  The lower the value, the greater the specificity in matching.</returns>
		public int GetMatchOrder(PropertyEditor target) {
			// A null target ranks as no match, the same as a failed comparison below.
			if (null == target) return int.MaxValue;
			return this.GetMatchOrder(target.PropertyName, target.PropertyType);
		}

		/// <summary>
		/// Retrieves the match order for the specified name and type compared to the info provided by this <see cref="PropertyEditor"/>.
		/// </summary>
		/// <param name="name">The name of the property to match.</param>
		/// <param name="type">The type of the property to match.</param>
		/// <returns>An <see cref="Int32"/> value indicating how closely the name and type match the <see cref="PropertyEditor"/>.  The lower the value, the greater the specificity in matching.</returns>
		public int GetMatchOrder(string name, Type type) {
			
			// No name or type specified (match order: 5)
			if ((null == this.PropertyName) && (null == this.PropertyType)) return 5;
			
			// Name and type specified (match orders: 0-1)
			if ((null != this.PropertyName) && (null != this.PropertyType)) {
				// Both name and type must agree here; a name match whose type is unrelated falls
				// through to the not-found result instead of a looser rank.
				if (this.PropertyName == name) {
					if (this.PropertyType == type) return 0;
					// A derived type ranks just below an exact type; IsSubclassOf is false for the
					// same type and for interfaces it implements, so those give no subtype match.
					if ((null != type) && (type.IsSubclassOf(this.PropertyType))) return 1;
				}
			}
			// PropertyNameOnly specified (match order: 2)
			else if (null != this.PropertyName) {
				// Names are compared with ordinal, case-sensitive string equality, so "Width" does
				// not match "width".
				if (this.PropertyName == name) return 2;
			}
			// PropertyTypeOnly specified (match orders: 3-4)
			else if (null != this.PropertyType) {
				// A type-only editor ranks below any name match; for example a Brush editor gives
				// 3 for a Brush property and 4 for a SolidColorBrush property.
				if (this.PropertyType == type) return 3;
				if ((null != type) && (type.IsSubclassOf(this.PropertyType))) return 4;
			}

			// Not found
			return int.MaxValue;
		}

		/// <summary>
		/// Gets a value indicating if the current instance is valid.
		/// </summary>
		/// <value><see langword="true"/> if the instance is valid; otherwise, <see langword="false"/>.</value>
		public bool IsValid {
			// An editor with neither name nor type set is not valid, yet it still matches every
			// property at rank 5 in GetMatchOrder.
			get { return ((null != this.PropertyName) || (null != this.PropertyType)); }
		}

		/// <summary>
		/// Gets the styles associated with the name element of properties being described by this instance.
		/// </summary>
		/// <value>A <see cref="PropertyEditorStyleCollection"/> containing all available styles.</value>
		public virtual PropertyEditorStyleCollection NameStyles {
			get {
				// The collection is created on first read, so this getter never returns null.
				if (null == this.nameStyles) this.nameStyles = new PropertyEditorStyleCollection();
				return this.nameStyles;
			}
		}

		/// <summary>
		/// Gets or sets the data template used to display the item's name.
		/// </summary>
		/// <value>The data template used to display the item's name.</value>
		public virtual DataTemplate NameTemplate {
			get { return this.nameTemplate; }
			set {
				if (this.nameTemplate != value) {
					this.nameTemplate = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the key of the template used to display the property's name.
		/// </summary>
		/// <value>The key of the template used to display the property's name.</value>
		public virtual object NameTemplateKey {
			get { return this.nameTemplateKey; }
			set {
				if (this.nameTemplateKey != value) {
					this.nameTemplateKey = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a custom logic for choosing a template used to display the item's name.
		/// </summary>
		/// <value>A template-selection logic.</value>
		public virtual DataTemplateSelector NameTemplateSelector {
			get { return this.nameTemplateSelector; }
			set {
				if (this.nameTemplateSelector != value) {
					this.nameTemplateSelector = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the property to match.
		/// </summary>
		/// <value>The name of the property to match.</value>
		public string PropertyName {
			get { return this.propertyName; }
			set {
				if (this.propertyName != value) {
					this.propertyName = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the type of the property to match.
		/// </summary>
		/// <value>The type of the property to match.</value>
		public Type PropertyType {
			get { return this.propertyType; }
			set {
				if (this.propertyType != value) {
					this.propertyType = value;
				}
			}
		}

		/// <summary>
		/// Gets the styles associated with the value element of properties being described by this instance.
		/// </summary>
		/// <value>A <see cref="PropertyEditorStyleCollection"/> containing all available styles.</value>
		public virtual PropertyEditorStyleCollection ValueStyles {
			get {
				// The collection is created on first read, so this getter never returns null.
				if (null == this.valueStyles) this.valueStyles = new PropertyEditorStyleCollection();
				return this.valueStyles;
			}
		}

		/// <summary>
		/// Gets or sets the data template used to display the item's value.
		/// </summary>
		/// <value>The data template used to display the item's value.</value>
		public virtual DataTemplate ValueTemplate {
			get { return this.valueTemplate; }
			set {
				if (this.valueTemplate != value) {
					this.valueTemplate = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the key of the template used to display the property's value.
		/// </summary>
		/// <value>The key of the template used to display the property's value.</value>
		public virtual object ValueTemplateKey {
			get { return this.valueTemplateKey; }
			set {
				if (this.valueTemplateKey != value) {
					this.valueTemplateKey = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a custom logic for choosing a template used to display the item's value.
		/// </summary>
		/// <value>A template-selection logic.</value>
		public virtual DataTemplateSelector ValueTemplateSelector {
			get { return this.valueTemplateSelector; }
			set {
				if (this.valueTemplateSelector != value) {
					this.valueTemplateSelector = value;
				}
			}
		}
	}
}
