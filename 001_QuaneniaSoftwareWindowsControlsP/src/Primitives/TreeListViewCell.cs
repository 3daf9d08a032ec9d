using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives {
	/// <summary>
	/// Represents the cell of a <see cref="TreeViewItem"/> that indicates expansion, provides indentation, and displays content.
	/// </summary>
	public class TreeListViewCell : ContentControl {

		/// <summary>
		/// Identifies the IsExpanderVisible dependency property.
		/// </summary>
		public static readonly DependencyProperty IsExpanderVisibleProperty = DependencyProperty.Register("IsExpanderVisible", typeof(Boolean), typeof(TreeListViewCell), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Initializes the <see cref="TreeListViewCell"/> class.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static TreeListViewCell() {
			// Pointing the default style key at this type makes the theme style for
			// TreeListViewCell apply rather than the ContentControl style.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewCell), new FrameworkPropertyMetadata(typeof(TreeListViewCell)));
			// The cell itself never takes focus and is skipped by Tab navigation. It only indents,
			// shows the expander and hosts content.
			FocusableProperty.OverrideMetadata(typeof(TreeListViewCell), new FrameworkPropertyMetadata(false));
			Control.IsTabStopProperty.OverrideMetadata(typeof(TreeListViewCell), new FrameworkPropertyMetadata(false));
		}

		/// <summary>
		/// Gets or sets a value indicating whether the expander is visible.
		/// </summary>
		/// <value>
		/// <c>true</c> if the expander is visible; otherwise, <c>false</c>.
		/// </value>
		public Boolean IsExpanderVisible {
			get { return (Boolean)this.GetValue(IsExpanderVisibleProperty); }
			set { this.SetValue(IsExpanderVisibleProperty, value); }
		}
	}
}
