using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives
{
    /// <summary>
    /// Implements a <see cref="ToggleButton"/> used in a <see cref="TreeListView"/> for expanding and collapsing expandable nodes.
    /// </summary>
    public class TreeListViewToggleButton : ToggleButton
    {
        /// <summary>Identifies the IsAutoIndentationEnabled dependency property.</summary>
        public static readonly DependencyProperty IsAutoIndentationEnabledProperty = DependencyProperty.Register(
            "IsAutoIndentationEnabled",
            typeof(bool),
            typeof(TreeListViewToggleButton),
            new FrameworkPropertyMetadata(true)
        );

        /// <summary>Static initializer for the <see cref="TreeListViewToggleButton"/> class.</summary>
        static TreeListViewToggleButton() {
            // Assign the key we've defined in themes/generic.xaml to DefaultStyleKey (remember, each control must specifically override this key).
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewToggleButton), new FrameworkPropertyMetadata(typeof(TreeListViewToggleButton)));
            // The expand button is neither focusable nor a tab stop, so keyboard focus stays on
            // the row rather than moving to the button.
            UIElement.FocusableProperty.OverrideMetadata(typeof(TreeListViewToggleButton), new FrameworkPropertyMetadata(false));
            Control.IsTabStopProperty.OverrideMetadata(typeof(TreeListViewToggleButton), new FrameworkPropertyMetadata(false));
        }

		/// <summary>
		/// Gets or sets whether to indent automatically based on the level.
		/// </summary>
		/// <value>
		/// <b>true</b> to indent automatically; otherwise, <b>false</b>.
		/// The default value is <b>true</b>.
		/// </value>
		public bool IsAutoIndentationEnabled {
			// Defaults to true through the registered metadata, so the button indents by level
			// unless this is turned off.
			get { return (bool)this.GetValue(IsAutoIndentationEnabledProperty); }
			set { this.SetValue(IsAutoIndentationEnabledProperty, value); }
		}
    }
}
