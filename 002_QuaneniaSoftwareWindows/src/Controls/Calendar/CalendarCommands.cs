using System.Windows.Input;

namespace QuaneniaSoftware.Windows.Controls.Calendar
{
    /// <summary>
    /// Contains calendar commands.
    /// </summary>
    public static class CalendarCommands
    {
        /// <summary>
        /// Each command is created on first access and then cached. WPF command bindings match
        /// commands by instance, so every caller must get this same object.
        /// </summary>
        private static RoutedCommand goToMonth;
        private static RoutedCommand goToNextMonth;
        private static RoutedCommand goToNextYear;
        private static RoutedCommand goToPreviousMonth;
        private static RoutedCommand goToPreviousYear;
        private static RoutedCommand selectDateTime;
        private static RoutedCommand selectToday;

        /// <summary>
        /// Gets a command that navigates to a specific month.
        /// </summary>
        public static RoutedCommand GoToMonth
        {
            // The null check and the assignment are not synchronized.
            get
            {
                // The owner type is DateTimeControlBase, not this class. Every command below
                // registers the same owner.
                if (goToMonth == null)
                    goToMonth = new RoutedCommand("GoToMonth", typeof(DateTimeControlBase));
                return goToMonth;
            }
        }

        /// <summary>
        /// Gets a command that navigates to the next month.
        /// </summary>
        public static RoutedCommand GoToNextMonth
        {
            get
            {
                if (goToNextMonth == null)
                    goToNextMonth = new RoutedCommand("GoToNextMonth", typeof(DateTimeControlBase));
                return goToNextMonth;
            }
        }

        /// <summary>
        /// Gets a command that navigates to the next year.
        /// </summary>
        public static RoutedCommand GoToNextYear
        {
            get
            {
                if (goToNextYear == null)
                    goToNextYear = new RoutedCommand("GoToNextYear", typeof(DateTimeControlBase));
                return goToNextYear;
            }
        }

        /// <summary>
        /// Gets a command that navigates to the previous month.
        /// </summary>
        public static RoutedCommand GoToPreviousMonth
        {
            get
            {
                if (goToPreviousMonth == null)
                    goToPreviousMonth = new RoutedCommand("GoToPreviousMonth", typeof(DateTimeControlBase));
                return goToPreviousMonth;
            }
        }

        /// <summary>
        /// Gets a command that navigates to the previous year.
        /// </summary>
        public static RoutedCommand GoToPreviousYear
        {
            get
            {
                if (goToPreviousYear == null)
                    goToPreviousYear = new RoutedCommand("GoToPreviousYear", typeof(DateTimeControlBase));
                return goToPreviousYear;
            }
        }

        /// <summary>
        /// Gets a command that selects a specific date and time.
        /// </summary>
        public static RoutedCommand SelectDateTime
        {
            get
            {
                if (selectDateTime == null)
                    selectDateTime = new RoutedCommand("SelectDateTime", typeof(DateTimeControlBase));
                return selectDateTime;
            }
        }

        /// <summary>
        /// Gets a command that selects today.
        /// </summary>
        public static RoutedCommand SelectToday
        {
            get
            {
                if (selectToday == null)
                    selectToday = new RoutedCommand("SelectToday", typeof(DateTimeControlBase));
                return selectToday;
            }
        }
    }
}
