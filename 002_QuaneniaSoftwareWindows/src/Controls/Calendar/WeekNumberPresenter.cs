using System.Windows;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.Calendar {

	/// <summary>
    /// Represents the presenter that displays week numbers within a <see cref="MonthView" />.
    /// </summary>
    public class WeekNumberPresenter : ContentControl {
		
		#region Static Fields

		/// <summary>
		/// Called before the DependencyProperty for <see cref="DefaultStyleKeyProperty" /> initial default value establishment is complete.
		/// Override metadata for DefaultStyleKeyProperty.
		/// </summary>
		static WeekNumberPresenter() {
			// This ties the control to its own default style key, so the theme's style for this
			// type is applied.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WeekNumberPresenter), new FrameworkPropertyMetadata(typeof(WeekNumberPresenter)));
			// Week numbers get a default minimum width of 22. A style or local value still
			// overrides it.
			MinWidthProperty.OverrideMetadata(typeof(WeekNumberPresenter), new FrameworkPropertyMetadata(22.0));
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="WeekNumberPresenter" /> class.
		/// </summary>
		public WeekNumberPresenter() { }
		#endregion
	}
}
