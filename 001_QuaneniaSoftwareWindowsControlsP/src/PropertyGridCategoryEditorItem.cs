using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Markup;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid
{
	/// <summary>
	/// Represents an item in a <see cref="PropertyGrid"/> containing properties that will be shown in the editor.
	/// </summary>
	[ContentProperty("Properties")]
	public class PropertyGridCategoryEditorItem : PropertyGridItem, ICategoryEditorDataAccessor
	{
		/// <summary>
		/// Created once in the constructor with this item as its parent and never replaced, so the
		/// Properties getter never returns null.
		/// </summary>
		private PropertyDataAccessorCollection	properties;

		/// <summary>Identifies the EditorTemplate dependency property.</summary>
		public static readonly DependencyProperty EditorTemplateProperty = DependencyProperty.Register(
			"EditorTemplate",
			typeof(DataTemplate),
			typeof(PropertyGridCategoryEditorItem),
            new FrameworkPropertyMetadata(null, OnEditorTemplatePropertyValueChanged)
		);

		/// <summary>Identifies the EditorTemplateKey dependency property.</summary>
		public static readonly DependencyProperty EditorTemplateKeyProperty = DependencyProperty.Register(
			"EditorTemplateKey",
			typeof(object),
			typeof(PropertyGridCategoryEditorItem),
            new FrameworkPropertyMetadata(null, OnEditorTemplateKeyPropertyValueChanged)
		);

		/// <summary>Static initializer for the <see cref="PropertyGridCategoryEditorItem"/> class.</summary>
		static PropertyGridCategoryEditorItem() {
			// Override any property metadata
			PropertyGridItem.SortImportanceProperty.OverrideMetadata(typeof(PropertyGridCategoryEditorItem), new FrameworkPropertyMetadata(PropertyGridSortImportance.CategoryEditor));
		}

		/// <summary>Initializes a new instance of the <see cref="PropertyGridCategoryEditorItem"/> class.</summary>
		public PropertyGridCategoryEditorItem() {
			// Initialize collections
			this.properties = new PropertyDataAccessorCollection(this);
		}

		/// <summary>
		/// Gets or sets a <see cref="DataTemplate"/> used to display the content of the property editor.
		/// </summary>
		/// <value>
		/// A <see cref="DataTemplate"/> used to display the content of the property editor.
		/// The default value is null.
		/// </value>
		public DataTemplate EditorTemplate {
			// The change callback raises a property change notification, so bound views update
			// when a new template is assigned.
			get { return (DataTemplate)this.GetValue(EditorTemplateProperty); }
			set { this.SetValue(EditorTemplateProperty, value); }
		}

		/// <summary>
		/// Gets or sets a resource key used to locate a <see cref="DataTemplate"/> for displaying items used to edit the property.
		/// </summary>
		/// <value>
		/// A resource key used to locate a <see cref="DataTemplate"/> for displaying items used to edit the property.
		/// The default value is null.
		/// </value>
		public object EditorTemplateKey {
			// Typed as object here, matching the dependency property registration, so any
			// resource key value may be assigned.
			get { return this.GetValue(EditorTemplateKeyProperty); }
			set { this.SetValue(EditorTemplateKeyProperty, value); }
		}

		/// <summary>Gets a collection of properties that have been assigned to this category.</summary>
		/// <value>A collection of properties that have been aassigned to this category.</value>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public PropertyDataAccessorCollection Properties {
			// Read only; callers change the contents of the collection rather than replacing it,
			// and serialization writes out its contents.
			get { return this.properties; }
		}

		/// <summary>Called when the value of the EditorTemplateProperty property changes.</summary>
		/// <param name="d">The <see cref="DependencyObject"/> on which the property has changed value.</param>
		/// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
		private static void OnEditorTemplatePropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			PropertyGridCategoryEditorItem item = (PropertyGridCategoryEditorItem)d;
			// Passes the dependency property change on as a named property change for listeners
			// that rely on PropertyChanged.
			item.OnPropertyChanged("EditorTemplate");
		}

		/// <summary>Called when the value of the EditorTemplateKeyProperty property changes.</summary>
		/// <param name="d">The <see cref="DependencyObject"/> on which the property has changed value.</param>
		/// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
		private static void OnEditorTemplateKeyPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			PropertyGridCategoryEditorItem item = (PropertyGridCategoryEditorItem)d;
			// Passes the dependency property change on as a named property change for listeners
			// that rely on PropertyChanged.
			item.OnPropertyChanged("EditorTemplateKey");
		}

		/// <summary>
		/// Gets an enumerator to the logical child elements of the object.
		/// </summary>
		protected override IEnumerator LogicalChildren {
			// Items in Properties are added to the logical children, so they take part in resource
			// lookup and inherited values through this item.
			get { return QuaneniaSoftware.Windows.LogicalTreeHelperExtended.Merge(new object[] { base.LogicalChildren, this.Properties }); }
		}

	}
}
