namespace QuaneniaSoftware.Windows.Controls.Calendar {
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives ;

	/// <summary>
	/// Represents a button which navigates to the previous month.
	/// </summary>
    public class PreviousMonthButton : RepeatButton {

        /// <summary>
        /// Initializes static members of the <see cref="PreviousMonthButton"/> class.
        /// </summary>
        static PreviousMonthButton() {
			// Without this default style key override, the control keeps the RepeatButton look.
			// With it, WPF looks up the theme style keyed by PreviousMonthButton.
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PreviousMonthButton), new FrameworkPropertyMetadata(typeof(PreviousMonthButton)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PreviousMonthButton"/> class.
		/// </summary>
		public PreviousMonthButton() {
		}
	}
}
