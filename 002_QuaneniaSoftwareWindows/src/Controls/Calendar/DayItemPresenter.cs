namespace QuaneniaSoftware.Windows.Controls.Calendar
{
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// Presents an individual day item in a calendar.
	/// </summary>
	public class DayItemPresenter : ListBoxItem
	{
		#region Constructors/Destructor

		/// <summary>
		/// Static constructor.
		/// </summary>
		static DayItemPresenter()
		{
			// Provide dependency property default values
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DayItemPresenter), new FrameworkPropertyMetadata(typeof(DayItemPresenter)));
		}

		#endregion
		
		#region Methods
		
		/// <summary>
		/// Called when the right mouse button is pressed.
		/// </summary>
		/// <param name="e">A <see cref="MouseButtonEventArgs"/> that contains event data for this event.</param>
		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			// Do nothing as right-click should not change selection
		}
		
		#endregion
	}
}
