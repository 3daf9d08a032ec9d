using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid
{
	/// <summary>
	/// Implements a header for a column in a <see cref="TreeListView"/> control.
	/// </summary>
	public class TreeListViewColumnHeader : ButtonBase
	{
		/// <summary>
		/// Identifies the <see cref="IsMouseOverSplitter"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsMouseOverSplitterProperty = DependencyProperty.Register(
			"IsMouseOverSplitter",
			typeof(bool),
			typeof(TreeListViewColumnHeader),
			new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Initializes static members of the <see cref="TreeListViewColumnHeader"/> class.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static TreeListViewColumnHeader()
		{
			// Points the default style lookup at this type, so the theme style for the header
			// applies instead of the ButtonBase style.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListViewColumnHeader), new FrameworkPropertyMetadata(typeof(TreeListViewColumnHeader)));
		}

		/// <summary>
		/// Gets or sets whether the mouse is currently hovering over the splitter of the column header.
		/// </summary>
		/// <value>
		/// <c>true</c> if the mouse is currently hovering over the splitter of the column header; otherwise, <c>false</c>.
		/// </value>
		public bool IsMouseOverSplitter
		{
			get
			{
				// Nothing in this class sets the value, so it stays false until other code updates
				// it as the mouse enters or leaves the splitter.
				return (bool)this.GetValue(IsMouseOverSplitterProperty);
			}
			set
			{
				this.SetValue(IsMouseOverSplitterProperty, value);
			}
		}
	}
}
