using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Automation.Peers;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>
	/// Represents a tree view whose rows can be laid out in columns.
	/// </summary>
	/// <threadsafety static="true" instance="false" />
	public class TreeListView : TreeView {

		/// <summary>
		/// Identifies the <c>Columns</c> attached dependency property, which the rows inherit from the tree list view.
		/// </summary>
		public static readonly DependencyProperty ColumnsProperty = DependencyProperty.RegisterAttached("Columns", typeof(TreeListViewColumnCollection), typeof(TreeListView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

		/// <summary>
		/// Initializes static members of the <see cref="TreeListView"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static TreeListView() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
		}

		/// <summary>
		/// Gets or sets the columns of the rows.
		/// </summary>
		public TreeListViewColumnCollection Columns {
			get { return GetColumns(this); }
			set { SetColumns(this, value); }
		}

		/// <summary>
		/// Gets the columns that apply to the specified element.
		/// </summary>
		/// <param name="obj">The element.</param>
		/// <returns>The <see cref="TreeListViewColumnCollection"/>, or <c>null</c>.</returns>
		public static TreeListViewColumnCollection GetColumns(DependencyObject obj) {
			if (obj == null) throw new System.ArgumentNullException("obj");
			return (TreeListViewColumnCollection)obj.GetValue(ColumnsProperty);
		}

		/// <summary>
		/// Sets the columns that apply to the specified element and its descendants.
		/// </summary>
		/// <param name="obj">The element.</param>
		/// <param name="value">The <see cref="TreeListViewColumnCollection"/>.</param>
		public static void SetColumns(DependencyObject obj, TreeListViewColumnCollection value) {
			if (obj == null) throw new System.ArgumentNullException("obj");
			obj.SetValue(ColumnsProperty, value);
		}

		/// <summary>
		/// Returns a <see cref="TreeListViewItem"/> to hold an item.
		/// </summary>
		/// <returns>A new <see cref="TreeListViewItem"/>.</returns>
		protected override DependencyObject GetContainerForItemOverride() {
			return new TreeListViewItem();
		}

		/// <summary>
		/// Returns a value indicating whether the item is its own container.
		/// </summary>
		/// <param name="item">The item to evaluate.</param>
		/// <returns><c>true</c> if the item is a <see cref="TreeListViewItem"/>; otherwise, <c>false</c>.</returns>
		protected override bool IsItemItsOwnContainerOverride(object item) {
			return (item is TreeListViewItem);
		}

		/// <summary>
		/// Creates an automation peer for use by the automation infrastructure.
		/// </summary>
		/// <returns>A <see cref="TreeListViewAutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new TreeListViewAutomationPeer(this);
		}
	}
}
