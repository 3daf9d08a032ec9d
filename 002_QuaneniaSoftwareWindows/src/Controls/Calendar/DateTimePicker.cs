using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace QuaneniaSoftware.Windows.Controls.Calendar
{
	/// <summary>
	/// Represents a control that lets a user pick date/time values.
	/// </summary>
	[StyleTypedProperty(Property="MonthCalendarStyle", StyleTargetType=typeof(MonthCalendar))]
	[TemplatePart(Name=EditableTextBoxPartName, Type=typeof(TextBox))]
	[TemplatePart(Name=MonthCalendarPartName, Type=typeof(MonthCalendar))]
	public class DateTimePicker : ValueEditBox<DateTime?>
	{
		/// <summary>
		/// The control template must name its parts with these exact strings. A part that is
		/// missing leaves the matching field null, and every use of it checks for null first.
		/// </summary>
		private const string EditableTextBoxPartName = "PART_EditableTextBox";
		private const string MonthCalendarPartName = "PART_MonthCalendar";

		/// <summary>
		/// These fields cache the template parts so handlers can be detached when a new template is
		/// applied.
		/// </summary>
		private TextBox		editableTextBox;
		private MonthCalendar	monthCalendar;

// Routed Events & Standard CLR Events //////////////////////////////////////////////////////////

		/// <summary>
		/// Identifies the <see cref="InvalidText"/> routed event.
		/// </summary>
		public static readonly RoutedEvent							InvalidTextEvent = EventManager.RegisterRoutedEvent("InvalidText", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DateTimePicker));

		/// <summary>
		/// Occurs after an invalid date/time string is entered into an editable <see cref="DateTimePicker"/>.
		/// </summary>
		[System.ComponentModel.Description("Occurs after an invalid date/time string is entered into an editable DateTimePicker.")]
		public event RoutedEventHandler								InvalidText { add { AddHandler(InvalidTextEvent, value); } remove { RemoveHandler(InvalidTextEvent, value); } }

// Dependency Properties ////////////////////////////////////////////////////////////////////////

		private static readonly DependencyPropertyKey				TextPropertyKey = DependencyProperty.RegisterReadOnly("Text", typeof(string), typeof(DateTimePicker), new FrameworkPropertyMetadata(string.Empty));

		/// <summary>
		/// Identifies the <see cref="ClearButtonContent"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					ClearButtonContentProperty = MonthCalendar.ClearButtonContentProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="ClearButtonStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					ClearButtonStyleProperty = MonthCalendar.ClearButtonStyleProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="ClearButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					ClearButtonVisibleProperty = MonthCalendar.ClearButtonVisibleProperty.AddOwner(typeof(DateTimePicker));
		
		/// <summary>
		/// Identifies the <see cref="DayItemPresenterStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					DayItemPresenterStyleProperty = MonthCalendar.DayItemPresenterStyleProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="DayItemPresenterStyleSelector"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					DayItemPresenterStyleSelectorProperty = MonthCalendar.DayItemPresenterStyleSelectorProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="DayItemsPresenterStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					DayItemsPresenterStyleProperty = MonthCalendar.DayItemsPresenterStyleProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="DayItemTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					DayItemTemplateProperty = MonthCalendar.DayItemTemplateProperty.AddOwner(typeof(DateTimePicker));
		
		/// <summary>
		/// Identifies the <see cref="DayOfWeekHeadersVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					DayOfWeekHeadersVisibleProperty = MonthCalendar.DayOfWeekHeadersVisibleProperty.AddOwner(typeof(DateTimePicker));
		
		/// <summary>
		/// Identifies the <see cref="DayOfWeekItemPresenterStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					DayOfWeekItemPresenterStyleProperty = MonthCalendar.DayOfWeekItemPresenterStyleProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="DayOfWeekItemPresenterStyleSelector"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					DayOfWeekItemPresenterStyleSelectorProperty = MonthCalendar.DayOfWeekItemPresenterStyleSelectorProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="DayOfWeekItemTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					DayOfWeekItemTemplateProperty = MonthCalendar.DayOfWeekItemTemplateProperty.AddOwner(typeof(DateTimePicker));
		
		/// <summary>
		/// Identifies the <see cref="FirstDayOfWeek"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					FirstDayOfWeekProperty = MonthCalendar.FirstDayOfWeekProperty.AddOwner(typeof(DateTimePicker));
		
		/// <summary>
		/// Identifies the <see cref="Maximum"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					MaximumProperty = DependencyProperty.Register("Maximum", typeof(DateTime), typeof(DateTimePicker), new FrameworkPropertyMetadata(DateTimeHelper.DefaultMaxDateTime, new PropertyChangedCallback(OnMaximumPropertyChanged), new CoerceValueCallback(CoerceMaximumPropertyValue)));
		
		/// <summary>
		/// Identifies the <see cref="Minimum"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					MinimumProperty = DependencyProperty.Register("Minimum", typeof(DateTime), typeof(DateTimePicker), new FrameworkPropertyMetadata(DateTimeHelper.DefaultMinDateTime, new PropertyChangedCallback(OnMinimumPropertyChanged)));

		/// <summary>
		/// Identifies the <see cref="MonthCalendarStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					MonthCalendarStyleProperty = DependencyProperty.Register("MonthCalendarStyle", typeof(Style), typeof(DateTimePicker), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="NextMonthButtonStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					NextMonthButtonStyleProperty = MonthCalendar.NextMonthButtonStyleProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="PreviousMonthButtonStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					PreviousMonthButtonStyleProperty = MonthCalendar.PreviousMonthButtonStyleProperty.AddOwner(typeof(DateTimePicker));
		
		/// <summary>
		/// Identifies the <see cref="Text"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					TextProperty = TextPropertyKey.DependencyProperty;
				
		/// <summary>
		/// Identifies the <see cref="TitleStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					TitleStyleProperty = MonthCalendar.TitleStyleProperty.AddOwner(typeof(DateTimePicker));
		
		/// <summary>
		/// Identifies the <see cref="TitleVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					TitleVisibleProperty = MonthCalendar.TitleVisibleProperty.AddOwner(typeof(DateTimePicker));
		
		/// <summary>
		/// Identifies the <see cref="TodayButtonContent"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					TodayButtonContentProperty = MonthCalendar.TodayButtonContentProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="TodayButtonStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					TodayButtonStyleProperty = MonthCalendar.TodayButtonStyleProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="TodayButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					TodayButtonVisibleProperty = MonthCalendar.TodayButtonVisibleProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="WeekNumberPresenterStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					WeekNumberPresenterStyleProperty = MonthCalendar.WeekNumberPresenterStyleProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="WeekNumberPresenterStyleSelector"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					WeekNumberPresenterStyleSelectorProperty = MonthCalendar.WeekNumberPresenterStyleSelectorProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="WeekNumbersVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					WeekNumbersVisibleProperty = MonthCalendar.WeekNumbersVisibleProperty.AddOwner(typeof(DateTimePicker));
		
		/// <summary>
		/// Identifies the <see cref="WeekNumberTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					WeekNumberTemplateProperty = MonthCalendar.WeekNumberTemplateProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Identifies the <see cref="YearSelectionEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty					YearSelectionEnabledProperty = MonthCalendar.YearSelectionEnabledProperty.AddOwner(typeof(DateTimePicker));

		/// <summary>
		/// Handles when the <see cref="Maximum"/> property value is coerced.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> whose property value has been coerced.</param>
		/// <param name="value">The new property value.</param>
		private static object CoerceMaximumPropertyValue(DependencyObject obj, object value) {
			DateTimePicker dateTimePicker = (DateTimePicker)obj;
			DateTime dateTimePickerValue = (DateTime)value;

			// This keeps Maximum from ever falling below Minimum. For example, with Minimum at 10
			// Mar, setting Maximum to 1 Mar stores 10 Mar instead.
			return (dateTimePickerValue >= dateTimePicker.Minimum ? dateTimePickerValue : dateTimePicker.Minimum);
		}

// Standard Constructors and Finalizers /////////////////////////////////////////////////////////

		/// <summary>
		/// Initializes the type.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static DateTimePicker() {
			// When no converter is set elsewhere, values are turned to text and back with this
			// converter.
			ValueConverterProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(new DateTimeToStringConverter(), new PropertyChangedCallback(OnValueConverterPropertyValueChanged)));
			// The default pattern shows only the date part, so a time of day in Value is not shown
			// in the text box.
			ValueConverterParameterProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(DateTimeToStringPattern.ShortDate, new PropertyChangedCallback(OnValueConverterParameterPropertyValueChanged)));

			// The default style is looked up by this type, so the theme must supply a style keyed
			// to DateTimePicker.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(typeof(DateTimePicker)));
			// Arrow keys must not move focus out of the control. Alt+Up and Alt+Down are used to
			// toggle the drop-down.
			KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(KeyboardNavigationMode.None));

			// The last argument, true, makes this handler run even when the event was already
			// marked handled. That keeps the context-menu flag correct in every case.
			EventManager.RegisterClassHandler(typeof(DateTimePicker), ContextMenuService.ContextMenuOpeningEvent, new ContextMenuEventHandler(OnContextMenuOpeningEvent), true);
			EventManager.RegisterClassHandler(typeof(DateTimePicker), ContextMenuService.ContextMenuClosingEvent, new ContextMenuEventHandler(OnContextMenuClosingEvent), true);

			// This routes the InvalidText event to the virtual OnInvalidText so derived classes
			// can react without adding a handler.
			EventManager.RegisterClassHandler(typeof(DateTimePicker), InvalidTextEvent, new RoutedEventHandler(OnInvalidTextEvent));

			EventManager.RegisterClassHandler(typeof(DateTimePicker), Keyboard.KeyDownEvent, new KeyEventHandler(OnKeyDownEvent));

			// A date committed in the drop-down calendar bubbles up to this control, which copies
			// it into Value.
			EventManager.RegisterClassHandler(typeof(DateTimePicker), MonthCalendar.SelectedDateCommittedEvent, new RoutedEventHandler(OnMonthCalendarSelectedDateCommittedEvent));
		}

		/// <summary>
		/// Initializes a new instance of the type.
		/// </summary>
		public DateTimePicker() : base() {
		}

// Constants, Enums, and Flags //////////////////////////////////////////////////////////////////

		[Flags]
		private enum Flags {
			/// <summary>
			/// Each flag is a separate bit, so the flags can be set and cleared independently.
			/// </summary>
			IsContextMenuOpen = 1,
			/// <summary>
			/// This flag is set while ConvertFromTextToValue assigns Value. It stops OnValueChanged
			/// from rewriting the text and closing the drop-down in the middle of that assignment.
			/// </summary>
			IsConvertingTextToValue = 2,
			/// <summary>
			/// This flag is set by any edit in the text box. It tells the lost-focus handler that
			/// typed text still needs to be parsed.
			/// </summary>
			IsTextBoxTextChanged = 4,
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
		private class FlagManager {

			private DateTimePicker.Flags	flags;

			/// <summary>
			/// Gets the value for the specified flag.
			/// </summary>
			/// <param name="flag">The flag that should be retrieved.</param>
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId="1#")]
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId="0#")]
			internal bool GetFlag(DateTimePicker.Flags flag) {
				// This returns true only if every bit in the given flag is set. Passing a
				// combination therefore tests all of them.
				return (flags & flag) == flag;
			}
			
			/// <summary>
			/// Sets the value for the specified flag.
			/// </summary>
			/// <param name="flag">The flag that should be set.</param>
			/// <param name="set">True to set the flag; otherwise false.</param>
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId="1#")]
			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId="0#")]
			internal void SetFlag(DateTimePicker.Flags flag, bool set) {
				if (set) flags |= flag;
				else flags &= ~flag;
			}

		}

// Instance Fields //////////////////////////////////////////////////////////////////////////////

		private DateTimePicker.FlagManager			flags = new DateTimePicker.FlagManager();

// Instance Properties //////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Gets or sets the content of the clear button.
		/// </summary>
		public object ClearButtonContent { get { return GetValue(ClearButtonContentProperty); } set { SetValue(ClearButtonContentProperty, value); } }

		/// <summary>
		/// Gets or sets the <see cref="Style"/> for the clear button.
		/// </summary>
		public Style ClearButtonStyle { get { return (Style)GetValue(ClearButtonStyleProperty); } set { SetValue(ClearButtonStyleProperty, value); } }

		/// <summary>
		/// Gets or sets whether the clear button is visible.
		/// </summary>
		public bool ClearButtonVisible { get { return (bool)GetValue(ClearButtonVisibleProperty); } set { SetValue(ClearButtonVisibleProperty, value); } }

		/// <summary>
		/// When implemented in a derived class, coerces the 
		/// <see cref="ValueEditBox{T}.Value"/> property value.
		/// </summary>
		/// <param name="value">The new <see cref="ValueEditBox{T}.Value"/> property 
		/// value that requires coercion.</param>
		/// <returns>The coerced <see cref="ValueEditBox{T}.Value"/> property value.</returns>
		protected override DateTime? CoerceValuePropertyValue(DateTime? value) {
			// A null Value means no date. It is kept as null and is never clamped.
			if (value == null)
				return value;
			else if (value.Value < this.Minimum)
				return new DateTime?(this.Minimum);
			else if (value.Value > this.Maximum)
				return new DateTime?(this.Maximum);
			return value;
		}

		/// <summary>
		/// Gets or sets the style for the day item presenters that are part of the 
		/// <see cref="MonthCalendar.MonthView"/>.
		/// </summary>
		public Style DayItemPresenterStyle { get { return (Style)GetValue(DayItemPresenterStyleProperty); } set { SetValue(DayItemPresenterStyleProperty, value); } }
		
		/// <summary>
		/// Gets or sets the style selector for the day item presenters that are part 
		/// of the <see cref="MonthCalendar.MonthView"/>.
		/// </summary>
		public StyleSelector DayItemPresenterStyleSelector { get { return (StyleSelector)GetValue(DayItemPresenterStyleSelectorProperty); } set { SetValue(DayItemPresenterStyleSelectorProperty, value); } }

		/// <summary>
		/// Gets or sets the style for the item presenters that are part of the 
		/// <see cref="MonthCalendar.YearView"/>.
		/// </summary>
		public Style DayItemsPresenterStyle { get { return (Style)GetValue(DayItemsPresenterStyleProperty); } set { SetValue(DayItemsPresenterStyleProperty, value); } }

		/// <summary>
		/// Gets or sets the template used to display the calendar days.
		/// </summary>
		public DataTemplate DayItemTemplate { get { return (DataTemplate)GetValue(DayItemTemplateProperty); } set { SetValue(DayItemTemplateProperty, value); } }
		
		/// <summary>
		/// Gets or sets whether the day-of-week headers are to be displayed.
		/// </summary>
		public bool DayOfWeekHeadersVisible { get { return (bool)GetValue(DayOfWeekHeadersVisibleProperty); } set { SetValue(DayOfWeekHeadersVisibleProperty, value); } }
		
		/// <summary>
		/// Gets or sets the style for the day-of-week item presenters that are part 
		/// of the <see cref="MonthCalendar.MonthView"/>.
		/// </summary>
		public Style DayOfWeekItemPresenterStyle { get { return (Style)GetValue(DayOfWeekItemPresenterStyleProperty); } set { SetValue(DayOfWeekItemPresenterStyleProperty, value); } }

		/// <summary>
		/// Gets or sets the style selector for the day-of-week item presenters that 
		/// are part of the <see cref="MonthCalendar.MonthView"/>.
		/// </summary>
		public StyleSelector DayOfWeekItemPresenterStyleSelector { get { return (StyleSelector)GetValue(DayOfWeekItemPresenterStyleSelectorProperty); } set { SetValue(DayOfWeekItemPresenterStyleSelectorProperty, value); } }
		
		/// <summary>
		/// Gets or sets the template used to display the calendar day-of-week headers.
		/// </summary>
		public DataTemplate DayOfWeekItemTemplate { get { return (DataTemplate)GetValue(DayOfWeekItemTemplateProperty); } set { SetValue(DayOfWeekItemTemplateProperty, value); } }
		
		/// <summary>
		/// Gets or sets the first day of the week.
		/// </summary>
		public DayOfWeek FirstDayOfWeek { get { return (DayOfWeek)GetValue(FirstDayOfWeekProperty); } set { SetValue(FirstDayOfWeekProperty, value); } }

		/// <summary>
		/// Gets whether the <see cref="ValueEditBox{T}.Value"/> is today's date.
		/// </summary>
		public bool IsValueToday { get { return ((Value != null) && (DateTimeHelper.GetDayDelta(Value.Value, DateTime.Today) == 0)); } }
		
		/// <summary>
		/// Gets or sets the maximum value allowed.
		/// </summary>
		public DateTime Maximum { get { return (DateTime)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
		
		/// <summary>
		/// Gets or sets the minimum value allowed.
		/// </summary>
		public DateTime Minimum { get { return (DateTime)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
		
		/// <summary>
		/// Gets or sets the style for the month calendar that is part of the drop-down 
		/// portion of the <see cref="DateTimePicker"/>.
		/// </summary>
		public Style MonthCalendarStyle { get { return (Style)GetValue(MonthCalendarStyleProperty); } set { SetValue(MonthCalendarStyleProperty, value); } }

		/// <summary>
		/// Gets or sets the style for the next-month buttons.
		/// </summary>
		public Style NextMonthButtonStyle { get { return (Style)GetValue(NextMonthButtonStyleProperty); } set { SetValue(NextMonthButtonStyleProperty, value); } }

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application 
		/// code or internal processes (such as a rebuilding layout pass) call 
		/// <see cref="Control.ApplyTemplate"/>. In simplest terms, this means 
		/// the method is called just before a UI element displays in an 
		/// application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			// Detach from the old text box before a new template is applied. Otherwise a text box
			// reused across templates would get its handlers twice.
			if (this.editableTextBox != null) {
				this.editableTextBox.GotFocus -= new RoutedEventHandler(OnEditableTextBoxGotFocus);
				this.editableTextBox.LostFocus -= new RoutedEventHandler(OnEditableTextBoxLostFocus);
				this.editableTextBox.TextChanged -= new TextChangedEventHandler(OnEditableTextBoxTextChanged);
			}

			this.editableTextBox = this.EditableTextBox;

			if (this.editableTextBox != null) {
				this.editableTextBox.GotFocus += new RoutedEventHandler(OnEditableTextBoxGotFocus);
				this.editableTextBox.LostFocus += new RoutedEventHandler(OnEditableTextBoxLostFocus);
				this.editableTextBox.TextChanged += new TextChangedEventHandler(OnEditableTextBoxTextChanged);

				// The new text box starts out showing the current Value.
				ConvertFromValueToText();
				this.editableTextBox.SelectAll();
			}

			// This field may become null under a new template. Code that uses it checks for null
			// first, apart from the handler for a date committed in the calendar.
			this.monthCalendar = this.MonthCalendar;
		}

		/// <summary>
		/// Gets or sets the style for the previous-month buttons.
		/// </summary>
		public Style PreviousMonthButtonStyle { get { return (Style)GetValue(PreviousMonthButtonStyleProperty); } set { SetValue(PreviousMonthButtonStyleProperty, value); } }

		/// <summary>
		/// Refreshes the <see cref="MonthCalendar"/> contained by the <see cref="DateTimePicker"/>.
		/// </summary>
		public void RefreshMonthCalendar() {
			if (this.monthCalendar != null)
				this.monthCalendar.Refresh();
		}

		/// <summary>
		/// Gets the text representation of the value.
		/// </summary>
		public string Text { get { return (string)GetValue(TextProperty); } private set { SetValue(TextPropertyKey, value); } }
		
		/// <summary>
		/// Gets or sets the style for the month-year title text element of the calendar.
		/// </summary>
		public Style TitleStyle { get { return (Style)GetValue(TitleStyleProperty); } set { SetValue(TitleStyleProperty, value); } }
		
		/// <summary>
		/// Gets or sets whether the month-year title is visible.
		/// </summary>
		public bool TitleVisible { get { return (bool)GetValue(TitleVisibleProperty); } set { SetValue(TitleVisibleProperty, value); } }

		/// <summary>
		/// Gets or sets the content of the today button.
		/// </summary>
		public object TodayButtonContent { get { return GetValue(TodayButtonContentProperty); } set { SetValue(TodayButtonContentProperty, value); } }

		/// <summary>
		/// Gets or sets the <see cref="Style"/> for the today button.
		/// </summary>
		public Style TodayButtonStyle { get { return (Style)GetValue(TodayButtonStyleProperty); } set { SetValue(TodayButtonStyleProperty, value); } }

		/// <summary>
		/// Gets or sets whether the today button is visible.
		/// </summary>
		public bool TodayButtonVisible { get { return (bool)GetValue(TodayButtonVisibleProperty); } set { SetValue(TodayButtonVisibleProperty, value); } }

		/// <summary>
		/// Gets or sets the style for the week number presenters that are part of the 
		/// <see cref="MonthCalendar.MonthView"/>.
		/// </summary>
		public Style WeekNumberPresenterStyle { get { return (Style)GetValue(WeekNumberPresenterStyleProperty); } set { SetValue(WeekNumberPresenterStyleProperty, value); } }

		/// <summary>
		/// Gets or sets the style selector for the week number presenters that are 
		/// part of the <see cref="MonthCalendar.MonthView"/>.
		/// </summary>
		public StyleSelector WeekNumberPresenterStyleSelector { get { return (StyleSelector)GetValue(WeekNumberPresenterStyleSelectorProperty); } set { SetValue(WeekNumberPresenterStyleSelectorProperty, value); } }
		
		/// <summary>
		/// Gets or sets whether the week numbers are visible.  (Week numbers are visible only them when the <see cref="DayOfWeekHeadersVisible"/> is <c>true</c>.)
		/// </summary>
		public bool WeekNumbersVisible { get { return (bool)GetValue(WeekNumbersVisibleProperty); } set { SetValue(WeekNumbersVisibleProperty, value); } }
		
		/// <summary>
		/// Gets or sets the template used to display the calendar week numbers.  (Week numbers are displayed only them when the <see cref="DayOfWeekHeadersVisible"/> is <c>true</c>.)
		/// </summary>
		public DataTemplate WeekNumberTemplate { get { return (DataTemplate)GetValue(WeekNumberTemplateProperty); } set { SetValue(WeekNumberTemplateProperty, value); } }

		/// <summary>
		/// Gets or sets whether year selection (via the title header) is enabled.
		/// </summary>
		public bool YearSelectionEnabled { get { return (bool)GetValue(YearSelectionEnabledProperty); } set { SetValue(YearSelectionEnabledProperty, value); } }

// Instance Methods /////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// Converts the <see cref="Text"/> to a <see cref="ValueEditBox{T}.Value"/>.  Returns a value indicating if the conversion succeeded.
		/// </summary>
		private bool ConvertFromTextToValue() {
			// Without a text box there is no text to parse. The method reports false and leaves
			// Value unchanged.
			if (this.editableTextBox == null)
				return false;

			// The flag is cleared before parsing so that a later lost focus does not parse the
			// same text again. A rewrite of the text further down can set it again through
			// TextChanged.
			flags.SetFlag(Flags.IsTextBoxTextChanged, false);

			// If the converter was cleared, fall back to the same converter type used by default.
			IValueConverter converter = ValueConverter;
			if (converter == null)
				converter = new DateTimeToStringConverter();

			// Empty or all-whitespace text skips parsing and sets Value to null, so clearing the
			// box clears the date.
			DateTime? text = null;
			bool validText = true;
			try {
				// Text is trimmed before parsing, so spaces at the start or end do not make a date
				// invalid.
				if (editableTextBox.Text.Trim().Length > 0)
					text = converter.ConvertBack(editableTextBox.Text.Trim(), typeof(DateTime), ValueConverterParameter, System.Globalization.CultureInfo.CurrentCulture) as DateTime?;
			}
			catch (FormatException) {
				// Only FormatException is caught; any other exception from the converter
				// propagates. When parsing fails, Value and the typed text are left as they are.
				validText = false;
			}

			// The flag is reset in the finally block, so an exception during assignment cannot
			// leave OnValueChanged switched off for good.
			flags.SetFlag(Flags.IsConvertingTextToValue, true);
			try {
				// Assign only on a real change, so that committing unchanged text raises no
				// ValueChanged.
				if (validText && this.Value != text)
					this.Value = text;
				// The text is rewritten from the coerced Value, so typed text is normalized. For
				// example, with Minimum at 1 Jan 2020, typing "5 Mar 2019" stores 1 Jan 2020 and
				// the box then shows that date.
				if (validText)
					ConvertFromValueToText();
			}
			finally {
				flags.SetFlag(Flags.IsConvertingTextToValue, false);
			}

			// InvalidText is raised with Value and the typed text left as they were, so handlers
			// can still read or correct the text.
			if (!validText)
				this.RaiseEvent(new RoutedEventArgs(InvalidTextEvent, this));

			return validText;
		}

		/// <summary>
		/// Converts the <see cref="ValueEditBox{T}.Value"/> to <see cref="Text"/>.
		/// </summary>
		private void ConvertFromValueToText() {
			// Before a template is applied there is no text box. The text is filled in later by
			// OnApplyTemplate.
			if (this.editableTextBox == null)
				return;

			IValueConverter converter = ValueConverter;
			if (converter == null)
				converter = new DateTimeToStringConverter();
			
			// A null Value is passed to the converter as it is, so the text shown for no date is
			// whatever the converter returns.
			string text = converter.Convert(Value, typeof(string), ValueConverterParameter, System.Globalization.CultureInfo.CurrentCulture) as string;
			// Assigning raises TextChanged, which marks the text as changed. The comparison avoids
			// that when the text is already correct.
			if (editableTextBox.Text != text)
				editableTextBox.Text = text;
		}

		/// <summary>
		/// Gets the part named EditableTextBoxPart.
		/// </summary>
		private TextBox EditableTextBox { get { return this.GetTemplateChild(EditableTextBoxPartName) as TextBox; } }

		/// <summary>
		/// Gets the part named MonthCalendarPart.
		/// </summary>
		private MonthCalendar MonthCalendar { get { return this.GetTemplateChild(MonthCalendarPartName) as MonthCalendar; } }
		
		/// <summary>
		/// Called after the DateTimePicker's context menu is closed.
		/// </summary>
		/// <param name="sender">An <see cref="Object"/> that contains a reference to the control/object raising the event.</param>
		/// <param name="e">The <see cref="ContextMenuEventArgs"/> instance containing the event data.</param>
		private static void OnContextMenuClosingEvent(object sender, ContextMenuEventArgs e) {
			((DateTimePicker)sender).flags.SetFlag(Flags.IsContextMenuOpen, false);
		}
		
		/// <summary>
		/// Called after the DateTimePicker's context menu is opened.
		/// </summary>
		/// <param name="sender">An <see cref="Object"/> that contains a reference to the control/object raising the event.</param>
		/// <param name="e">The <see cref="ContextMenuEventArgs"/> instance containing the event data.</param>
		private static void OnContextMenuOpeningEvent(object sender, ContextMenuEventArgs e) {
			((DateTimePicker)sender).flags.SetFlag(Flags.IsContextMenuOpen, true);
		}
		
		/// <summary>
		/// Occurs when the editor text box receives logical focus.
		/// </summary>
		/// <param name="sender">An <see cref="Object"/> that contains a reference to the control/object raising the event.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"/> containing event data.</param>
		private void OnEditableTextBoxGotFocus(object sender, RoutedEventArgs e) {
			//
			// SelectAll only when focus was not attained via a mouse click
			//
			if ((this.editableTextBox != null) && (Mouse.LeftButton == MouseButtonState.Released) && (Mouse.MiddleButton == MouseButtonState.Released) && (Mouse.RightButton == MouseButtonState.Released)) {
				// Selecting all text on keyboard focus lets typing replace the whole date.
				this.editableTextBox.SelectAll();
			}
		}

		/// <summary>
		/// Occurs when the editor text box loses logical focus.
		/// </summary>
		/// <param name="sender">An <see cref="Object"/> that contains a reference to the control/object raising the event.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"/> containing event data.</param>
		private void OnEditableTextBoxLostFocus(object sender, RoutedEventArgs e) {
			// A context menu opened on the text box, for example to paste, takes focus away. Text
			// is not committed then, because editing has not finished.
			if (flags.GetFlag(Flags.IsTextBoxTextChanged) && !flags.GetFlag(Flags.IsContextMenuOpen)) {
				// After a successful parse the text is refreshed from Value again.
				if (ConvertFromTextToValue()) {
					ConvertFromValueToText();
				}
			}
		}

		/// <summary>
		/// Occurs after the <see cref="TextBox.Text"/> property value has changed.
		/// </summary>
		/// <param name="sender">An <see cref="Object"/> that contains a reference to the control/object raising the event.</param>
		/// <param name="e">A <see cref="TextChangedEventArgs"/> containing event data.</param>
		private void OnEditableTextBoxTextChanged(object sender, TextChangedEventArgs e) {
			// The read-only Text property mirrors the box on every keystroke, even before the text
			// is parsed.
			if (this.editableTextBox != null)
				Text = this.editableTextBox.Text;
			// This flag is set even when the text was written by code, not typed.
			flags.SetFlag(Flags.IsTextBoxTextChanged, true);
		}

		/// <summary>
		/// Called when the <see cref="InvalidTextEvent"/> routed event is handled.
		/// </summary>
		/// <param name="sender">An <see cref="Object"/> that contains a reference to the control/object raising the event.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"/> containing event data.</param>
		private static void OnInvalidTextEvent(object sender, RoutedEventArgs e) {
			((DateTimePicker)sender).OnInvalidText(e);
		}
		
		/// <summary>
		/// Called when the KeyDown event occurs on a <see cref="DateTimePicker"/>.
		/// </summary>
		/// <param name="sender">An <see cref="Object"/> that contains a reference to the control/object raising the event.</param>
		/// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
		private static void OnKeyDownEvent(object sender, KeyEventArgs e) {
			// When Alt is held, WPF reports the key as Key.System and puts the real key in
			// SystemKey.
			Key actualKey = e.Key;
			if (actualKey == Key.System)
				actualKey = e.SystemKey;

			DateTimePicker dateTimePicker = (DateTimePicker)sender;

			switch (actualKey) {
				case Key.Up:
				case Key.Down:
					// Only Alt+Up and Alt+Down toggle the drop-down. Plain arrow keys fall through
					// and are not handled.
					if ((e.KeyboardDevice.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt) {
						e.Handled = true;
						dateTimePicker.IsDropDownOpen = !dateTimePicker.IsDropDownOpen;
						// On closing, the date selected in the calendar becomes the value unless
						// the control is read-only.
						if (!dateTimePicker.IsDropDownOpen & !dateTimePicker.IsReadOnly && (dateTimePicker.monthCalendar != null))
							dateTimePicker.Value = dateTimePicker.monthCalendar.SelectedDate;
					}
					break;
				case Key.Return:
					if ((dateTimePicker.editableTextBox != null) && dateTimePicker.editableTextBox.IsKeyboardFocusWithin) {
						// Enter is marked handled only if it changed the value. An Enter that
						// commits nothing keeps bubbling, for example to a default button.
						var old = dateTimePicker.Value;
						dateTimePicker.ConvertFromTextToValue();
						if (old != dateTimePicker.Value)
							e.Handled = true;
					}
					else if ((dateTimePicker.monthCalendar != null) && dateTimePicker.monthCalendar.IsKeyboardFocusWithin) {
						// Enter inside the calendar commits the selected date, even when the value
						// stays the same.
						e.Handled = true;
						if (!dateTimePicker.IsReadOnly)
							dateTimePicker.Value = dateTimePicker.monthCalendar.SelectedDate;
					}

					// Enter always tries to close an open drop-down. It is marked handled only if
					// something was actually closed.
					if (dateTimePicker.CloseDropDown())
						e.Handled = true;
					
					break;
				case Key.Escape:
					// Escape is left unhandled when no drop-down was open, so a parent such as a
					// dialog can still act on it.
					e.Handled = dateTimePicker.CloseDropDown();
					break;
			}
		}

		/// <summary>
		/// Handles when the maximum value property has changed.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> whose property value changed.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> object containing event data.</param>
		private static void OnMaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			DateTimePicker dateTimePicker = (DateTimePicker)obj;
			// Changing Maximum may put the current value out of range, so Value is coerced again.
			dateTimePicker.CoerceValue(ValueProperty);
		}

		/// <summary>
		/// Handles when the minimum value property has changed.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> whose property value changed.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> object containing event data.</param>
		private static void OnMinimumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			DateTimePicker dateTimePicker = (DateTimePicker)obj;
			// Maximum is coerced before Value. Value then clamps against a Maximum that is already
			// at least Minimum, so the range is never inverted.
			dateTimePicker.CoerceValue(MaximumProperty);
			dateTimePicker.CoerceValue(ValueProperty);
		}

		/// <summary>
		/// Called when a date is committed in the drop-down <see cref="MonthCalendar"/>.
		/// </summary>
		/// <param name="sender">An <see cref="Object"/> that contains a reference to the control/object raising the event.</param>
		/// <param name="e">A <see cref="RoutedEventArgs"/> containing event data.</param>
		private static void OnMonthCalendarSelectedDateCommittedEvent(object sender, RoutedEventArgs e) {
			DateTimePicker dateTimePicker = (DateTimePicker)sender;
			// The commit event is marked handled so that it stops at this picker and does not
			// reach outer pickers.
			e.Handled = true;
			if (!dateTimePicker.IsReadOnly)
				dateTimePicker.Value = dateTimePicker.monthCalendar.SelectedDate;
			// The drop-down is closed even when the control is read-only and the value did not
			// change.
			dateTimePicker.CloseDropDown();
		}

		/// <summary>
		/// Handles when the value converter property has changed.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> whose property value changed.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> object containing event data.</param>
		private static void OnValueConverterPropertyValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			DateTimePicker dateTimePicker = (DateTimePicker)obj;
			// A new converter changes how the value is formatted, so the text is rebuilt right
			// away.
			dateTimePicker.ConvertFromValueToText();
		}

		/// <summary>
		/// Handles when the value converter parameter property has changed.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> whose property value changed.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> object containing event data.</param>
		private static void OnValueConverterParameterPropertyValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			DateTimePicker dateTimePicker = (DateTimePicker)obj;
			dateTimePicker.ConvertFromValueToText();
		}

		/// <summary>
		/// Called when the drop-down portion is closed.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs"/> containing event data.</param>
		protected override void OnDropDownClosed(RoutedEventArgs e) {
			// Focus is moved back to the text box only if it was inside the control. Closing
			// caused by clicking elsewhere does not pull focus back.
			if (this.IsKeyboardFocusWithin) {
				if (IsEditable) {
					// The text box is focused only if it does not already hold focus, to avoid
					// resetting the caret.
					if ((this.editableTextBox != null) && !this.editableTextBox.IsKeyboardFocusWithin) {
						this.editableTextBox.SelectAll();
						this.editableTextBox.Focus();
					}
				}
				else
					this.Focus();
			}
		}

		/// <summary>
		/// Called when the drop-down portion is opened.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs"/> containing event data.</param>
		protected override void OnDropDownOpened(RoutedEventArgs e) {
			base.OnDropDownOpened(e);

			// Typed text is selected so that it can be replaced after the calendar closes.
			if (IsEditable && (this.editableTextBox != null))
				this.editableTextBox.SelectAll();

			// Pending typed text is committed first, so the calendar opens on the date the user
			// typed and not on a stale value.
			ConvertFromTextToValue();

			if (this.monthCalendar != null)
				this.monthCalendar.SelectedDate = Value;

			// Focusing is deferred until the open has finished, so the calendar content exists
			// when the selected day is focused. The control is passed as the argument so the
			// callback can check that it still has focus.
			this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new DispatcherOperationCallback(
				delegate(object arg) {
					DateTimePicker dateTimePicker = (DateTimePicker)arg;
					// No day is focused when the value is null or focus has already left the
					// control.
					if (dateTimePicker.IsKeyboardFocusWithin && (this.monthCalendar != null) && this.monthCalendar.SelectedDate != null)
						this.monthCalendar.FocusSelectedDate();
					return null;
				}
				), this);
		}

		/// <summary>
		/// Called before the System.Windows.UIElement.GotKeyboardFocus event occurs.
		/// </summary>
		/// <param name="e">A <see cref="KeyboardFocusChangedEventArgs"/> containing event data.</param>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e) {
			base.OnGotKeyboardFocus(e);

			// Focus that lands on the control itself is forwarded to the text box when editing is
			// allowed.
			if (this.IsKeyboardFocused && IsEditable && (this.editableTextBox != null))
				this.editableTextBox.Focus();
		}

		/// <summary>
		/// Called when the <see cref="InvalidTextEvent"/> routed event is raised.
		/// </summary>
		/// <param name="e">Event data for the event.</param>
		protected virtual void OnInvalidText(RoutedEventArgs e) {
		}

		/// <summary>
		/// Detects when the value of this element's <see cref="UIElement.IsKeyboardFocusWithin"/> 
		/// property has changed, and calls <see cref="UIElement.OnIsKeyboardFocusWithinChanged"/>.
		/// </summary>
		/// <param name="e">A <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> 
		/// that contains the event data.</param>
		protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e) {
			// Running the base class first keeps its behavior before the text is committed.
			base.OnIsKeyboardFocusWithinChanged(e);

			if (!this.IsKeyboardFocusWithin) {
				// Text is committed only when focus moves to a different focus scope. Focus moving
				// within the same scope, for example into a menu, leaves the text pending.
				DependencyObject focusScope = FocusManager.GetFocusScope(this);
				// If no element has focus, the new scope stays null and differs from this
				// control's scope, so the text is committed.
				DependencyObject newFocusScope = Keyboard.FocusedElement as DependencyObject;
				if (newFocusScope != null)
					newFocusScope = FocusManager.GetFocusScope(newFocusScope);
				if (focusScope != newFocusScope)
					ConvertFromTextToValue();
			}
		}

		/// <summary>
		/// Called when the <see cref="ValueEditBox{T}.ValueChanged"/> event occurs.
		/// </summary>
		/// <param name="e">A <see cref="PropertyChangedRoutedEventArgs{T}"/> containing event data.</param>
		protected override void OnValueChanged(PropertyChangedRoutedEventArgs<DateTime?> e) {
			base.OnValueChanged(e);

			// While text is being converted, the text is already refreshed by
			// ConvertFromTextToValue. The drop-down must stay as it is, because OnDropDownOpened
			// itself converts text.
			if (!flags.GetFlag(Flags.IsConvertingTextToValue)) {
				ConvertFromValueToText();

				// A handler that marks ValueChanged as handled keeps the drop-down open after the
				// value changes.
				if (!e.Handled) {
					CloseDropDown();
				}
			}
		}
	}
}
