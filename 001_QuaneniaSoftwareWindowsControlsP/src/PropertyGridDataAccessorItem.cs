using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;
using QuaneniaSoftware.Windows.Media;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>
	/// Represents a row of a <see cref="PropertyGrid"/>: a category, a category editor or a property, given by the
	/// <see cref="IDataAccessor"/> that is its data context. A property row shows its value in the <c>PART_Value</c> presenter
	/// and holds the rows of the properties of its value.
	/// </summary>
	[TemplatePart(Name = ValuePartName, Type = typeof(ContentPresenter))]
	public class PropertyGridDataAccessorItem : TreeListViewItem, IPropertyDataAccessor, INotifyPropertyChanged {

		private const string ValuePartName = "PART_Value";

		private static readonly DependencyPropertyKey DataAccessorTypePropertyKey = DependencyProperty.RegisterReadOnly("DataAccessorType", typeof(DataAccessorType), typeof(PropertyGridDataAccessorItem), new FrameworkPropertyMetadata(DataAccessorType.None));

		/// <summary>
		/// Identifies the <see cref="DataAccessorType"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DataAccessorTypeProperty = DataAccessorTypePropertyKey.DependencyProperty;

		/// <summary>
		/// The grid is known once the row has been prepared; the child accessors are those the grid's factory made for the value.
		/// </summary>
		private PropertyGrid propertyGrid;
		private IList<IDataAccessor> childAccessors;
		private INotifyPropertyChanged observedAccessor;

		/// <summary>
		/// Occurs when a property of the row's accessor has changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Initializes static members of the <see cref="PropertyGridDataAccessorItem"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static PropertyGridDataAccessorItem() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGridDataAccessorItem), new FrameworkPropertyMetadata(typeof(PropertyGridDataAccessorItem)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyGridDataAccessorItem"/> class.
		/// </summary>
		public PropertyGridDataAccessorItem() {
			this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.OnDataContextChanged);
		}

		#region Properties

		/// <summary>
		/// Gets the <see cref="IDataAccessor"/> the row shows.
		/// </summary>
		public IDataAccessor DataAccessor {
			get { return this.DataContext as IDataAccessor; }
		}

		/// <summary>
		/// Gets the kind of accessor the row shows.
		/// </summary>
		public DataAccessorType DataAccessorType {
			get { return (DataAccessorType)this.GetValue(DataAccessorTypeProperty); }
		}

		/// <summary>
		/// Gets the <see cref="PropertyGrid"/> that holds the row, once the row has been prepared.
		/// </summary>
		public PropertyGrid PropertyGrid {
			get { return this.propertyGrid; }
		}

		/// <summary>
		/// Gets the property accessor the row shows, or <c>null</c> for a category or category editor row.
		/// </summary>
		private IPropertyDataAccessor PropertyAccessor {
			get { return this.DataContext as IPropertyDataAccessor; }
		}

		/// <summary>Gets a value indicating whether the property can be reset to its initial value.</summary>
		public bool CanReset {
			get { return (this.PropertyAccessor != null) && (this.PropertyAccessor.CanReset); }
		}

		/// <summary>Gets the category of the property.</summary>
		public string Category {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.Category : null; }
		}

		/// <summary>Gets the type converter of the property.</summary>
		public TypeConverter Converter {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.Converter : null; }
		}

		/// <summary>Gets the description of the accessor.</summary>
		public string Description {
			get { return (this.DataAccessor != null) ? this.DataAccessor.Description : null; }
		}

		/// <summary>Gets the display name of the accessor.</summary>
		public string DisplayName {
			get { return (this.DataAccessor != null) ? this.DataAccessor.DisplayName : null; }
		}

		/// <summary>Gets a value indicating whether the property is limited to its standard values.</summary>
		public bool IsLimitedToStandardValues {
			get { return (this.PropertyAccessor != null) && (this.PropertyAccessor.IsLimitedToStandardValues); }
		}

		/// <summary>Gets a value indicating whether the value differs from its initial value.</summary>
		public bool IsModified {
			get { return (this.PropertyAccessor != null) && (this.PropertyAccessor.IsModified); }
		}

		/// <summary>Gets a value indicating whether the property is read-only.</summary>
		public bool IsReadOnly {
			get { return (this.PropertyAccessor != null) && (this.PropertyAccessor.IsReadOnly); }
		}

		/// <summary>Gets a value indicating how the accessor sorts relative to others.</summary>
		public PropertyGridSortImportance SortImportance {
			get { return (this.DataAccessor != null) ? this.DataAccessor.SortImportance : PropertyGridSortImportance.Properties; }
		}

		/// <summary>Gets the standard values of the property.</summary>
		public IEnumerable StandardValues {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.StandardValues : null; }
		}

		/// <summary>Gets or sets the value of the property.</summary>
		public object Value {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.Value : null; }
			set {
				if (this.PropertyAccessor != null)
					this.PropertyAccessor.Value = value;
			}
		}

		/// <summary>Gets or sets the value of the property as a string.</summary>
		public string ValueAsString {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.ValueAsString : null; }
			set {
				if (this.PropertyAccessor != null)
					this.PropertyAccessor.ValueAsString = value;
			}
		}

		/// <summary>Gets the name of the property.</summary>
		public string ValueName {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.ValueName : null; }
		}

		/// <summary>Gets the type of the value.</summary>
		public Type ValueType {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.ValueType : null; }
		}

		#endregion

		#region IPropertyDataAccessor Interface Implementation

		bool IPropertyDataAccessor.IsMergable {
			get { return (this.PropertyAccessor != null) && (this.PropertyAccessor.IsMergable); }
		}

		DataTemplate IPropertyDataAccessor.NameTemplate {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.NameTemplate : null; }
		}

		object IPropertyDataAccessor.NameTemplateKey {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.NameTemplateKey : null; }
		}

		DataTemplateSelector IPropertyDataAccessor.NameTemplateSelector {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.NameTemplateSelector : null; }
		}

		IPropertyDataAccessor IPropertyDataAccessor.Parent {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.Parent : null; }
		}

		IEnumerable<string> IPropertyDataAccessor.StandardValuesAsStrings {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.StandardValuesAsStrings : null; }
		}

		object[] IPropertyDataAccessor.Values {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.Values : null; }
		}

		DataTemplate IPropertyDataAccessor.ValueTemplate {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.ValueTemplate : null; }
		}

		object IPropertyDataAccessor.ValueTemplateKey {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.ValueTemplateKey : null; }
		}

		DataTemplateSelector IPropertyDataAccessor.ValueTemplateSelector {
			get { return (this.PropertyAccessor != null) ? this.PropertyAccessor.ValueTemplateSelector : null; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Refreshes the accessor and rebuilds the rows of the properties of the value.
		/// </summary>
		public void Refresh() {
			if (this.PropertyAccessor != null)
				this.PropertyAccessor.Refresh();
			this.UpdateChildren();
			this.UpdateValuePresenter();
		}

		/// <summary>
		/// Resets the property back to its initial value.
		/// </summary>
		public void Reset() {
			if (this.PropertyAccessor != null)
				this.PropertyAccessor.Reset();
		}

		/// <summary>
		/// Binds the row to the grid that holds it and fills it from its accessor. Called when the row is prepared for its item.
		/// </summary>
		/// <param name="grid">The <see cref="PropertyGrid"/> that holds the row.</param>
		internal void PrepareAccessorItem(PropertyGrid grid) {
			this.propertyGrid = grid;

			IDataAccessor accessor = this.DataAccessor;
			DataAccessorType type = DataAccessorType.None;
			if (accessor is ICategoryDataAccessor)
				type = DataAccessorType.Category;
			else if (accessor is ICategoryEditorDataAccessor)
				type = DataAccessorType.CategoryEditor;
			else if (accessor is IPropertyDataAccessor)
				type = DataAccessorType.Property;
			this.SetValue(DataAccessorTypePropertyKey, type);

			// Categories start open, properties with sub-properties start closed
			if (type == DataAccessorType.Category)
				this.IsExpanded = true;
			if ((grid != null) && (this.ContextMenu == null) && (type == DataAccessorType.Property))
				this.ContextMenu = grid.CreateItemContextMenu();

			this.UpdateChildren();
			this.UpdateValuePresenter();
		}

		/// <summary>
		/// Releases what the row made for its accessor. Called when the row no longer holds its item.
		/// </summary>
		internal void ReleaseAccessorItem() {
			this.ItemsSource = null;
			PropertyGrid.DisposeAccessors(this.childAccessors);
			this.childAccessors = null;
		}

		/// <summary>
		/// Sets the child rows: the accessors of a category, or those the grid's factory makes for the value of a property.
		/// </summary>
		private void UpdateChildren() {
			if (this.propertyGrid == null)
				return;

			IList<IDataAccessor> oldChildAccessors = this.childAccessors;
			this.childAccessors = null;

			ICategoryDataAccessor category = this.DataAccessor as ICategoryDataAccessor;
			if (category != null)
				this.ItemsSource = category.Accessors;
			else if (this.PropertyAccessor != null) {
				this.childAccessors = this.propertyGrid.GetChildAccessors(this.PropertyAccessor);
				this.ItemsSource = this.childAccessors;
			}
			else
				this.ItemsSource = null;

			PropertyGrid.DisposeAccessors(oldChildAccessors);

			this.Items.SortDescriptions.Clear();
			foreach (SortDescription sortDescription in this.propertyGrid.SortDescriptions)
				this.Items.SortDescriptions.Add(sortDescription);
		}

		/// <summary>
		/// Shows the value of a property row, or the editor of a category editor row, in the <c>PART_Value</c> presenter.
		/// </summary>
		private void UpdateValuePresenter() {
			ContentPresenter valuePresenter = this.GetTemplateChild(ValuePartName) as ContentPresenter;
			if ((valuePresenter == null) || (this.propertyGrid == null))
				return;

			ICategoryEditorDataAccessor categoryEditor = this.DataAccessor as ICategoryEditorDataAccessor;
			if (this.PropertyAccessor != null) {
				valuePresenter.ContentTemplateSelector = this.propertyGrid.ValueTemplateSelector;
				valuePresenter.Content = new PropertyValue(this.PropertyAccessor);
			}
			else if (categoryEditor != null) {
				DataTemplate template = categoryEditor.EditorTemplate;
				if ((template == null) && (categoryEditor.EditorTemplateKey != null))
					template = this.propertyGrid.TryFindResource(categoryEditor.EditorTemplateKey) as DataTemplate;
				valuePresenter.ContentTemplate = template;
				valuePresenter.Content = categoryEditor;
			}
			else
				valuePresenter.Content = null;
		}

		/// <summary>
		/// Follows the accessor's change notifications.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (this.observedAccessor != null)
				this.observedAccessor.PropertyChanged -= new PropertyChangedEventHandler(this.OnAccessorPropertyChanged);
			this.observedAccessor = e.NewValue as INotifyPropertyChanged;
			if (this.observedAccessor != null)
				this.observedAccessor.PropertyChanged += new PropertyChangedEventHandler(this.OnAccessorPropertyChanged);
		}

		/// <summary>
		/// A new value of a property may have other sub-properties, so its child rows are rebuilt.
		/// </summary>
		private void OnAccessorPropertyChanged(object sender, PropertyChangedEventArgs e) {
			this.OnPropertyChanged(e);
			if ((this.PropertyAccessor != null) && ((e.PropertyName == "Value") || (string.IsNullOrEmpty(e.PropertyName))))
				this.UpdateChildren();
		}

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event for a change of the row's accessor.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
				handler(this, e);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Shows the value once the template is applied.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			this.UpdateValuePresenter();
		}

		/// <summary>
		/// Lets the grid adjust the row's context menu before it opens.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnContextMenuOpening(ContextMenuEventArgs e) {
			base.OnContextMenuOpening(e);
			// The event bubbles through the rows above; only the row the menu belongs to answers it
			if ((!e.Handled) && (this.propertyGrid != null) && (this.ContextMenu != null) &&
				(VisualTreeHelperExtended.GetCurrentOrAncestor(e.OriginalSource as DependencyObject, typeof(PropertyGridDataAccessorItem)) == this))
				this.propertyGrid.RaiseItemContextMenuOpening(this);
		}

		/// <summary>
		/// Returns a new <see cref="PropertyGridDataAccessorItem"/> to hold a child accessor.
		/// </summary>
		/// <returns>A new <see cref="PropertyGridDataAccessorItem"/>.</returns>
		protected override DependencyObject GetContainerForItemOverride() {
			return new PropertyGridDataAccessorItem();
		}

		/// <summary>
		/// Returns a value indicating whether the item is its own container.
		/// </summary>
		/// <param name="item">The item to evaluate.</param>
		/// <returns><c>true</c> if the item is a <see cref="PropertyGridDataAccessorItem"/>; otherwise, <c>false</c>.</returns>
		protected override bool IsItemItsOwnContainerOverride(object item) {
			return (item is PropertyGridDataAccessorItem);
		}

		/// <summary>
		/// Prepares a child row for its accessor.
		/// </summary>
		/// <param name="element">The child row.</param>
		/// <param name="item">The child accessor.</param>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item) {
			base.PrepareContainerForItemOverride(element, item);
			PropertyGridDataAccessorItem childItem = element as PropertyGridDataAccessorItem;
			if (childItem != null)
				childItem.PrepareAccessorItem(this.propertyGrid);
		}

		/// <summary>
		/// Releases a child row that no longer holds its accessor.
		/// </summary>
		/// <param name="element">The child row.</param>
		/// <param name="item">The child accessor.</param>
		protected override void ClearContainerForItemOverride(DependencyObject element, object item) {
			base.ClearContainerForItemOverride(element, item);
			PropertyGridDataAccessorItem childItem = element as PropertyGridDataAccessorItem;
			if (childItem != null)
				childItem.ReleaseAccessorItem();
		}

		#endregion
	}
}
