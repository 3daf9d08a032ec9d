using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Automation.Peers;
using QuaneniaSoftware.Windows.Media;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid {
	/// <summary>
	/// Represents a selectable item in a <see cref="TreeListView"/>.
	/// </summary>
	/// <threadsafety static="true" instance="false" />
	/// <preliminary />
	public class TreeListViewItem : TreeViewItem {

		/// <summary>
		/// The key stays private, so Depth can be written only through its protected setter.
		/// Outside code reads it through DepthProperty.
		/// </summary>
		private static readonly DependencyPropertyKey DepthPropertyKey;
		/// <summary>
		/// Identifies the <see cref="Depth"/> dependency property.
		/// </summary>
		/// <value>Identifies the <see cref="Depth"/> dependency property.</value>
		public static readonly DependencyProperty DepthProperty;

		/// <summary>
		/// Identifies the <see cref="IndentationWidth"/> dependency property.
		/// </summary>
		/// <value>Identifies the <see cref="IndentationWidth"/> dependency property.</value>
		public static readonly DependencyProperty IndentationWidthProperty;

		/// <summary>
		/// Occurs when this class is initialized.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static TreeListViewItem() {
			// Register dependency properties
			DepthPropertyKey = DependencyProperty.RegisterReadOnly("Depth", typeof(int), typeof(TreeListViewItem), new FrameworkPropertyMetadata(0));
			// This is the public identifier taken from the read-only key. GetValue works with it,
			// but SetValue with it throws because the property is read-only.
			DepthProperty = DepthPropertyKey.DependencyProperty;
			// The default must be the double literal 0.0. An int 0 would not match the registered
			// type, and WPF rejects a mismatched default at registration.
			IndentationWidthProperty = DependencyProperty.Register("IndentationWidth", typeof(double), typeof(TreeListViewItem), new FrameworkPropertyMetadata(0.0));

			// Override metadata
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewItem), new FrameworkPropertyMetadata(typeof(TreeListViewItem)));
		}

		/// <summary>
		/// Gets the depth of this item relative to the outermost <see cref="TreeListViewItem"/> parent.
		/// </summary>
		/// <value>
		/// An integer representing the depth of this item relative to the outermost <see cref="TreeListViewItem"/> parent.
		/// </value>
		public int Depth {
			get { return (int)GetValue(DepthProperty); }
			protected set { SetValue(DepthPropertyKey, value); }
		}

		/// <summary>
		/// Gets or sets the width of indentation.
		/// </summary>
		/// <value>The width of indentation.</value>
		public double IndentationWidth {
			get { return (double)GetValue(IndentationWidthProperty); }
			set { SetValue(IndentationWidthProperty, value); }
		}

		/// <summary>
		/// Returns a <see cref="DependencyObject"/> that is used as a container for a <see cref="TreeListViewItem"/>.
		/// </summary>
		/// <returns>A <see cref="DependencyObject"/> that is used as a container for a <see cref="TreeListViewItem"/>.</returns>
		protected override DependencyObject GetContainerForItemOverride() {
			// Every nested level gets a TreeListViewItem container, so each level computes its own
			// Depth.
			return new TreeListViewItem();
		}

		/// <summary>
		/// Returns a value that indicates whether the specified item is (or is eligible to be) its own container.
		/// </summary>
		/// <param name="item">The item to evaluate.</param>
		/// <returns>
		/// <c>true</c> if the specified is (or is eligible to be) its own container; otherwise, <c>false</c>.
		/// </returns>
		protected override bool IsItemItsOwnContainerOverride(object item) {
			return (item is TreeListViewItem);
		}

		/// <summary>
		/// Creates an automation peer for use by the automation infrastructure.
		/// </summary>
		/// <returns>
		/// An <see cref="AutomationPeer"/> for use by the automation infrastructure.
		/// </returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new TreeListViewItemAutomationPeer(this);
		}

		/// <summary>
		/// Invoked when the visual parent property changes.
		/// </summary>
		/// <param name="oldParent">The old visual parent of the element. If the element did not have a visual parent before, this value will be null.</param>
		protected override void OnVisualParentChanged(DependencyObject oldParent) {
			// Depth is recomputed whenever the item is attached to or detached from a visual
			// parent, and before the base handler runs.
			UpdateDepth();
			base.OnVisualParentChanged(oldParent);
		}

		/// <summary>
		/// Updates the depth of the tree list view item.
		/// </summary>
		protected virtual void UpdateDepth() {
			// The nearest TreeListViewItem ancestor decides the depth: one more than its Depth, or
			// 0 when there is none. For example, root 0, child 1, grandchild 2.
			var parentItem = VisualTreeHelperExtended.GetAncestor(this, typeof(TreeListViewItem)) as TreeListViewItem;
			if (parentItem != null)
				this.Depth = parentItem.Depth + 1;
			else
				this.Depth = 0;
		}

	}

}
