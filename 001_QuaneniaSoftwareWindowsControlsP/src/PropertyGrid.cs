using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;
using PropertyGridResources = QuaneniaSoftware.Products.PropertyGrid.Resources;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>
	/// Represents a control that shows the properties of the selected objects, and those in <see cref="Properties"/>, as rows of
	/// names and value editors, grouped by category.
	/// </summary>
	/// <remarks>
	/// The rows come from <see cref="DataFactory"/>; each row is a <see cref="PropertyGridDataAccessorItem"/> whose value editor is
	/// chosen from the row's accessor, then <see cref="PropertyEditors"/>, then the <see cref="BuiltinEditors"/>.
	/// </remarks>
	[DefaultProperty("SelectedObject")]
	public class PropertyGrid : TreeListView, ILogicalParent {

		/// <summary>
		/// Identifies the <see cref="DataFactory"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DataFactoryProperty = DependencyProperty.Register("DataFactory", typeof(IDataFactory), typeof(PropertyGrid), new FrameworkPropertyMetadata(null, OnRowsPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="IsCategorized"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsCategorizedProperty = DependencyProperty.Register("IsCategorized", typeof(bool), typeof(PropertyGrid), new FrameworkPropertyMetadata(true, OnRowsPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="IsSummaryVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsSummaryVisibleProperty = DependencyProperty.Register("IsSummaryVisible", typeof(bool), typeof(PropertyGrid), new FrameworkPropertyMetadata(true));

		/// <summary>
		/// Identifies the <see cref="MiscCategoryTitle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty MiscCategoryTitleProperty = DependencyProperty.Register("MiscCategoryTitle", typeof(string), typeof(PropertyGrid), new FrameworkPropertyMetadata("Misc", OnRowsPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="SelectedObject"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid), new FrameworkPropertyMetadata(null, OnSelectedObjectPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="SelectedObjects"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectedObjectsProperty = DependencyProperty.Register("SelectedObjects", typeof(object[]), typeof(PropertyGrid), new FrameworkPropertyMetadata(null, OnSelectedObjectsPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="SelectedObjectsChanged"/> routed event.
		/// </summary>
		public static readonly RoutedEvent SelectedObjectsChangedEvent = EventManager.RegisterRoutedEvent("SelectedObjectsChanged", RoutingStrategy.Bubble, typeof(EventHandler<IEnumerablePropertyChangedRoutedEventArgs>), typeof(PropertyGrid));

		private static RoutedCommand resetPropertyValueCommand;
		private static RoutedCommand toggleSummaryVisibilityCommand;

		private CategoryEditorCollection categoryEditors;
		private PropertyDataAccessorCollection properties;
		private PropertyEditorCollection propertyEditors;
		private ValueTemplateSelector valueTemplateSelector;
		/// <summary>
		/// The accessors the factory made for the current rows, released when the rows are rebuilt.
		/// </summary>
		private IList<IDataAccessor> generatedAccessors;
		private int updateCount;
		private bool isRebuildPending;
		private bool isSynchronizingSelectedObjects;

		/// <summary>
		/// Occurs when <see cref="SelectedObjects"/> has changed.
		/// </summary>
		[Description("Occurs when the selected objects have changed.")]
		public event EventHandler<IEnumerablePropertyChangedRoutedEventArgs> SelectedObjectsChanged {
			add { this.AddHandler(SelectedObjectsChangedEvent, value); }
			remove { this.RemoveHandler(SelectedObjectsChangedEvent, value); }
		}

		/// <summary>
		/// Initializes static members of the <see cref="PropertyGrid"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static PropertyGrid() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGrid), new FrameworkPropertyMetadata(typeof(PropertyGrid)));

			resetPropertyValueCommand = new RoutedCommand("ResetPropertyValue", typeof(PropertyGrid));
			CommandManager.RegisterClassCommandBinding(typeof(PropertyGrid), new CommandBinding(resetPropertyValueCommand, OnResetPropertyValueExecuted, OnResetPropertyValueCanExecute));

			toggleSummaryVisibilityCommand = new RoutedCommand("ToggleSummaryVisibility", typeof(PropertyGrid));
			CommandManager.RegisterClassCommandBinding(typeof(PropertyGrid), new CommandBinding(toggleSummaryVisibilityCommand, OnToggleSummaryVisibilityExecuted));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyGrid"/> class.
		/// </summary>
		public PropertyGrid() {
			this.categoryEditors = new CategoryEditorCollection();
			this.categoryEditors.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnRowsCollectionChanged);
			this.properties = new PropertyDataAccessorCollection(this);
			this.properties.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnRowsCollectionChanged);
			this.propertyEditors = new PropertyEditorCollection();
			this.propertyEditors.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnRowsCollectionChanged);
			((INotifyCollectionChanged)this.Items.SortDescriptions).CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnRowsCollectionChanged);
			this.valueTemplateSelector = new ValueTemplateSelector(this);
			this.DataFactory = new TypeDescriptorFactory();
		}

		#region Commands

		/// <summary>
		/// Gets the command that resets the value of a property (the command parameter, or else the selected row).
		/// </summary>
		public static RoutedCommand ResetPropertyValueCommand {
			get { return resetPropertyValueCommand; }
		}

		/// <summary>
		/// Gets the command that shows or hides the summary of the selected row.
		/// </summary>
		public static RoutedCommand ToggleSummaryVisibilityCommand {
			get { return toggleSummaryVisibilityCommand; }
		}

		/// <summary>
		/// Returns the accessor the reset command applies to.
		/// </summary>
		private IPropertyDataAccessor GetCommandAccessor(object parameter) {
			return (parameter as IPropertyDataAccessor) ?? (this.SelectedItem as IPropertyDataAccessor);
		}

		private static void OnResetPropertyValueCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			PropertyGrid propertyGrid = sender as PropertyGrid;
			IPropertyDataAccessor accessor = (propertyGrid != null) ? propertyGrid.GetCommandAccessor(e.Parameter) : null;
			e.CanExecute = (accessor != null) && (accessor.CanReset) && (!accessor.IsReadOnly);
		}

		private static void OnResetPropertyValueExecuted(object sender, ExecutedRoutedEventArgs e) {
			PropertyGrid propertyGrid = sender as PropertyGrid;
			if (propertyGrid != null)
				propertyGrid.OnResetPropertyValue(e);
		}

		private static void OnToggleSummaryVisibilityExecuted(object sender, ExecutedRoutedEventArgs e) {
			PropertyGrid propertyGrid = sender as PropertyGrid;
			if (propertyGrid != null) {
				propertyGrid.IsSummaryVisible = !propertyGrid.IsSummaryVisible;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Resets the property the <see cref="ResetPropertyValueCommand"/> applies to.
		/// </summary>
		/// <param name="e">The command's event data; its parameter is the property accessor, or <c>null</c> for the selected row.</param>
		protected virtual void OnResetPropertyValue(ExecutedRoutedEventArgs e) {
			IPropertyDataAccessor accessor = this.GetCommandAccessor(e.Parameter);
			if (accessor != null) {
				accessor.Reset();
				e.Handled = true;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the category editors offered to the data factory.
		/// </summary>
		public CategoryEditorCollection CategoryEditors {
			get { return this.categoryEditors; }
		}

		/// <summary>
		/// Gets or sets the factory that makes the rows for the selected objects and for the values of properties.
		/// </summary>
		public IDataFactory DataFactory {
			get { return (IDataFactory)this.GetValue(DataFactoryProperty); }
			set { this.SetValue(DataFactoryProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the properties are grouped by category.
		/// </summary>
		public bool IsCategorized {
			get { return (bool)this.GetValue(IsCategorizedProperty); }
			set { this.SetValue(IsCategorizedProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the summary of the selected row is shown.
		/// </summary>
		public bool IsSummaryVisible {
			get { return (bool)this.GetValue(IsSummaryVisibleProperty); }
			set { this.SetValue(IsSummaryVisibleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the title of the category of properties that name no category, or that name "Misc".
		/// </summary>
		[Localizability(LocalizationCategory.Label)]
		public string MiscCategoryTitle {
			get { return (string)this.GetValue(MiscCategoryTitleProperty); }
			set { this.SetValue(MiscCategoryTitleProperty, value); }
		}

		/// <summary>
		/// Gets the properties shown in addition to those of the selected objects.
		/// </summary>
		public PropertyDataAccessorCollection Properties {
			get { return this.properties; }
		}

		/// <summary>
		/// Gets the property editors used before the built-in ones.
		/// </summary>
		public PropertyEditorCollection PropertyEditors {
			get { return this.propertyEditors; }
		}

		/// <summary>
		/// Gets or sets the object whose properties are shown.
		/// </summary>
		public object SelectedObject {
			get { return this.GetValue(SelectedObjectProperty); }
			set { this.SetValue(SelectedObjectProperty, value); }
		}

		/// <summary>
		/// Gets or sets the objects whose common properties are shown.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
		public object[] SelectedObjects {
			get { return (object[])this.GetValue(SelectedObjectsProperty); }
			set { this.SetValue(SelectedObjectsProperty, value); }
		}

		/// <summary>
		/// Gets the sort order of the rows; empty, the rows keep the order in which the data factory gives them.
		/// </summary>
		public SortDescriptionCollection SortDescriptions {
			get { return this.Items.SortDescriptions; }
		}

		/// <summary>
		/// Gets the selector that picks the value editor of a row.
		/// </summary>
		internal DataTemplateSelector ValueTemplateSelector {
			get { return this.valueTemplateSelector; }
		}

		#endregion

		#region Rows

		private static void OnRowsPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((PropertyGrid)d).Rebuild();
		}

		private void OnRowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			this.Rebuild();
		}

		private static void OnSelectedObjectPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			PropertyGrid propertyGrid = (PropertyGrid)d;
			if (!propertyGrid.isSynchronizingSelectedObjects)
				propertyGrid.SelectedObjects = (e.NewValue != null) ? new object[] { e.NewValue } : null;
		}

		private static void OnSelectedObjectsPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			PropertyGrid propertyGrid = (PropertyGrid)d;
			object[] selectedObjects = (object[])e.NewValue;

			propertyGrid.isSynchronizingSelectedObjects = true;
			try {
				propertyGrid.SelectedObject = ((selectedObjects != null) && (selectedObjects.Length == 1)) ? selectedObjects[0] : null;
			}
			finally {
				propertyGrid.isSynchronizingSelectedObjects = false;
			}

			propertyGrid.Rebuild();
			propertyGrid.RaiseEvent(new IEnumerablePropertyChangedRoutedEventArgs((IEnumerable)e.OldValue, selectedObjects, SelectedObjectsChangedEvent));
		}

		/// <summary>
		/// Defers rebuilding the rows until the matching <see cref="EndUpdate"/> call.
		/// </summary>
		public void BeginUpdate() {
			this.updateCount++;
			this.properties.BeginUpdate();
		}

		/// <summary>
		/// Ends a deferral started by <see cref="BeginUpdate"/>; the rows are rebuilt once if anything changed meanwhile.
		/// </summary>
		public void EndUpdate() {
			if (this.updateCount == 0)
				return;
			this.properties.EndUpdate();
			this.updateCount--;
			if ((this.updateCount == 0) && (this.isRebuildPending))
				this.Rebuild();
		}

		/// <summary>
		/// Rebuilds the rows from the selected objects and <see cref="Properties"/>, reading every value again.
		/// </summary>
		public void Refresh() {
			this.Rebuild();
		}

		/// <summary>
		/// Makes the rows with the data factory, unless an update is in progress.
		/// </summary>
		private void Rebuild() {
			if (this.updateCount > 0) {
				this.isRebuildPending = true;
				return;
			}
			this.isRebuildPending = false;

			// During construction the collections may not exist yet
			if ((this.properties == null) || (this.categoryEditors == null))
				return;

			DataFactoryOptions options = this.CreateOptions(null);
			options.IsCategorized = this.IsCategorized;
			if (this.categoryEditors.Count > 0)
				options.CategoryEditors = new List<CategoryEditor>(this.categoryEditors).ToArray();
			if (this.properties.Count > 0)
				options.Properties = new List<IPropertyDataAccessor>(this.properties).ToArray();

			IDataFactory dataFactory = this.DataFactory;
			IList<IDataAccessor> accessors = (dataFactory != null) ? dataFactory.GetDataAccessors(this.SelectedObjects, options) : null;

			IList<IDataAccessor> oldAccessors = this.generatedAccessors;
			this.generatedAccessors = accessors;
			this.ItemsSource = accessors;
			DisposeAccessors(oldAccessors, this.properties);
		}

		/// <summary>
		/// Returns the options the data factory is called with.
		/// </summary>
		private DataFactoryOptions CreateOptions(IDataAccessor parentAccessor) {
			DataFactoryOptions options = new DataFactoryOptions();
			options.BrowsableAttributes = new Attribute[] { BrowsableAttribute.Yes };
			options.MiscCategoryTitle = this.MiscCategoryTitle;
			options.ParentAccessor = parentAccessor;
			return options;
		}

		/// <summary>
		/// Returns the accessors of the properties of the value of the specified property, or <c>null</c> if it has none to show.
		/// </summary>
		/// <param name="accessor">The property accessor.</param>
		/// <returns>The child accessors, or <c>null</c>.</returns>
		internal IList<IDataAccessor> GetChildAccessors(IPropertyDataAccessor accessor) {
			IDataFactory dataFactory = this.DataFactory;
			if ((accessor == null) || (dataFactory == null))
				return null;
			object[] values = accessor.Values;
			if ((values == null) || (values.Length == 0) || (Array.IndexOf(values, null) >= 0))
				return null;
			return dataFactory.GetDataAccessors(values, this.CreateOptions(accessor));
		}

		/// <summary>
		/// Releases accessors made by the data factory.
		/// </summary>
		internal static void DisposeAccessors(IEnumerable<IDataAccessor> accessors) {
			DisposeAccessors(accessors, null);
		}

		private static void DisposeAccessors(IEnumerable<IDataAccessor> accessors, ICollection<IPropertyDataAccessor> keep) {
			if (accessors == null)
				return;
			foreach (IDataAccessor accessor in accessors) {
				IDisposable disposable = accessor as IDisposable;
				if ((disposable != null) && ((keep == null) || (!(accessor is IPropertyDataAccessor)) || (!keep.Contains((IPropertyDataAccessor)accessor))))
					disposable.Dispose();
			}
		}

		#endregion

		#region Item Context Menu

		/// <summary>
		/// Returns a new context menu for a property row.
		/// </summary>
		internal ContextMenu CreateItemContextMenu() {
			ContextMenu contextMenu = new ContextMenu();
			contextMenu.Items.Add(new MenuItem() { Header = PropertyGridResources.UIPropertyGridContextMenuResetPropertyValueText, Command = ResetPropertyValueCommand, CommandTarget = this });
			contextMenu.Items.Add(new MenuItem() { Header = PropertyGridResources.UIPropertyGridContextMenuToggleSummaryVisibilityText, Command = ToggleSummaryVisibilityCommand, CommandTarget = this });
			return contextMenu;
		}

		/// <summary>
		/// Points the context menu of the specified row at its accessor and lets <see cref="OnItemContextMenuOpening"/> adjust it.
		/// </summary>
		internal void RaiseItemContextMenuOpening(PropertyGridDataAccessorItem item) {
			ContextMenu contextMenu = item.ContextMenu;
			foreach (object menuItem in contextMenu.Items) {
				MenuItem commandMenuItem = menuItem as MenuItem;
				if ((commandMenuItem != null) && (commandMenuItem.Command == ResetPropertyValueCommand))
					commandMenuItem.CommandParameter = item.DataAccessor;
			}
			this.OnItemContextMenuOpening(new ContextMenuItemRoutedEventArgs(contextMenu));
		}

		/// <summary>
		/// Called before the context menu of a row opens.
		/// </summary>
		/// <param name="e">The event data; <see cref="ItemRoutedEventArgs{T}.Item"/> is the context menu.</param>
		protected virtual void OnItemContextMenuOpening(ContextMenuItemRoutedEventArgs e) {
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Returns a new <see cref="PropertyGridDataAccessorItem"/> to hold an accessor.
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
		/// Prepares a row for its accessor.
		/// </summary>
		/// <param name="element">The row.</param>
		/// <param name="item">The accessor.</param>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item) {
			base.PrepareContainerForItemOverride(element, item);
			PropertyGridDataAccessorItem accessorItem = element as PropertyGridDataAccessorItem;
			if (accessorItem != null)
				accessorItem.PrepareAccessorItem(this);
		}

		/// <summary>
		/// Releases a row that no longer holds its accessor.
		/// </summary>
		/// <param name="element">The row.</param>
		/// <param name="item">The accessor.</param>
		protected override void ClearContainerForItemOverride(DependencyObject element, object item) {
			base.ClearContainerForItemOverride(element, item);
			PropertyGridDataAccessorItem accessorItem = element as PropertyGridDataAccessorItem;
			if (accessorItem != null)
				accessorItem.ReleaseAccessorItem();
		}

		/// <summary>
		/// Gets an enumerator to the logical children, which include <see cref="Properties"/>.
		/// </summary>
		protected override IEnumerator LogicalChildren {
			get { return QuaneniaSoftware.Windows.LogicalTreeHelperExtended.Merge(new object[] { base.LogicalChildren, this.properties }); }
		}

		void ILogicalParent.AddLogicalChild(object child) {
			this.AddLogicalChild(child);
		}

		void ILogicalParent.RemoveLogicalChild(object child) {
			this.RemoveLogicalChild(child);
		}

		#endregion
	}
}
