using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using QuaneniaSoftware.Windows.Media;

namespace QuaneniaSoftware.Windows.Controls.Calendar {
	/// <summary>
	/// Represents a calendar control that provides functionality for working with dates and times.
	/// </summary>
	[TemplatePart(Name = DayItemsPresenterPartName, Type = typeof(MonthCalendarDayItemsPresenter))]
	public class MonthCalendar : DateTimeControlBase {

		private const string DayItemsPresenterPartName = "PART_DayItemsPresenter";

		private ItemsControl dayItemsPresenter;

		#region Model
		private DeferrableObservableCollection<DayOfWeekItem> dayOfWeekHeadersCore;
		private ReadOnlyObservableCollection<DayOfWeekItem> dayOfWeekHeaders;
		private bool isBindingVisibleDays = false;
		private DeferrableObservableCollection<DayItem> visibleDaysCore;
		private ReadOnlyObservableCollection<DayItem> visibleDays;
		private DeferrableObservableCollection<int> weekNumbersCore;
		private ReadOnlyObservableCollection<int> weekNumbers;
		#endregion

		#region Events
		/// <summary>
		/// Occurs after the <see cref="MonthCalendar"/>'s <see cref="MonthCalendar.SelectedDate"/> property has changed.
		/// </summary>
		[Description("Occurs after the MonthCalendar's SelectedDate property has changed.")]
		public event EventHandler<NullableDateTimePropertyChangedRoutedEventArgs> SelectedDateChanged {
			add { base.AddHandler(SelectedDateChangedEvent, value); }
			remove { base.RemoveHandler(SelectedDateChangedEvent, value); }
		}

		/// <summary>
		/// Occurs after the <see cref="MonthCalendar"/>'s <see cref="MonthCalendar.SelectedDate"/> property has been committed, via a click or Enter keypress, etc.
		/// </summary>
		[Description("Occurs after the MonthCalendar's SelectedDate property has been committed, via a click or Enter keypress, etc.")]
		public event RoutedEventHandler SelectedDateCommitted {
			add { base.AddHandler(SelectedDateCommittedEvent, value); }
			remove { base.RemoveHandler(SelectedDateCommittedEvent, value); }
		}
		#endregion

		#region Routed Events
		/// <summary>
		/// Identifies the <see cref="MonthCalendar.SelectedDateChanged"/> event.
		/// </summary>
		public static readonly RoutedEvent SelectedDateChangedEvent = EventManager.RegisterRoutedEvent("SelectedDateChanged", RoutingStrategy.Bubble, typeof(EventHandler<NullableDateTimePropertyChangedRoutedEventArgs>), typeof(MonthCalendar));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.SelectedDateCommitted"/> event.
		/// </summary>
		public static readonly RoutedEvent SelectedDateCommittedEvent = EventManager.RegisterRoutedEvent("SelectedDateCommitted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MonthCalendar));
		#endregion

		#region Dependency Properties
		/// <summary>
		/// Identifies the <see cref="MonthCalendar.ClearButtonContent"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ClearButtonContentProperty = DependencyProperty.Register("ClearButtonContent", typeof(object), typeof(MonthCalendar), new FrameworkPropertyMetadata("Clear"));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.ClearButtonStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ClearButtonStyleProperty = DependencyProperty.Register("ClearButtonStyle", typeof(Style), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.ClearButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ClearButtonVisibleProperty = DependencyProperty.Register("ClearButtonVisible", typeof(bool), typeof(MonthCalendar), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.DayItemPresenterStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DayItemPresenterStyleProperty = DependencyProperty.Register("DayItemPresenterStyle", typeof(Style), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.DayItemPresenterStyleSelector"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DayItemPresenterStyleSelectorProperty = DependencyProperty.Register("DayItemPresenterStyleSelector", typeof(StyleSelector), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.DayItemsPresenterStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DayItemsPresenterStyleProperty = DependencyProperty.Register("DayItemsPresenterStyle", typeof(Style), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.DayItemTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DayItemTemplateProperty = DependencyProperty.Register("DayItemTemplate", typeof(DataTemplate), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.DayOfWeekHeadersVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DayOfWeekHeadersVisibleProperty = DependencyProperty.Register("DayOfWeekHeadersVisible", typeof(bool), typeof(MonthCalendar), new FrameworkPropertyMetadata(true));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.DayOfWeekItemPresenterStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DayOfWeekItemPresenterStyleProperty = DependencyProperty.Register("DayOfWeekItemPresenterStyle", typeof(Style), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.DayOfWeekItemPresenterStyleSelector"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DayOfWeekItemPresenterStyleSelectorProperty = DependencyProperty.Register("DayOfWeekItemPresenterStyleSelector", typeof(StyleSelector), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.DayOfWeekItemTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DayOfWeekItemTemplateProperty = DependencyProperty.Register("DayOfWeekItemTemplate", typeof(DataTemplate), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.FirstDayOfWeek"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FirstDayOfWeekProperty = DependencyProperty.Register("FirstDayOfWeek", typeof(DayOfWeek), typeof(MonthCalendar), new FrameworkPropertyMetadata(DayOfWeek.Sunday, OnFirstDayOfWeekPropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.MaxDate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty MaxDateProperty = DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(MonthCalendar), new FrameworkPropertyMetadata(DateTimeHelper.DefaultMaxDateTime, OnMaxDatePropertyChanged, CoerceMaxDatePropertyValue));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.MinDate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty MinDateProperty = DependencyProperty.Register("MinDate", typeof(DateTime), typeof(MonthCalendar), new FrameworkPropertyMetadata(DateTimeHelper.DefaultMinDateTime, OnMinDatePropertyChanged, CoerceMinDatePropertyValue));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.NextMonthButtonStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NextMonthButtonStyleProperty = DependencyProperty.Register("NextMonthButtonStyle", typeof(Style), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.NextMonthDaysVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NextMonthDaysVisibleProperty = DependencyProperty.Register("NextMonthDaysVisible", typeof(bool), typeof(MonthCalendar), new FrameworkPropertyMetadata(true, OnNextMonthDaysVisiblePropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.PreviousMonthButtonStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PreviousMonthButtonStyleProperty = DependencyProperty.Register("PreviousMonthButtonStyle", typeof(Style), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.PreviousMonthDaysVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PreviousMonthDaysVisibleProperty = DependencyProperty.Register("PreviousMonthDaysVisible", typeof(bool), typeof(MonthCalendar), new FrameworkPropertyMetadata(true, OnPreviousMonthDaysVisiblePropertyValueChanged));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.SelectedDate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(MonthCalendar), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDatePropertyValueChanged, CoerceSelectedDatePropertyValue));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.TitleStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TitleStyleProperty = DependencyProperty.Register("TitleStyle", typeof(Style), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.TitleVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TitleVisibleProperty = DependencyProperty.Register("TitleVisible", typeof(bool), typeof(MonthCalendar), new FrameworkPropertyMetadata(true));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.TodayButtonContent"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TodayButtonContentProperty = DependencyProperty.Register("TodayButtonContent", typeof(object), typeof(MonthCalendar), new FrameworkPropertyMetadata("Today"));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.TodayButtonStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TodayButtonStyleProperty = DependencyProperty.Register("TodayButtonStyle", typeof(Style), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.TodayButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TodayButtonVisibleProperty = DependencyProperty.Register("TodayButtonVisible", typeof(bool), typeof(MonthCalendar), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.WeekNumberPresenterStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WeekNumberPresenterStyleProperty = DependencyProperty.Register("WeekNumberPresenterStyle", typeof(Style), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.WeekNumberPresenterStyleSelector"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WeekNumberPresenterStyleSelectorProperty = DependencyProperty.Register("WeekNumberPresenterStyleSelector", typeof(StyleSelector), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.WeekNumbersVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WeekNumbersVisibleProperty = DependencyProperty.Register("WeekNumbersVisible", typeof(bool), typeof(MonthCalendar), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.WeekNumberTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WeekNumberTemplateProperty = DependencyProperty.Register("WeekNumberTemplate", typeof(DataTemplate), typeof(MonthCalendar), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="MonthCalendar.YearSelectionEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty YearSelectionEnabledProperty = DependencyProperty.RegisterAttached("YearSelectionEnabled", typeof(bool), typeof(MonthCalendar), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));
		#endregion

		/// <summary>
		/// Initializes the <see cref="MonthCalendar"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static MonthCalendar() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendar), new FrameworkPropertyMetadata(typeof(MonthCalendar)));
			// Class handlers run before instance handlers, so Enter commits and command bindings
			// are in place for every MonthCalendar regardless of its template.
			EventManager.RegisterClassHandler(typeof(MonthCalendar), Keyboard.KeyDownEvent, new KeyEventHandler(OnKeyDownEvent));
			EventManager.RegisterClassHandler(typeof(MonthCalendar), SelectedDateChangedEvent, new EventHandler<NullableDateTimePropertyChangedRoutedEventArgs>(OnSelectedDateChangedEvent));
			EventManager.RegisterClassHandler(typeof(MonthCalendar), SelectedDateCommittedEvent, new RoutedEventHandler(OnSelectedDateCommittedEvent));
			// This handler is registered with handledEventsToo = true so it still runs when a day
			// presenter has marked the mouse-up as handled. The handler itself then returns early
			// for handled events.
			EventManager.RegisterClassHandler(typeof(MonthCalendar), Mouse.MouseUpEvent, new MouseButtonEventHandler(OnMouseUpEvent), true);
			CommandManager.RegisterClassCommandBinding(typeof(MonthCalendar), new CommandBinding(CalendarCommands.GoToMonth, new ExecutedRoutedEventHandler(OnGoToMonthExecuted), new CanExecuteRoutedEventHandler(OnGoToMonthCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(MonthCalendar), new CommandBinding(CalendarCommands.GoToNextMonth, new ExecutedRoutedEventHandler(OnGoToNextMonthExecuted), new CanExecuteRoutedEventHandler(OnGoToNextMonthCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(MonthCalendar), new CommandBinding(CalendarCommands.GoToNextYear, new ExecutedRoutedEventHandler(OnGoToNextYearExecuted), new CanExecuteRoutedEventHandler(OnGoToNextYearCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(MonthCalendar), new CommandBinding(CalendarCommands.GoToPreviousMonth, new ExecutedRoutedEventHandler(OnGoToPreviousMonthExecuted), new CanExecuteRoutedEventHandler(OnGoToPreviousMonthCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(MonthCalendar), new CommandBinding(CalendarCommands.GoToPreviousYear, new ExecutedRoutedEventHandler(OnGoToPreviousYearExecuted), new CanExecuteRoutedEventHandler(OnGoToPreviousYearCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(MonthCalendar), new CommandBinding(CalendarCommands.SelectDateTime, new ExecutedRoutedEventHandler(OnSelectDateTimeExecuted), new CanExecuteRoutedEventHandler(OnSelectDateTimeCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(MonthCalendar), new CommandBinding(CalendarCommands.SelectToday, new ExecutedRoutedEventHandler(OnSelectTodayExecuted)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MonthCalendar"/> class.
		/// </summary>
		public MonthCalendar() {
			// Create day of week headers
			this.dayOfWeekHeadersCore = new DeferrableObservableCollection<DayOfWeekItem>();
			this.dayOfWeekHeaders = new ReadOnlyObservableCollection<DayOfWeekItem>(this.dayOfWeekHeadersCore);

			// Create visible days
			this.visibleDaysCore = new DeferrableObservableCollection<DayItem>();
			this.visibleDays = new ReadOnlyObservableCollection<DayItem>(this.visibleDaysCore);

			// Create visible week numbers
			this.weekNumbersCore = new DeferrableObservableCollection<int>();
			this.weekNumbers = new ReadOnlyObservableCollection<int>(this.weekNumbersCore);

			// Bind visible days
			this.Refresh();
		}

		/// <summary>
		/// Binds the day of week headers.
		/// </summary>
		private void BindDayOfWeekHeaders() {
			// Clear existing days
			this.dayOfWeekHeadersCore.BeginUpdate();
			// BeginUpdate and EndUpdate wrap the clear-and-add so that listeners are notified once
			// for the batch. The finally block ensures updates resume even on error.
			try {
				this.dayOfWeekHeadersCore.Clear();

				// Add seven day of week headers
				for (int index = 0; index < 7; index++)
					this.dayOfWeekHeadersCore.Add(new DayOfWeekItem((DayOfWeek)(((int)this.FirstDayOfWeek + index) % 7)));

			}
			finally {
				this.dayOfWeekHeadersCore.EndUpdate();
			}
		}

		/// <summary>
		/// Binds the visible days.
		/// </summary>
		private void BindVisibleDays() {
			// Move focus from days not being rebuilt
			if (this.IsKeyboardFocusWithin)
				this.Focus();

			// Determine visible range
			DateTime firstDate = DateTimeHelper.GetFirstDateTimeInMonth(this.DateTime);
			DateTime lastDate = DateTimeHelper.GetLastDateTimeInMonth(this.DateTime);

			// Determine first visible day
			DateTime firstVisibleDay = firstDate;
			try {
				// The grid starts on the FirstDayOfWeek slot on or before the 1st of the month.
				// For a month whose 1st is a Wednesday with FirstDayOfWeek Sunday, the slot index
				// is 3, so the grid starts 3 days earlier. Near DateTime.MinValue this subtraction
				// throws, and the grid is then anchored at MinValue instead.
				firstVisibleDay = firstDate.AddDays(-DateTimeHelper.GetDayOfWeekSlotIndex(firstVisibleDay, FirstDayOfWeek));
			}
			catch (ArgumentOutOfRangeException) {
				// The same fallback is used by GetVisibleDayItem and ReselectDate. All three must
				// compute the first visible day identically, or the index lookups would point at
				// the wrong DayItem.
				firstVisibleDay = DateTime.MinValue;
			}

			// Clear existing days
			this.isBindingVisibleDays = true;
			this.visibleDaysCore.BeginUpdate();
			try {
				this.visibleDaysCore.Clear();

				// Bind, up to six weeks
				for (int index = 0; index < 42; index++) {
					// Determine day
					DateTime day = firstVisibleDay.AddDays(index);
					bool isDifferentMonth = day < firstDate;
					bool isDifferentMonth2 = day > lastDate;
					// Hidden adjacent-month days become null rather than DayItems. See the grid
					// loop comment above.
					if ((isDifferentMonth && !this.PreviousMonthDaysVisible) || (isDifferentMonth2 && !this.NextMonthDaysVisible))
						this.visibleDaysCore.Add(null);
					else {
						// Add item
						DayItem item = new DayItem(day, isDifferentMonth || isDifferentMonth2);
						// Days outside [MinDate, MaxDate] still appear in the grid but are flagged
						// as not selectable.
						item.IsSelectable = this.IsBetweenMinMax(day);
						this.visibleDaysCore.Add(item);
					}
				}
			}
			finally {
				this.visibleDaysCore.EndUpdate();
				this.isBindingVisibleDays = false;
			}

			// Reselect the selected date, if any
			this.ReselectDate();

			// Bind week numbers
			this.weekNumbersCore.BeginUpdate();
			try {
				// Clear existing items
				this.weekNumbersCore.Clear();

				// Determine starting week number
				GregorianCalendar calendar = new GregorianCalendar();
				int startingWeekOfYear = calendar.GetWeekOfYear(firstVisibleDay, CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule, FirstDayOfWeek);
				// GetWeekOfYear can return 53 for the last days of a year, and this wraps any
				// value above 52 back into the low range: a starting week of 53 becomes 1. The
				// rule used for which week counts as first comes from the current culture, and the
				// first day of the week comes from FirstDayOfWeek, so week numbers can change with
				// either of them.
				if (startingWeekOfYear > 52) startingWeekOfYear %= 52;

				// Check if we are displaying 6 weeks
				int weekCount = 6;
				if (!this.NextMonthDaysVisible) {
					// When next-month days are hidden, the sixth week-number row is dropped if the
					// whole last row falls after the month's last day. For example, if the grid
					// starts on the 1st of a 30-day month, day 42 is 12 days past the month end,
					// which is 7 or more, so only 5 week numbers are added.
					if (firstVisibleDay.AddDays(42).Subtract(lastDate).Days >= 7)
						weekCount--;
				}

				// Add week numbers
				for (int index = 0; index < weekCount; index++)
					this.weekNumbersCore.Add(index == 0 ? startingWeekOfYear : calendar.GetWeekOfYear(firstVisibleDay.AddDays(index * 7), CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule, FirstDayOfWeek));

			}
			finally {
				this.weekNumbersCore.EndUpdate();
			}
		}

		/// <summary>
		/// Coeerces the value of the <see cref="MonthCalendar.MaxDate"/> property.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> that owns the property.</param>
		/// <param name="value">The value to coerce.</param>
		/// <returns>The coerced value.</returns>
		private static object CoerceMaxDatePropertyValue(DependencyObject obj, object value) {
			MonthCalendar monthCalendar = (MonthCalendar)obj;

			DateTime valueToInspect = DateTimeHelper.TruncateTime((DateTime)value);
			// MaxDate is truncated to a date and never allowed below MinDate. For example, a
			// MinDate of the 10th with a requested MaxDate of the 5th yields a MaxDate of the
			// 10th.
			return valueToInspect >= monthCalendar.MinDate ? valueToInspect : monthCalendar.MinDate;
		}

		/// <summary>
		/// Coeerces the value of the <see cref="MonthCalendar.MinDate"/> property.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> that owns the property.</param>
		/// <param name="value">The value to coerce.</param>
		/// <returns>The coerced value.</returns>
		private static object CoerceMinDatePropertyValue(DependencyObject obj, object value) {
			// MinDate keeps only the date part. Its relation to MaxDate is enforced by re-coercing
			// MaxDate in OnMinDatePropertyChanged.
			return DateTimeHelper.TruncateTime((DateTime)value);
		}

		/// <summary>
		/// Coeerces the value of the <see cref="MonthCalendar.SelectedDate"/> property.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> that owns the property.</param>
		/// <param name="value">The value to coerce.</param>
		/// <returns>The coerced value.</returns>
		private static object CoerceSelectedDatePropertyValue(DependencyObject obj, object value) {
			MonthCalendar monthCalendar = (MonthCalendar)obj;
			DateTime? newValue = (DateTime?)value;
			if (newValue != null)
				return monthCalendar.CoerceDateTimePropertyValue(newValue.Value);
			else
				return value;
		}

		/// <summary>
		/// Gets the day items presenter.
		/// </summary>
		/// <value>The day items presenter.</value>
		private ItemsControl DayItemsPresenter {
			// The template part is looked up anew on each access. It returns null before a
			// template is applied or if the part isn't an ItemsControl.
			get { return this.GetTemplateChild(DayItemsPresenterPartName) as ItemsControl; }
		}

		/// <summary>
		/// Gives focus to the selected date.
		/// </summary>
		internal void FocusSelectedDate() {
			if (this.SelectedDate != null) {
				// The grid must show the selected month before its presenter can be found. The
				// presenter may still be null if containers aren't generated yet, in which case
				// nothing is focused.
				this.EnsureSelectedDateVisible();
				DayItem dayItem = GetVisibleDayItem(this.SelectedDate.Value);
				if (dayItem != null) {
					DayItemPresenter presenter = this.GetVisibleDayItemPresenter(dayItem);
					if (presenter != null) presenter.Focus();
				}
			}
		}

		/// <summary>
		/// Returns the visible day item that represents the specified date.
		/// </summary>
		/// <param name="date">The date from which to return a visible day item.</param>
		/// <returns>A <see cref="DayItem"/> instance or null, if the date isn't visible.</returns>
		private DayItem GetVisibleDayItem(DateTime date) {
			// Determine visible day header position

			// Get visible month start date
			DateTime tempDate = DateTimeHelper.GetFirstDateTimeInMonth(this.DateTime);
			DateTime firstDateTime = tempDate;
			try {
				// Determine first day in the first visible week
				firstDateTime = tempDate.AddDays(-DateTimeHelper.GetDayOfWeekSlotIndex(firstDateTime, this.FirstDayOfWeek));
			}
			catch (ArgumentOutOfRangeException) {
				firstDateTime = DateTime.MinValue;
			}

			// The day offset from the first visible day is used directly as an index into the
			// 42-entry grid. For example, a date 10 days after the grid start maps to
			// visibleDays[10]. Dates before the grid or beyond its count return null, and so do
			// hidden adjacent-month cells, because they hold null.
			TimeSpan dateTimeSpan = date - firstDateTime;
			if ((dateTimeSpan.Days >= 0) && (dateTimeSpan.Days < this.visibleDays.Count))
				return this.visibleDays[dateTimeSpan.Days];
			else
				return null;
		}

		/// <summary>
		/// Returns the presenter for the specified visible day item.
		/// </summary>
		/// <param name="dayItem">The visible day item to retrieve for.</param>
		/// <returns>A <see cref="DayItemPresenter"/> or null, if undetermined.</returns>
		private DayItemPresenter GetVisibleDayItemPresenter(DayItem dayItem) {
			// We must first be bound in template
			if (this.DayItemsPresenter != null)
				return this.DayItemsPresenter.ItemContainerGenerator.ContainerFromItem(dayItem) as DayItemPresenter;
			return null;
		}

		/// <summary>
		/// Indicates if the date is between the minimum and maximum date.
		/// </summary>
		/// <param name="date">The date to inspect.</param>
		/// <returns>True if the date is between the minimum and maximum date; otherwise.</returns>
		private bool IsBetweenMinMax(DateTime date) {
			// The comparison is by whole days through GetDayDelta, so a time of day on the
			// inspected date doesn't exclude a date that falls on MinDate or MaxDate itself. Both
			// bounds are inclusive.
			if ((DateTimeHelper.GetDayDelta(this.MaxDate, date) < 0) || (DateTimeHelper.GetDayDelta(date, this.MinDate) < 0))
				return false;
			else
				return true;
		}

		/// <summary>
		/// Notifies the control that the selection changed.
		/// </summary>
		/// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>
		internal void NotifySelectionChanged(SelectionChangedEventArgs e) {
			// Selection changes raised while the grid is being rebuilt are ignored. See
			// isBindingVisibleDays in BindVisibleDays.
			if (this.isBindingVisibleDays)
				return;

			// Something is selected, so use that date
			if (e.AddedItems.Count > 0) {
				DateTime date = ((DayItem)e.AddedItems[0]).Date;
				// Only the day comes from the clicked item. The time of day is carried over from
				// the current SelectedDate, or taken from DateTime.Today (midnight) when nothing
				// is selected yet. So picking a new day keeps an existing time such as 14:30.
				DateTime dateTime = this.SelectedDate != null ? this.SelectedDate.Value : DateTime.Today;
				this.SelectedDate = new DateTime(date.Year, date.Month, date.Day, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
			}
			else
				SelectedDate = null;
		}

		/// <summary>
		/// Called when the value of the <see cref="FirstDayOfWeek"/> property has changed.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> that owns the property.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> instance that contains information about the property change.</param>
		private static void OnFirstDayOfWeekPropertyValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			MonthCalendar monthCalendar = (MonthCalendar)obj;
			// Both the headers and the grid depend on FirstDayOfWeek, so both are rebuilt.
			monthCalendar.Refresh();
		}

		/// <summary>
		/// Called when the command that navigates to a specific month can execute.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnGoToMonthCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				e.Handled = true;
				e.CanExecute = true;

				DateTime date = DateTime.Today;
				int deltaMonths = 0;
				if (e.Parameter != null) {
					// Three parameter forms are accepted: a DateTime, a string that parses as a
					// date, or an integer month offset from the current DateTime, such as "-1" for
					// the previous month. A null parameter means today. Any other value disables
					// the command.
					if (e.Parameter is DateTime)
						date = (DateTime)e.Parameter;
					else if (!DateTime.TryParse(e.Parameter.ToString(), out date)) {
						// Try months delta
						if (int.TryParse(e.Parameter.ToString(), out deltaMonths))
							date = monthCalendar.DateTime.AddMonths(deltaMonths);
						else
							e.CanExecute = false;
					}
				}

				// The target date must also lie within the MinDate/MaxDate range.
				if (!monthCalendar.IsBetweenMinMax(date))
					e.CanExecute = false;
			}
		}

		/// <summary>
		/// Called when the command that navigates to a specific month is executed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnGoToMonthExecuted(object sender, ExecutedRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				e.Handled = true;

				DateTime date = DateTime.Today;
				if (e.Parameter != null) {
					if (e.Parameter is DateTime)
						date = (DateTime)e.Parameter;
					else {
						if (!DateTime.TryParse(e.Parameter.ToString(), out date)) {
							// Try months delta
							int deltaMonths;
							// The accepted forms match OnGoToMonthCanExecute. An unparseable
							// parameter does nothing. The assigned date is still subject to
							// DateTime coercion.
							if (int.TryParse(e.Parameter.ToString(), out deltaMonths))
								date = monthCalendar.DateTime.AddMonths(deltaMonths);
							else
								return;
						}
					}
				}

				monthCalendar.DateTime = date;
			}
		}

		/// <summary>
		/// Called when the command that navigates to the next month can execute.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnGoToNextMonthCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				e.Handled = true;
				// Navigation is allowed only when the same day one month later is in range.
				// AddMonths clamps the day, so Jan 31 becomes Feb 28 or 29.
				e.CanExecute = monthCalendar.IsBetweenMinMax(monthCalendar.DateTime.AddMonths(1));
			}
		}

		/// <summary>
		/// Called when the command that navigates to the next month is executed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnGoToNextMonthExecuted(object sender, ExecutedRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				e.Handled = true;
				monthCalendar.DateTime = monthCalendar.DateTime.AddMonths(1);
			}
		}

		/// <summary>
		/// Called when the command that navigates to the next year can execute.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnGoToNextYearCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				e.Handled = true;
				// Same check a year ahead. AddYears turns Feb 29 into Feb 28 in a non-leap year.
				e.CanExecute = monthCalendar.IsBetweenMinMax(monthCalendar.DateTime.AddYears(1));
			}
		}

		/// <summary>
		/// Called when the command that navigates to the next year is executed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnGoToNextYearExecuted(object sender, ExecutedRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				e.Handled = true;
				monthCalendar.DateTime = monthCalendar.DateTime.AddYears(1);
			}
		}

		/// <summary>
		/// Called when the command that navigates to the previous month can execute.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnGoToPreviousMonthCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				e.Handled = true;
				e.CanExecute = monthCalendar.IsBetweenMinMax(monthCalendar.DateTime.AddMonths(-1));
			}
		}

		/// <summary>
		/// Called when the command that navigates to the previous month is executed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnGoToPreviousMonthExecuted(object sender, ExecutedRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				e.Handled = true;
				monthCalendar.DateTime = monthCalendar.DateTime.AddMonths(-1);
			}
		}

		/// <summary>
		/// Called when the command that navigates to the previous year can execute.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnGoToPreviousYearCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				e.Handled = true;
				e.CanExecute = monthCalendar.IsBetweenMinMax(monthCalendar.DateTime.AddYears(-1));
			}
		}

		/// <summary>
		/// Called when the command that navigates to the previous year is executed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnGoToPreviousYearExecuted(object sender, ExecutedRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				e.Handled = true;
				monthCalendar.DateTime = monthCalendar.DateTime.AddYears(-1);
			}
		}

		/// <summary>
		/// Handles the <see cref="ItemContainerGenerator.StatusChanged"/> event of the <see cref="DayItemsPresenter"/>.
		/// </summary>
		/// <param name="sender">The object that sent the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e) {
			if (this.dayItemsPresenter != null) {
				// Containers don't exist until the generator finishes. Reselecting here applies
				// the selection once the presenters for the new items are available.
				if (this.dayItemsPresenter.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated) {
					this.ReselectDate();
				}
			}
		}

		/// <summary>
		/// Called when the <see cref="UIElement.KeyDown"/> event occurs.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
		private static void OnKeyDownEvent(object sender, KeyEventArgs e) {
			Key key = e.Key;
			// When Alt is held, the actual key arrives in SystemKey. This maps it back so the key
			// switch sees the real key.
			if (key == Key.System) key = e.SystemKey;

			MonthCalendar control = (MonthCalendar)sender;

			switch (key) {
				//
				// Process Enter
				//
				case Key.Enter: {
					e.Handled = true;
					// Enter commits the current selection without changing it.
					control.RaiseEvent(new RoutedEventArgs(MonthCalendar.SelectedDateCommittedEvent, control));
					break;
				}
			}
		}

		/// <summary>
		/// Called when the value of the <see cref="MonthCalendar.MaxDate"/> property has changed.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> that owns the property.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> instance that contains information about the property change.</param>
		private static void OnMaxDatePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			MonthCalendar monthCalendar = (MonthCalendar)obj;

			// Capture current value
			DateTime currentDate = monthCalendar.DateTime;

			// Coerce the current date time value
			monthCalendar.CoerceValue(MonthCalendar.DateTimeProperty);

			// Rebind if the date time is unchanged or was coerced to the maximum date
			if ((monthCalendar.DateTime == currentDate) || (monthCalendar.DateTime == monthCalendar.MaxDate))
				monthCalendar.BindVisibleDays();
		}

		/// <summary>
		/// Called when the value of the <see cref="MonthCalendar.MinDate"/> property has changed.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> that owns the property.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> instance that contains information about the property change.</param>
		private static void OnMinDatePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			MonthCalendar monthCalendar = (MonthCalendar)obj;

			// Capture current value
			DateTime currentDate = monthCalendar.DateTime;

			// Coerce the max date time value because it must be bounded relative to the min date time
			monthCalendar.CoerceValue(MonthCalendar.MaxDateProperty);

			// Coerce the current date time value
			monthCalendar.CoerceValue(MonthCalendar.DateTimeProperty);

			// Rebind if the date time is unchanged or was coerced to the minimum date
			if ((monthCalendar.DateTime == currentDate) || (monthCalendar.DateTime == monthCalendar.MinDate))
				monthCalendar.BindVisibleDays();
		}

		/// <summary>
		/// Called when the <see cref="UIElement.MouseUp"/> event occurs.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
		private static void OnMouseUpEvent(object sender, MouseButtonEventArgs e) {
			if (e.Handled)
				return;

			MonthCalendar monthCalendar = (MonthCalendar)sender;

			// Only process the left button
			if (e.ChangedButton == MouseButton.Left) {
				// Make sure we're in a visible day
				DayItemPresenter dayItemPresenter = (DayItemPresenter)VisualTreeHelperExtended.GetAncestor(e.OriginalSource as DependencyObject, typeof(DayItemPresenter));
				if ((dayItemPresenter != null) && (dayItemPresenter.IsEnabled) && (monthCalendar != null)) {
					// Make sure this is the selected item
					DayItem dayItem = dayItemPresenter.Content as DayItem;
					DateTime selectedDate = (monthCalendar.SelectedDate != null ? monthCalendar.SelectedDate.Value : DateTime.MinValue);
					// A commit is raised only when the released cell is the day already selected,
					// with no selection meaning no match. Clicking a new day therefore selects it
					// first, and the mouse-up on that same day commits it.
					if ((dayItem != null) && (DateTimeHelper.GetDayDelta(dayItem.Date, selectedDate) == 0)) {
						// We can raise the committed event
						monthCalendar.RaiseEvent(new RoutedEventArgs(MonthCalendar.SelectedDateCommittedEvent, monthCalendar));
					}
				}
			}
		}

		/// <summary>
		/// Called when the value of the <see cref="MonthCalendar.NextMonthDaysVisible"/> property has changed.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> that owns the property.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> instance that contains information about the property change.</param>
		private static void OnNextMonthDaysVisiblePropertyValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			MonthCalendar monthCalendar = (MonthCalendar)obj;
			monthCalendar.BindVisibleDays();
		}

		/// <summary>
		/// Called when the value of the <see cref="MonthCalendar.PreviousMonthDaysVisible"/> property has changed.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> that owns the property.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> instance that contains information about the property change.</param>
		private static void OnPreviousMonthDaysVisiblePropertyValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			MonthCalendar monthCalendar = (MonthCalendar)obj;
			monthCalendar.BindVisibleDays();
		}

		/// <summary>
		/// Called when the command that selects a date can execute.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnSelectDateTimeCanExecute(object sender, CanExecuteRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				e.CanExecute = true;
				// A null parameter is allowed and clears the selection. A DateTime passes as is,
				// and any other value must parse as a date.
				if ((e.Parameter != null) && (!(e.Parameter is DateTime))) {
					DateTime date;
					if (!DateTime.TryParse(e.Parameter.ToString(), out date))
						e.CanExecute = false;
				}
			}
		}

		/// <summary>
		/// Called when the command that selects a date is executed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnSelectDateTimeExecuted(object sender, ExecutedRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				DateTime? date = null;
				if (e.Parameter != null) {
					if (e.Parameter is DateTime)
						date = (DateTime)e.Parameter;
					else {
						DateTime newDate;
						if (!DateTime.TryParse(e.Parameter.ToString(), out newDate))
							return;

						date = newDate;
					}
				}

				// The value is assigned and then committed in one step, so command users get both
				// SelectedDateChanged (if the value differs) and SelectedDateCommitted.
				monthCalendar.SelectedDate = date;
				monthCalendar.RaiseEvent(new RoutedEventArgs(MonthCalendar.SelectedDateCommittedEvent, monthCalendar));
			}
		}

		#region SelectedDateChangedEvent
		/// <summary>
		/// Called when the <see cref="MonthCalendar.SelectedDateChangedEvent"/> event occurs.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private static void OnSelectedDateChangedEvent(object sender, NullableDateTimePropertyChangedRoutedEventArgs e) {
			((MonthCalendar)sender).OnSelectedDateChanged(e);
		}
		#endregion

		#region SelectedDateCommittedEvent
		/// <summary>
		/// Called when the <see cref="MonthCalendar.SelectedDateCommittedEvent"/> event occurs.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private static void OnSelectedDateCommittedEvent(object sender, RoutedEventArgs e) {
			((MonthCalendar)sender).OnSelectedDateCommitted(e);
		}
		#endregion

		/// <summary>
		/// Called when the value of the <see cref="MonthCalendar.SelectedDate"/> property has changed.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> that owns the property.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> instance that contains information about the property change.</param>
		private static void OnSelectedDatePropertyValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			MonthCalendar monthCalendar = (MonthCalendar)obj;

			// Check for new date being in a different month
			DateTime? newValue = (DateTime?)e.NewValue;
			// When the new selection lies in another month, the control navigates there by moving
			// DateTime to the 1st of that month. The rebuild then reselects through
			// OnDateTimeChanged and BindVisibleDays. Mouse capture on the day presenter is
			// released so that a drag started in the old grid doesn't carry into the new one.
			if ((newValue != null) && (DateTimeHelper.GetMonthDelta(monthCalendar.DateTime, newValue.Value) != 0)) {
				monthCalendar.DateTime = DateTimeHelper.GetFirstDateTimeInMonth(newValue.Value);
				if (monthCalendar.dayItemsPresenter != null)
					monthCalendar.dayItemsPresenter.ReleaseMouseCapture();
			}
			else
				monthCalendar.ReselectDate();

			// Raise the change event
			NullableDateTimePropertyChangedRoutedEventArgs eventArgs = new NullableDateTimePropertyChangedRoutedEventArgs(MonthCalendar.SelectedDateChangedEvent, (DateTime?)e.OldValue, (DateTime?)e.NewValue);
			// The routed event is raised after navigation and reselection, so handlers see the
			// grid already showing the new date.
			monthCalendar.RaiseEvent(eventArgs);
		}

		/// <summary>
		/// Called when the command that selects today's date is executed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private static void OnSelectTodayExecuted(object sender, ExecutedRoutedEventArgs e) {
			MonthCalendar monthCalendar = sender as MonthCalendar;
			if (monthCalendar != null) {
				// Today is selected and committed even if it lies outside the range. The
				// SelectedDate coercion clamps it to MinDate or MaxDate.
				monthCalendar.SelectedDate = DateTime.Today;
				monthCalendar.RaiseEvent(new RoutedEventArgs(MonthCalendar.SelectedDateCommittedEvent, monthCalendar));
			}
		}

		/// <summary>
		/// Reselects the date for the selected item in the day collection.
		/// </summary>
		private void ReselectDate() {
			if (this.SelectedDate != null) {
				// Get index of first visible date
				DateTime date = DateTimeHelper.GetFirstDateTimeInMonth(this.DateTime);
				DateTime firstDateTime = date;
				try {
					firstDateTime = date.AddDays(-DateTimeHelper.GetDayOfWeekSlotIndex(firstDateTime, this.FirstDayOfWeek));
				}
				catch (ArgumentOutOfRangeException) {
					firstDateTime = DateTime.MinValue;
				}

				DateTime lastDateTime;
				try {
					// Near DateTime.MaxValue, adding 42 days throws, so the window's upper bound
					// falls back to MaxValue.
					lastDateTime = firstDateTime.AddDays(42);
				}
				catch (ArgumentOutOfRangeException) {
					lastDateTime = DateTime.MaxValue;
				}

				// See if we are in the correct month
				if ((this.SelectedDate.Value >= firstDateTime) && (this.SelectedDate.Value < lastDateTime) && (this.dayItemsPresenter != null)) {

					// Attempt to select that object, if it's present
					for (int index = this.dayItemsPresenter.Items.Count - 1; index >= 0; index--) {
						DayItemPresenter item = this.dayItemsPresenter.ItemContainerGenerator.ContainerFromIndex(index) as DayItemPresenter;
						if ((item != null) && (item.Content != null) && (DateTimeHelper.GetDayDelta(((DayItem)item.Content).Date, this.SelectedDate.Value) == 0)) {
							item.IsSelected = true;
							if (this.IsKeyboardFocusWithin)
								this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new DispatcherOperationCallback(delegate(object arg) { item.Focus(); return null; }), this);
							break;
						}
					}
				}
			}
			else {
				// Unselect any selected date
				if (this.dayItemsPresenter != null) {
					// With no selected date, every generated presenter is deselected so that none
					// keeps a stale highlight.
					for (int index = this.dayItemsPresenter.Items.Count - 1; index >= 0; index--) {
						DayItemPresenter item = this.dayItemsPresenter.ItemContainerGenerator.ContainerFromIndex(index) as DayItemPresenter;
						if ((item != null) && item.IsSelected)
							item.IsSelected = false;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the content of the ClearButton.
		/// </summary>
		/// <value>The content of the ClearButton.</value>
		/// <remarks>This property is set to "Clear" by default.</remarks>
		public object ClearButtonContent {
			get { return base.GetValue(ClearButtonContentProperty); }
			set { base.SetValue(ClearButtonContentProperty, value); }
		}

		/// <summary>
		/// Gets or sets the style applied to the ClearButton.
		/// </summary>
		/// <value>The ClearButton style.</value>
		/// <remarks>This property only has effect if the control template hosts a "PART_ClearButton" Button in it.</remarks>
		public Style ClearButtonStyle {
			get { return (Style)base.GetValue(ClearButtonStyleProperty); }
			set { base.SetValue(ClearButtonStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the "Clear" button should be visible.
		/// </summary>
		/// <value><c>true</c> if the "Clear" button is visible; otherwise, <c>false</c>.</value>
		/// <remarks>This property is <c>false</c> by default.</remarks>
		public bool ClearButtonVisible {
			get { return (bool)base.GetValue(ClearButtonVisibleProperty); }
			set { base.SetValue(ClearButtonVisibleProperty, value); }
		}

		/// <summary>
		/// Coerces the value of the <see cref="DateTimeControlBase.DateTime"/> property.
		/// </summary>
		/// <param name="value">The input value of the <see cref="DateTimeControlBase.DateTime"/> property.</param>
		/// <returns>The coerced value.</returns>
		protected override DateTime CoerceDateTimePropertyValue(DateTime value) {
			// Ensure that the date is within the MaxDate and MinDate
			if (value < this.MinDate)
				return this.MinDate;
			else if (value > this.MaxDate)
				return this.MaxDate;
			return value;
		}

		/// <summary>
		/// Gets or sets an optional style to use as an explicit style for day item presenters.
		/// </summary>
		/// <value>The style of a day item presenter.</value>
		/// <remarks>
		/// <para>Only one of the DayItemPresenterStyle or <see cref="DayItemPresenterStyleSelector"/> properties should be set by a user.</para>
		/// </remarks>
		public Style DayItemPresenterStyle {
			get { return (Style)base.GetValue(DayItemPresenterStyleProperty); }
			set { base.SetValue(DayItemPresenterStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets an optional <see cref="T:System.Windows.Controls.StyleSelector" /> to use as a style selector for day item presenters.
		/// </summary>
		/// <value>The style selector of a day item presenter.</value>
		/// <remarks>
		/// <para>Only one of the <see cref="DayItemPresenterStyle" /> or DayItemPresenterStyleSelector properties should be set by a user.</para>
		/// </remarks>
		public StyleSelector DayItemPresenterStyleSelector {
			get { return (StyleSelector)base.GetValue(DayItemPresenterStyleSelectorProperty); }
			set { base.SetValue(DayItemPresenterStyleSelectorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the style applied to the item presenters of day items.
		/// </summary>
		/// <value>The day item presenters style.</value>
		/// <remarks>This property only has effect if the control template hosts a "PART_DayItemsPresenter" <see cref="T:System.Windows.Controls.ItemsControl" /> in it.</remarks>
		public Style DayItemsPresenterStyle {
			get { return (Style)base.GetValue(DayItemsPresenterStyleProperty); }
			set { base.SetValue(DayItemsPresenterStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="DataTemplate"/> used to display individual day items.
		/// </summary>
		/// <value>The day item data template.</value>
		public DataTemplate DayItemTemplate {
			get { return (DataTemplate)base.GetValue(DayItemTemplateProperty); }
			set { base.SetValue(DayItemTemplateProperty, value); }
		}

		/// <summary>
		/// Gets the collection of day of week headers.
		/// </summary>
		/// <value>The day of week headers.</value>
		public ReadOnlyObservableCollection<DayOfWeekItem> DayOfWeekHeaders {
			get { return this.dayOfWeekHeaders; }
		}

		/// <summary>
		/// Gets or sets whether day of week headers are visible.
		/// </summary>
		/// <value>The day of week headers visible state.</value>
		/// <remarks>This property is <c>true</c> by default.</remarks>
		public bool DayOfWeekHeadersVisible {
			get { return (bool)base.GetValue(DayOfWeekHeadersVisibleProperty); }
			set { base.SetValue(DayOfWeekHeadersVisibleProperty, value); }
		}

		/// <summary>
		/// Gets or sets an optional style to use as an explicit style for day of week item presenters.
		/// </summary>
		/// <value>The style of a day of week item presenter.</value>
		/// <remarks>
		/// <para>Only one of the DayOfWeekItemPresenterStyle or <see cref="DayOfWeekItemPresenterStyleSelector"/> properties should be set by a user.</para>
		/// </remarks>
		public Style DayOfWeekItemPresenterStyle {
			get { return (Style)base.GetValue(DayOfWeekItemPresenterStyleProperty); }
			set { base.SetValue(DayOfWeekItemPresenterStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets an optional <see cref="T:System.Windows.Controls.StyleSelector" /> to use as a style selector for day of week item presenters.
		/// </summary>
		/// <value>The style selector of a day of week item presenter.</value>
		/// <remarks>
		/// <para>Only one of the <see cref="DayOfWeekItemPresenterStyle" /> or DayOfWeekItemPresenterStyleSelector properties should be set by a user.</para>
		/// </remarks>
		public StyleSelector DayOfWeekItemPresenterStyleSelector {
			get { return (StyleSelector)base.GetValue(DayOfWeekItemPresenterStyleSelectorProperty); }
			set { base.SetValue(DayOfWeekItemPresenterStyleSelectorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="DataTemplate"/> used to display individual day of week items.
		/// </summary>
		/// <value>The day of week item data template.</value>
		public DataTemplate DayOfWeekItemTemplate {
			get { return (DataTemplate)base.GetValue(DayOfWeekItemTemplateProperty); }
			set { base.SetValue(DayOfWeekItemTemplateProperty, value); }
		}

		/// <summary>
		/// Ensures that the month for the <see cref="SelectedDate"/> value is displayed.
		/// </summary>
		/// <remarks>This code has no effect when <c>SelectedDate</c> is null or the same month is already visible.</remarks>
		public void EnsureSelectedDateVisible() {
			if (this.SelectedDate != null) {
				// The control switches to the 1st of the selected month, not the selected day
				// itself, matching OnSelectedDatePropertyValueChanged.
				if (DateTimeHelper.GetMonthDelta(this.DateTime, this.SelectedDate.Value) != 0)
					this.DateTime = DateTimeHelper.GetFirstDateTimeInMonth(this.SelectedDate.Value);
			}
		}

		/// <summary>
		/// Gets or sets the first day of the week.
		/// </summary>
		/// <value>The first day of the week.</value>
		public DayOfWeek FirstDayOfWeek {
			get { return (DayOfWeek)base.GetValue(FirstDayOfWeekProperty); }
			set { base.SetValue(FirstDayOfWeekProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether <see cref="SelectedDate"/> is today.
		/// </summary>
		/// <value><c>true</c> if the <c>SelectedDate</c> is today; otherwise, <c>false</c>.</value>
		public bool IsSelectedDateToday {
			get { return ((this.SelectedDate != null) && (DateTimeHelper.GetDayDelta(this.SelectedDate.Value, DateTime.Today) == 0)); }
		}

		/// <summary>
		/// Gets or sets the end date.
		/// </summary>
		/// <value>The maximum date.</value>
		public DateTime MaxDate {
			get { return (DateTime)base.GetValue(MaxDateProperty); }
			set { base.SetValue(MaxDateProperty, value); }
		}

		/// <summary>
		/// Gets or sets the start date.
		/// </summary>
		/// <value>The minimum date.</value>
		public DateTime MinDate {
			get { return (DateTime)base.GetValue(MinDateProperty); }
			set { base.SetValue(MinDateProperty, value); }
		}

		/// <summary>
		/// Gets or sets the style applied to the NextMonthButton.
		/// </summary>
		/// <value>The NextMonthButton style.</value>
		/// <remarks>This property only has effect if the control template hosts a "PART_NextMonthButton" Button in it.</remarks>
		public Style NextMonthButtonStyle {
			get { return (Style)base.GetValue(NextMonthButtonStyleProperty); }
			set { base.SetValue(NextMonthButtonStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether days for the next month are displayed.
		/// </summary>
		/// <value>The next month days visible state.</value>
		/// <remarks>This property is <c>true</c> by default.</remarks>
		public bool NextMonthDaysVisible {
			get { return (bool)base.GetValue(NextMonthDaysVisibleProperty); }
			set { base.SetValue(NextMonthDaysVisibleProperty, value); }
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="FrameworkElement.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			// The handler is detached from the previous template's presenter before the reference
			// is replaced, so a re-templated control doesn't keep receiving events from the old
			// presenter or keep it alive.
			if (this.dayItemsPresenter != null)
				this.dayItemsPresenter.ItemContainerGenerator.StatusChanged -= new EventHandler(OnItemContainerGeneratorStatusChanged);

			// Hook general events
			this.dayItemsPresenter = this.DayItemsPresenter;
			if (this.dayItemsPresenter != null) {
				this.dayItemsPresenter.ItemContainerGenerator.StatusChanged += new EventHandler(this.OnItemContainerGeneratorStatusChanged);
			}
		}

		/// <summary>
		/// Called when the <see cref="DateTimeControlBase.DateTime"/> property changes.
		/// </summary>
		/// <param name="e">A <see cref="DateTimePropertyChangedRoutedEventArgs"/> containing information about the change.</param>
		protected override void OnDateTimeChanged(DateTimePropertyChangedRoutedEventArgs e) {
			base.OnDateTimeChanged(e);
			// The grid is rebuilt only when the month changes. Moves within the same month leave
			// the existing items in place.
			if (DateTimeHelper.GetMonthDelta(e.OldValue, e.NewValue) != 0) {
				// Rebuild the visible days for the new month
				this.BindVisibleDays();
			}
		}

		/// <summary>
		/// Called before the <see cref="UIElement.PreviewKeyDown"/> event occurs.
		/// </summary>
		/// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
		protected override void OnPreviewKeyDown(KeyEventArgs e) {
			base.OnPreviewKeyDown(e);

			switch (e.Key) {
				//
				// Select the last date in the control
				//
				case Key.End: {
					e.Handled = true;

					// End selects the last day of the displayed month, truncated to midnight and
					// clamped to MaxDate. Home selects the 1st, clamped to MinDate.
					DateTime lastDateTime = DateTimeHelper.TruncateTime(DateTimeHelper.GetLastDateTimeInMonth(this.DateTime));
					if (lastDateTime > this.MaxDate)
						lastDateTime = this.MaxDate;

					this.SelectedDate = lastDateTime;

					break;
				}

				//
				// Select the first date in the control
				//
				case Key.Home: {
					e.Handled = true;

					DateTime firstDateTime = DateTimeHelper.GetFirstDateTimeInMonth(this.DateTime);
					if (firstDateTime < this.MinDate)
						firstDateTime = this.MinDate;
					this.SelectedDate = firstDateTime;

					break;
				}

				//
				// Navigate to the next month
				//
				case Key.Next: {
					e.Handled = true;
					// Page Down and Page Up go through the commands so the CanExecute range check
					// applies. The key is marked handled even when navigation isn't allowed.
					if (CalendarCommands.GoToNextMonth.CanExecute(null, this))
						CalendarCommands.GoToNextMonth.Execute(null, this);

					break;
				}

				//
				// Navigate to the previous month
				//
				case Key.Prior: {
					e.Handled = true;
					if (CalendarCommands.GoToPreviousMonth.CanExecute(null, this))
						CalendarCommands.GoToPreviousMonth.Execute(null, this);

					break;
				}
			}
		}

		/// <summary>
		/// Called before the <see cref="E:System.Windows.UIElement.MouseWheelEvent"/> routed event occurs.
		/// </summary>
		/// <param name="e">The <see cref="T:System.Windows.Input.MouseWheelEventArgs"/> that contains the event data.</param>
		protected override void OnPreviewMouseWheel(MouseWheelEventArgs e) {
			base.OnPreviewMouseWheel(e);

			if (!e.Handled) {
				// Wheel down goes to the previous month and wheel up to the next, each only if the
				// command can execute. A zero delta does nothing.
				if (e.Delta < 0) {
					if (CalendarCommands.GoToPreviousMonth.CanExecute(null, this)) CalendarCommands.GoToPreviousMonth.Execute(null, this);
				}
				else if (e.Delta > 0) {
					if (CalendarCommands.GoToNextMonth.CanExecute(null, this)) CalendarCommands.GoToNextMonth.Execute(null, this);
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="SelectedDateChanged"/> routed event.
		/// </summary>
		/// <param name="e">A <see cref="NullableDateTimePropertyChangedRoutedEventArgs"/> containing information about the change.</param>
		protected virtual void OnSelectedDateChanged(NullableDateTimePropertyChangedRoutedEventArgs e) {
		}

		/// <summary>
		/// Raises the <see cref="SelectedDateCommitted"/> routed event.
		/// </summary>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnSelectedDateCommitted(RoutedEventArgs e) {
		}

		/// <summary>
		/// Gets or sets the style applied to the PreviousMonthButton.
		/// </summary>
		/// <value>The PreviousMonthButton style.</value>
		/// <remarks>This property only has effect if the control template hosts a "PART_PreviousMonthButton" Button in it.</remarks>
		public Style PreviousMonthButtonStyle {
			get { return (Style)base.GetValue(PreviousMonthButtonStyleProperty); }
			set { base.SetValue(PreviousMonthButtonStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether days for the previous month are displayed.
		/// </summary>
		/// <value>The previous month days visible state.</value>
		/// <remarks>This property is <c>true</c> by default.</remarks>
		public bool PreviousMonthDaysVisible {
			get { return (bool)base.GetValue(PreviousMonthDaysVisibleProperty); }
			set { base.SetValue(PreviousMonthDaysVisibleProperty, value); }
		}

		/// <summary>
		/// Refreshes all values of the control.
		/// </summary>
		public void Refresh() {
			// Bind day of week headers
			this.BindDayOfWeekHeaders();

			// Bind visible days and the time
			this.BindVisibleDays();
		}

		/// <summary>
		/// Gets or sets the selected date.
		/// </summary>
		/// <value>The selected date.</value>
		public DateTime? SelectedDate {
			get { return (DateTime?)base.GetValue(SelectedDateProperty); }
			set { base.SetValue(SelectedDateProperty, value); }
		}

		/// <summary>
		/// Gets or sets an optional style to use as an explicit style for the title presenter.
		/// </summary>
		/// <value>The style of the title presenter.</value>
		public Style TitleStyle {
			get { return (Style)base.GetValue(TitleStyleProperty); }
			set { base.SetValue(TitleStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the title displaying the month and year is visible.
		/// </summary>
		/// <value>The title visible state.</value>
		/// <remarks>This property is <c>true</c> by default.</remarks>
		public bool TitleVisible {
			get { return (bool)base.GetValue(TitleVisibleProperty); }
			set { base.SetValue(TitleVisibleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the content of the TodayButton.
		/// </summary>
		/// <value>The content of the TodayButton.</value>
		/// <remarks>This property is set to "Today" by default.</remarks>
		public object TodayButtonContent {
			get { return base.GetValue(DateTimePicker.TodayButtonContentProperty); }
			set { base.SetValue(DateTimePicker.TodayButtonContentProperty, value); }
		}

		/// <summary>
		/// Gets or sets the style applied to the TodayButton.
		/// </summary>
		/// <value>The TodayButton style.</value>
		/// <remarks>This property only has effect if the control template hosts a "PART_TodayButton" Button in it.</remarks>
		public Style TodayButtonStyle {
			get { return (Style)base.GetValue(TodayButtonStyleProperty); }
			set { base.SetValue(TodayButtonStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the "Today" button is visible.
		/// </summary>
		/// <value>The visible state of the "Today" button.</value>
		/// <remarks>This property is <c>false</c> by default.</remarks>
		public bool TodayButtonVisible {
			get { return (bool)base.GetValue(TodayButtonVisibleProperty); }
			set { base.SetValue(TodayButtonVisibleProperty, value); }
		}

		/// <summary>
		/// Gets the collection of visible days.
		/// </summary>
		/// <value>The visible days.</value>
		public ReadOnlyObservableCollection<DayItem> VisibleDays {
			get { return this.visibleDays; }
		}

		/// <summary>
		/// Gets or sets an optional style to use as an explicit style for week number presenters.
		/// </summary>
		/// <value>The style of a week number presenter.</value>
		/// <remarks>
		/// <para>Only one of the <see cref="WeekNumberPresenterStyle"/> or <see cref="WeekNumberPresenterStyleSelector"/> properties should be set by a user.</para>
		/// </remarks>
		public Style WeekNumberPresenterStyle {
			get { return (Style)base.GetValue(WeekNumberPresenterStyleProperty); }
			set { base.SetValue(WeekNumberPresenterStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets an optional <see cref="StyleSelector"/> to use as a style selector for week number presenters.
		/// </summary>
		/// <value>The style selector of a week number presenter.</value>
		/// <remarks>
		/// <para>Only one of the <see cref="WeekNumberPresenterStyle"/> or WeekNumberPresenterStyleSelector properties should be set by a user.</para>
		/// </remarks>
		public StyleSelector WeekNumberPresenterStyleSelector {
			get { return (StyleSelector)base.GetValue(WeekNumberPresenterStyleSelectorProperty); }
			set { base.SetValue(WeekNumberPresenterStyleSelectorProperty, value); }
		}

		/// <summary>
		/// Gets the collection of visible week numbers.
		/// </summary>
		/// <value>The week numbers.</value>
		public ReadOnlyObservableCollection<int> WeekNumbers {
			get { return this.weekNumbers; }
		}

		/// <summary>
		/// Gets or sets whether week numbers are visible.
		/// </summary>
		/// <value>The week numbers visible state.</value>
		/// <remarks>This property is <c>false</c> by default.</remarks>
		public bool WeekNumbersVisible {
			get { return (bool)base.GetValue(WeekNumbersVisibleProperty); }
			set { base.SetValue(WeekNumbersVisibleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="DataTemplate"/> used to display individual week number values.
		/// </summary>
		/// <value>The week number data template.</value>
		public DataTemplate WeekNumberTemplate {
			get { return (DataTemplate)base.GetValue(WeekNumberTemplateProperty); }
			set { base.SetValue(WeekNumberTemplateProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the year can be selected.
		/// </summary>
		/// <value><c>true</c> if the user can select a year; otherwise <c>false</c>.</value>
		/// <remarks>This property is <c>false</c> by default and is inherited by child elements.</remarks>
		public bool YearSelectionEnabled {
			get { return (bool)base.GetValue(YearSelectionEnabledProperty); }
			set { base.SetValue(YearSelectionEnabledProperty, value); }
		}
	}
}
