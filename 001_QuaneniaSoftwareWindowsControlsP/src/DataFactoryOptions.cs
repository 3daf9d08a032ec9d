using System;
using System.Diagnostics.CodeAnalysis;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>
	/// Represents options for the data factory.
	/// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
	public struct DataFactoryOptions {
		
		/// <summary>
		/// This is a struct, so a default instance has both flags false and every reference null.
		/// Copies share the arrays and the accessor rather than duplicating them.
		/// </summary>
		private bool areAttachedPropertiesBrowsable;
		/// <summary>
		/// Being nullable, this distinguishes unset (null, the default) from an explicit false.
		/// </summary>
		private Nullable<Boolean> areInheritedPropertiesBrowsable;
		/// <summary>
		/// Assigning a copy of this struct still shares this array, so changing its elements
		/// affects every copy.
		/// </summary>
		private Attribute[] browsableAttributes;
		private CategoryEditor[] categoryEditors;
		private bool isCategorized;
		private string miscCategoryTitle;
		private IDataAccessor parentAccessor;
		/// <summary>
		/// A null array here, as in a default instance, is a separate state from an empty one.
		/// </summary>
		private IPropertyDataAccessor[] properties;
		
		/// <summary>
		/// Gets or sets a value indicating whether the properties of <see cref="System.Windows.DependencyObject"/> instances should be included.
		/// </summary>
		/// <value><c>true</c> if the properties of <see cref="System.Windows.DependencyObject"/> instances should be included; otherwise, <c>false</c>. The default is <c>false</c>.</value>
		public bool AreAttachedPropertiesBrowsable {
			get { return this.areAttachedPropertiesBrowsable; }
			set { this.areAttachedPropertiesBrowsable = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the properties of base classes should be included.
		/// </summary>
		/// <value><c>true</c> if the properties of base classes should be included; otherwise, <c>false</c>.</value>
		public Nullable<Boolean> AreInheritedPropertiesBrowsable {
			get { return this.areInheritedPropertiesBrowsable; }
			set { this.areInheritedPropertiesBrowsable = value; }
		}

		/// <summary>
		/// Gets or sets additional attributes that determines if a property should be browsable.
		/// </summary>
		/// <value>Additional attributes that determines if a property should be browsable.</value>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
		public Attribute[] BrowsableAttributes {
			get { return this.browsableAttributes; }
			set { this.browsableAttributes = value; }
		}

		/// <summary>
		/// Gets or sets the category editors.
		/// </summary>
		/// <value>The category editors to use.</value>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
		public CategoryEditor[] CategoryEditors {
			get { return this.categoryEditors; }
			set { this.categoryEditors = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the properties should be grouped by category.
		/// </summary>
		/// <value><c>true</c> if the properties will be grouped by category; otherwise, <c>false</c>.  The default is <c>false</c>.</value>
		public bool IsCategorized {
			get { return this.isCategorized; }
			set { this.isCategorized = value; }
		}

		/// <summary>
		/// Gets or sets the title of the miscellaneous category.
		/// </summary>
		/// <value>The title of the miscellaneous category.</value>
		public string MiscCategoryTitle {
			get { return this.miscCategoryTitle; }
			set { this.miscCategoryTitle = value; }
		}

		/// <summary>
		/// Gets or sets the parent <see cref="IDataAccessor"/>.
		/// </summary>
		/// <value>The instance of <see cref="IDataAccessor"/> associated with the object that owns the generated properties.  The default is <c>null</c>.</value>
		public IDataAccessor ParentAccessor {
			get { return this.parentAccessor; }
			set { this.parentAccessor = value; }
		}
		
		/// <summary>
		/// Gets or sets the additional properties to include in the property grid.
		/// </summary>
		/// <value>Additional properties to include in the property grid.</value>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
		public IPropertyDataAccessor[] Properties {
			get { return this.properties; }
			set { this.properties = value; }
		}
	}
}
