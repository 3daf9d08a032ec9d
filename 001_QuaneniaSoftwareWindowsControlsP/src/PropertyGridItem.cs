using System.ComponentModel;
using System.Windows;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>
	/// Represents the base class of the items that can be placed in a <see cref="PropertyGrid"/>.
	/// </summary>
	public abstract class PropertyGridItem : FrameworkContentElement, IDataAccessor, INotifyPropertyChanged, ILogicalParent {

		/// <summary>
		/// Identifies the <see cref="Description"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(PropertyGridItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="DisplayName"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register("DisplayName", typeof(string), typeof(PropertyGridItem), new FrameworkPropertyMetadata(null, OnDataPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="SortImportance"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SortImportanceProperty = DependencyProperty.Register("SortImportance", typeof(PropertyGridSortImportance), typeof(PropertyGridItem), new FrameworkPropertyMetadata(PropertyGridSortImportance.Properties, OnDataPropertyValueChanged));

		/// <summary>
		/// Occurs when a property value has changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets or sets the description of the item.
		/// </summary>
		[Localizability(LocalizationCategory.Text)]
		public string Description {
			get { return (string)this.GetValue(DescriptionProperty); }
			set { this.SetValue(DescriptionProperty, value); }
		}

		/// <summary>
		/// Gets or sets the name shown for the item.
		/// </summary>
		[Localizability(LocalizationCategory.Label)]
		public string DisplayName {
			get { return (string)this.GetValue(DisplayNameProperty); }
			set { this.SetValue(DisplayNameProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating how the item sorts relative to other items.
		/// </summary>
		public PropertyGridSortImportance SortImportance {
			get { return (PropertyGridSortImportance)this.GetValue(SortImportanceProperty); }
			set { this.SetValue(SortImportanceProperty, value); }
		}

		/// <summary>
		/// Adds the specified object as a logical child of this item.
		/// </summary>
		void ILogicalParent.AddLogicalChild(object child) {
			this.AddLogicalChild(child);
		}

		/// <summary>
		/// Removes the specified object from the logical children of this item.
		/// </summary>
		void ILogicalParent.RemoveLogicalChild(object child) {
			this.RemoveLogicalChild(child);
		}

		/// <summary>
		/// Passes the change of a dependency property of the item on as a <see cref="PropertyChanged"/> notification.
		/// </summary>
		/// <param name="d">The item.</param>
		/// <param name="e">The event data.</param>
		protected static void OnDataPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			((PropertyGridItem)d).OnPropertyChanged(e.Property.Name);
		}

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		/// <param name="propertyName">The name of the changed property.</param>
		protected void OnPropertyChanged(string propertyName) {
			this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null)
				handler(this, e);
		}
	}
}
