using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QuaneniaSoftware.Windows.Controls.Primitives
{
	/// <summary>
	/// Represents an element used to present the week numbers in a month calendar.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class MonthCalendarWeekNumberGrid : UniformGrid
	{
		/// <summary>
		/// Initializes static members of the MonthCalendarWeekNumberGrid class.
		/// </summary>
		static MonthCalendarWeekNumberGrid()
		{
			// These only change the defaults for this type. A Columns or Rows value set explicitly
			// still wins.
			ColumnsProperty.OverrideMetadata(
				typeof(MonthCalendarWeekNumberGrid), 
				new FrameworkPropertyMetadata(1));

			// Six rows fit any month: a 31-day month that starts on the last day of the week
			// touches six weeks.
			RowsProperty.OverrideMetadata(
				typeof(MonthCalendarWeekNumberGrid), 
				new FrameworkPropertyMetadata(6));
		}
	}
}
