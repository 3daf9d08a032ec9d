using QuaneniaSoftware.Windows.Controls.Wizard.Automation.Peers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QuaneniaSoftware.Windows.Controls.Wizard {

	/// <summary>
	/// Represents a page for a wizard control.
	/// </summary>
	[TemplatePart(Name = HeaderPartName, Type = typeof(Panel))]
	[DefaultEvent("IsSelectedChanged")]
	public class WizardPage : ContentControl {

		// Fields
		private const string HeaderPartName = "PART_Header";

		//Event Definitions
		/// <summary>
		/// Identifies the Cancel event.
		/// </summary>
		public static readonly RoutedEvent CancelEvent = EventManager.RegisterRoutedEvent("Cancel", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WizardPage));

		/// <summary>
		/// Identifies the Finish event.
		/// </summary>
		public static readonly RoutedEvent FinishEvent = EventManager.RegisterRoutedEvent("Finish", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WizardPage));

		/// <summary>
		/// Identifies the Help event.
		/// </summary>
		public static readonly RoutedEvent HelpEvent = EventManager.RegisterRoutedEvent("Help", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WizardPage));

		/// <summary>
		/// Identifies the Selected event.
		/// </summary>
		public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Direct, typeof(EventHandler<WizardSelectedPageChangeEventArgs>), typeof(WizardPage));

		/// <summary>
		/// Identifies the Selecting event.
		/// </summary>
		public static readonly RoutedEvent SelectingEvent = EventManager.RegisterRoutedEvent("Selecting", RoutingStrategy.Direct, typeof(EventHandler<WizardSelectedPageChangeEventArgs>), typeof(WizardPage));

		/// <summary>
		/// Identifies the Unselected event.
		/// </summary>
		public static readonly RoutedEvent UnselectedEvent = EventManager.RegisterRoutedEvent("Unselected", RoutingStrategy.Direct, typeof(EventHandler<WizardSelectedPageChangeEventArgs>), typeof(WizardPage));

		/// <summary>
		/// Identifies the Unselecting event.
		/// </summary>
		public static readonly RoutedEvent UnselectingEvent = EventManager.RegisterRoutedEvent("Unselecting", RoutingStrategy.Direct, typeof(EventHandler<WizardSelectedPageChangeEventArgs>), typeof(WizardPage));


		// Dependency Property Definitions
		private static readonly DependencyPropertyKey BackButtonVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("BackButtonVisibility", typeof(Visibility), typeof(WizardPage), new FrameworkPropertyMetadata(Visibility.Visible));
		/// <summary>
		/// These keys are private, so only this class can write the read-only Visibility
		/// properties. UpdateButtonVisibility derives them from the nullable Visible settings.
		/// </summary>
		private static readonly DependencyPropertyKey CancelButtonVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("CancelButtonVisibility", typeof(Visibility), typeof(WizardPage), new FrameworkPropertyMetadata(Visibility.Visible));
		private static readonly DependencyPropertyKey FinishButtonVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("FinishButtonVisibility", typeof(Visibility), typeof(WizardPage), new FrameworkPropertyMetadata(Visibility.Visible));
		private static readonly DependencyPropertyKey HelpButtonVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("HelpButtonVisibility", typeof(Visibility), typeof(WizardPage), new FrameworkPropertyMetadata(Visibility.Visible));
		private static readonly DependencyPropertyKey NextButtonVisibilityPropertyKey = DependencyProperty.RegisterReadOnly("NextButtonVisibility", typeof(Visibility), typeof(WizardPage), new FrameworkPropertyMetadata(Visibility.Visible));

		
		/// <summary>
		/// Identifies the <see cref="BackButtonEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty BackButtonEnabledProperty = DependencyProperty.Register("BackButtonEnabled", typeof(bool?), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnButtonEnabledPropertyChanged));
		
		/// <summary>
		/// Identifies the <see cref="BackButtonVisibility"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty BackButtonVisibilityProperty = BackButtonVisibilityPropertyKey.DependencyProperty;
		
		/// <summary>
		/// Identifies the <see cref="BackButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty BackButtonVisibleProperty = DependencyProperty.Register("BackButtonVisible", typeof(bool?), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnButtonVisiblePropertyChanged));
		
		/// <summary>
		/// Identifies the <see cref="CancelButtonEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CancelButtonEnabledProperty = DependencyProperty.Register("CancelButtonEnabled", typeof(bool?), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnButtonEnabledPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="CancelButtonVisibility"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CancelButtonVisibilityProperty = CancelButtonVisibilityPropertyKey.DependencyProperty;

		/// <summary>
		/// Identifies the <see cref="CancelButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CancelButtonVisibleProperty = DependencyProperty.Register("CancelButtonVisible", typeof(bool?), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnButtonVisiblePropertyChanged));

		/// <summary>
		/// Identifies the <see cref="Caption"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(WizardPage), new FrameworkPropertyMetadata("Page Caption", FrameworkPropertyMetadataOptions.AffectsMeasure));
		
		/// <summary>
		/// Identifies the <see cref="Description"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(WizardPage), new FrameworkPropertyMetadata("This is the description of the page.", FrameworkPropertyMetadataOptions.AffectsMeasure));
		
		/// <summary>
		/// Identifies the <see cref="FinishButtonEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FinishButtonEnabledProperty = DependencyProperty.Register("FinishButtonEnabled", typeof(bool?), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnButtonEnabledPropertyChanged));
		
		/// <summary>
		/// Identifies the <see cref="FinishButtonVisibility"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FinishButtonVisibilityProperty = FinishButtonVisibilityPropertyKey.DependencyProperty;
		
		/// <summary>
		/// Identifies the <see cref="FinishButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FinishButtonVisibleProperty = DependencyProperty.Register("FinishButtonVisible", typeof(bool?), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnButtonVisiblePropertyChanged));
		
		/// <summary>
		/// Identifies the <see cref="HeaderBackground"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(WizardPage), new FrameworkPropertyMetadata(SystemColors.WindowBrush, FrameworkPropertyMetadataOptions.AffectsRender));
		
		/// <summary>
		/// Identifies the <see cref="HeaderImage"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HeaderImageProperty = DependencyProperty.Register("HeaderImage", typeof(ImageSource), typeof(WizardPage), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure));
		
		/// <summary>
		/// Identifies the <see cref="HelpButtonEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HelpButtonEnabledProperty = DependencyProperty.Register("HelpButtonEnabled", typeof(bool?), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnButtonEnabledPropertyChanged));
		
		/// <summary>
		/// Identifies the <see cref="HelpButtonVisibility"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HelpButtonVisibilityProperty = HelpButtonVisibilityPropertyKey.DependencyProperty;
		
		/// <summary>
		/// Identifies the <see cref="HelpButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HelpButtonVisibleProperty = DependencyProperty.Register("HelpButtonVisible", typeof(bool?), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnButtonVisiblePropertyChanged));
		
		/// <summary>
		/// Identifies the <see cref="NextButtonEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NextButtonEnabledProperty = DependencyProperty.Register("NextButtonEnabled", typeof(bool?), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnButtonEnabledPropertyChanged));
		
		/// <summary>
		/// Identifies the <see cref="NextButtonVisibility"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NextButtonVisibilityProperty = NextButtonVisibilityPropertyKey.DependencyProperty;
		
		/// <summary>
		/// Identifies the <see cref="NextButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NextButtonVisibleProperty = DependencyProperty.Register("NextButtonVisible", typeof(bool?), typeof(WizardPage), new FrameworkPropertyMetadata(null, OnButtonVisiblePropertyChanged));
		
		/// <summary>
		/// Identifies the <see cref="NextPage"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NextPageProperty = DependencyProperty.Register("NextPage", typeof(object), typeof(WizardPage), new FrameworkPropertyMetadata(null, null, new CoerceValueCallback(CoerceNextPagePropertyValue)), new ValidateValueCallback(IsNextPageValueValid));
		
		/// <summary>
		/// Identifies the <see cref="PageType"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PageTypeProperty = DependencyProperty.Register("PageType", typeof(WizardPageType), typeof(WizardPage), new FrameworkPropertyMetadata(WizardPageType.Interior, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));
		
		/// <summary>
		/// Identifies the <see cref="PreviousPage"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PreviousPageProperty = DependencyProperty.Register("PreviousPage", typeof(object), typeof(WizardPage), new FrameworkPropertyMetadata(null, null, new CoerceValueCallback(CoerceNextPagePropertyValue)), new ValidateValueCallback(IsNextPageValueValid));

		/// <summary>
		/// Identifies the <see cref="Title"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(WizardPage), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnTitlePropertyChanged)));

		// Events
		/// <summary>
		/// Occurs when the wizard is cancelled while this page is selected, generally via a Cancel button click.
		/// </summary>
		[Description("Occurs when the wizard is cancelled while this page is selected, generally via a Cancel button click.")]
		public event RoutedEventHandler Cancel {
			// All page events use Direct routing, so only handlers attached to this page run. They
			// do not bubble to the Wizard.
			add { this.AddHandler(WizardPage.CancelEvent, value); }
			remove { this.RemoveHandler(WizardPage.CancelEvent, value); }
		}
		/// <summary>
		/// Occurs when the wizard is finished while this page is selected, generally via a Finish button click.
		/// </summary>
		[Description("Occurs when the wizard is finished while this page is selected, generally via a Finish button click.")]
		public event RoutedEventHandler Finish {
			add { this.AddHandler(WizardPage.FinishEvent, value); }
			remove { this.RemoveHandler(WizardPage.FinishEvent, value); }
		}
		/// <summary>
		/// Occurs when help is requested for the wizard while this page is selected, generally via a Help button click.
		/// </summary>
		[Description("Occurs when help is requested for the wizard while this page is selected, generally via a Help button click.")]
		public event RoutedEventHandler Help {
			add { this.AddHandler(WizardPage.HelpEvent, value); }
			remove { this.RemoveHandler(WizardPage.HelpEvent, value); }
		}
		/// <summary>
		/// Occurs after this page is selected.
		/// </summary>
		[Description("Occurs after this page is selected.")]
		public event EventHandler<WizardSelectedPageChangeEventArgs> Selected {
			// Selected, Selecting, Unselected and Unselecting take
			// WizardSelectedPageChangeEventArgs, so handlers must match that delegate type.
			add { this.AddHandler(WizardPage.SelectedEvent, value); }
			remove { this.RemoveHandler(WizardPage.SelectedEvent, value); }
		}
		/// <summary>
		/// Occurs before this page is selected.
		/// </summary>
		[Description("Occurs before this page is selected.")]
		public event EventHandler<WizardSelectedPageChangeEventArgs> Selecting {
			add { this.AddHandler(WizardPage.SelectingEvent, value); }
			remove { this.RemoveHandler(WizardPage.SelectingEvent, value); }
		}
		/// <summary>
		/// Occurs after this page is unselected.
		/// </summary>
		[Description("Occurs after this page is unselected.")]
		public event EventHandler<WizardSelectedPageChangeEventArgs> Unselected {
			add { this.AddHandler(WizardPage.UnselectedEvent, value); }
			remove { this.RemoveHandler(WizardPage.UnselectedEvent, value); }
		}
		/// <summary>
		/// Occurs before this page is unselected.
		/// </summary>
		[Description("Occurs before this page is unselected.")]
		public event EventHandler<WizardSelectedPageChangeEventArgs> Unselecting {
			add { this.AddHandler(WizardPage.UnselectingEvent, value); }
			remove { this.RemoveHandler(WizardPage.UnselectingEvent, value); }
		}

		/// <summary>
		/// Called when the <see cref="CoerceValueCallback"/> is invoked.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> whose dependency property is being queried.</param>
		/// <param name="value">The new value of the property, prior to any coercion attempt.</param>
		/// <returns>The coerced value.</returns>
		private static object CoerceNextPagePropertyValue(DependencyObject obj, object value) {
			// A string that parses as a whole number is turned into an int, so "2" in markup
			// becomes the step index 2. Any other string, and every non-string value, passes
			// through unchanged. PreviousPage shares this callback.
			if ((value is string)) {
				string str = value as string;
				int wizardPageIndex;
				if ((str != null) && int.TryParse(str, out wizardPageIndex))
					return wizardPageIndex;
			}
			return value;
		}

		/// <summary>
		/// Returns a value indicating if the value passed through is valid for the property.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns><c>true</c> if the value is valid for the property; otherwise, <c>false</c>.</returns>
		private static bool IsNextPageValueValid(object value) {
			// Only null, a WizardPage, a string or an int are accepted. WPF rejects any other
			// value with an exception before coercion runs, and PreviousPage uses the same rule.
			if ((value == null) || (value is WizardPage) || (value is string))
				return true;

			// An int is kept as a step index rather than a page reference.
			return (value is int);		// Accessing workflow page index
		}
		
		/// <summary>
		/// Handles the property changed event for any of the button enabled properties.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> on which the property has changed value.</param>
		/// <param name="e">Event data for the event.</param>
		internal static void OnButtonEnabledPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// Asking the CommandManager to requery makes the button commands re-run CanExecute, so
			// the changed enabled state shows up without waiting for the next input event.
			if (e.OldValue != e.NewValue)
				CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Handles the property changed event for any of the button visible properties.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> on which the property has changed value.</param>
		/// <param name="e">Event data for the event.</param>
		internal static void OnButtonVisiblePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// This handler is internal and can also be attached to Wizard properties. The sender
			// is then a Wizard, and the change is applied to its selected page. Any sender that is
			// neither type makes the cast throw. A Wizard with no selected page makes this a
			// no-op.
			WizardPage item = (obj as WizardPage) ?? ((Wizard)obj).SelectedPage;
			// Old and new values are boxed, so this compares references, not bool values.
			if ((item != null) && (e.OldValue != e.NewValue))
				item.UpdateButtonVisibility();
		}

		/// <summary>
		/// Handles the property changed event.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> on which the property has changed value.</param>
		/// <param name="e">Event data for the event.</param>
		private static void OnTitlePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// The cast assumes this callback is only registered on WizardPage. A title change
			// reaches the window title only while the page is hosted in a Wizard.
			WizardPage page = (WizardPage)obj;
			if (page.Wizard != null)
				page.Wizard.UpdateWindowTitle();
		}
		
		/// <summary>
		/// Updates the button visibility.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		internal void UpdateButtonVisibility() {
			// A non-null page value wins over the wizard. With null, the wizard's setting is used.
			// With null and no hosting wizard, the read-only value is left as it was, which starts
			// as Visible.
			if (this.BackButtonVisible != null)
				this.SetValue(WizardPage.BackButtonVisibilityPropertyKey, ((this.BackButtonVisible.Value) && (this.BackButtonVisible != null)) ? Visibility.Visible : Visibility.Collapsed);
			else if (this.Wizard != null)
				this.SetValue(WizardPage.BackButtonVisibilityPropertyKey, this.Wizard.BackButtonVisible ? Visibility.Visible : Visibility.Collapsed);

			// Same precedence as Back: page value, then wizard value, else unchanged.
			if (this.CancelButtonVisible != null)
				this.SetValue(WizardPage.CancelButtonVisibilityPropertyKey, ((this.CancelButtonVisible.Value) && (this.CancelButtonVisible != null)) ? Visibility.Visible : Visibility.Collapsed);
			else if (this.Wizard != null)
				this.SetValue(WizardPage.CancelButtonVisibilityPropertyKey, this.Wizard.CancelButtonVisible ? Visibility.Visible : Visibility.Collapsed);

			// Same precedence as Back: page value, then wizard value, else unchanged.
			if (this.FinishButtonVisible != null)
				this.SetValue(WizardPage.FinishButtonVisibilityPropertyKey, ((this.FinishButtonVisible.Value) && (this.FinishButtonVisible != null)) ? Visibility.Visible : Visibility.Collapsed);
			else if (this.Wizard != null)
				this.SetValue(WizardPage.FinishButtonVisibilityPropertyKey, this.Wizard.FinishButtonVisible ? Visibility.Visible : Visibility.Collapsed);

			// Same precedence as Back: page value, then wizard value, else unchanged.
			if (this.HelpButtonVisible != null)
				this.SetValue(WizardPage.HelpButtonVisibilityPropertyKey, ((this.HelpButtonVisible.Value) && (this.HelpButtonVisible != null)) ? Visibility.Visible : Visibility.Collapsed);
			else if (this.Wizard != null)
				this.SetValue(WizardPage.HelpButtonVisibilityPropertyKey, this.Wizard.HelpButtonVisible ? Visibility.Visible : Visibility.Collapsed);

			// Same precedence as Back: page value, then wizard value, else unchanged.
			if (this.NextButtonVisible != null)
				this.SetValue(WizardPage.NextButtonVisibilityPropertyKey, ((this.NextButtonVisible.Value) && (this.NextButtonVisible != null)) ? Visibility.Visible : Visibility.Collapsed);
			else if (this.Wizard != null)
				this.SetValue(WizardPage.NextButtonVisibilityPropertyKey, this.Wizard.NextButtonVisible ? Visibility.Visible : Visibility.Collapsed);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the back button is enabled.
		/// </summary>
		public bool? BackButtonEnabled {
			// Null leaves the decision to the wizard. Any change triggers a command requery.
			get { return (bool?)this.GetValue(WizardPage.BackButtonEnabledProperty); }
			set { this.SetValue(WizardPage.BackButtonEnabledProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether to show the back button.
		/// </summary>
		public Visibility BackButtonVisibility {
			// This is read-only; it is derived from BackButtonVisible or the wizard's setting by
			// UpdateButtonVisibility.
			get { return (Visibility)this.GetValue(WizardPage.BackButtonVisibilityProperty); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the back button.  If <b>null</b>, the parent <see cref="Wizard" /> property controls this setting.
		/// </summary>
		public bool? BackButtonVisible {
			get { return (bool?)this.GetValue(WizardPage.BackButtonVisibleProperty); }
			set { this.SetValue(WizardPage.BackButtonVisibleProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the cancel button is enabled.
		/// </summary>
		public bool? CancelButtonEnabled {
			get { return (bool?)this.GetValue(WizardPage.CancelButtonEnabledProperty); }
			set { this.SetValue(WizardPage.CancelButtonEnabledProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether to show the cancel button.
		/// </summary>
		public Visibility CancelButtonVisibility {
			get { return (Visibility)this.GetValue(WizardPage.CancelButtonVisibilityProperty); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the cancel button.  If <b>null</b>, the parent <see cref="Wizard" /> property controls this setting.
		/// </summary>
		public bool? CancelButtonVisible {
			get { return (bool?)this.GetValue(WizardPage.CancelButtonVisibleProperty); }
			set { this.SetValue(WizardPage.CancelButtonVisibleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the caption for the page.
		/// </summary>
		[Localizability(LocalizationCategory.Title)]
		public string Caption { 
			get { return (string)this.GetValue(WizardPage.CaptionProperty); }
			set { this.SetValue(WizardPage.CaptionProperty, value); }
		}

		/// <summary>
		/// Gets or sets the description for the page.
		/// </summary>
		[Localizability(LocalizationCategory.Text)]
		public string Description {
			get { return (string)this.GetValue(WizardPage.DescriptionProperty); }
			set { this.SetValue(WizardPage.DescriptionProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the finish button is enabled.
		/// </summary>
		public bool? FinishButtonEnabled {
			get { return (bool?)this.GetValue(WizardPage.FinishButtonEnabledProperty); }
			set { this.SetValue(WizardPage.FinishButtonEnabledProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether to show the finish button.
		/// </summary>
		public Visibility FinishButtonVisibility {
			get { return (Visibility)this.GetValue(WizardPage.FinishButtonVisibilityProperty); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the finish button.  If <b>null</b>, the parent <see cref="Wizard" /> property controls this setting.
		/// </summary>
		public bool? FinishButtonVisible {
			get { return (bool?)this.GetValue(WizardPage.FinishButtonVisibleProperty); }
			set { this.SetValue(WizardPage.FinishButtonVisibleProperty, value); }
		}

		/// <summary>
		/// Gets the header for the page.
		/// </summary>
		public Panel Header {
			// This is null before the template is applied, or when the template has no Panel named
			// PART_Header.
			get { return this.GetTemplateChild(WizardPage.HeaderPartName) as Panel; }
		}

		/// <summary>
		/// Gets or sets the background brush to use when rendering the <see cref="Header" />.
		/// </summary>
		public Brush HeaderBackground {
			get { return (Brush)this.GetValue(WizardPage.HeaderBackgroundProperty); }
			set { this.SetValue(WizardPage.HeaderBackgroundProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the header image to use when rendering the <see cref="Header" />.
		/// </summary>
		public ImageSource HeaderImage {
			get { return (ImageSource)this.GetValue(WizardPage.HeaderImageProperty); }
			set { this.SetValue(WizardPage.HeaderImageProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the help button is enabled.
		/// </summary>
		public bool? HelpButtonEnabled {
			get { return (bool?)this.GetValue(WizardPage.HelpButtonEnabledProperty); }
			set { this.SetValue(WizardPage.HelpButtonEnabledProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether to show the help button.
		/// </summary>
		public Visibility HelpButtonVisibility {
			get { return (Visibility)this.GetValue(WizardPage.HelpButtonVisibilityProperty); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the help button.  If <b>null</b>, the parent <see cref="Wizard" /> property controls this setting.
		/// </summary>
		public bool? HelpButtonVisible {
			get { return (bool?)this.GetValue(WizardPage.HelpButtonVisibleProperty); }
			set { this.SetValue(WizardPage.HelpButtonVisibleProperty, value); }
		}
		
		/// <summary>
		/// Selects or gets a value indicating if this page is selected.
		/// </summary>
		public bool IsSelected {
			// A page outside a Wizard always reports false.
			get { return (this.Wizard != null) ? (Wizard.SelectedPage == this) : false; }
			// Setting true selects this page through the wizard. Setting false never unselects it,
			// and with no hosting Wizard the set is ignored.
			set {
				if (this.Wizard != null) {
					if (value)
						this.Wizard.SelectedPage = this;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the next button is enabled.
		/// </summary>
		public bool? NextButtonEnabled {
			get { return (bool?)this.GetValue(WizardPage.NextButtonEnabledProperty); }
			set { this.SetValue(WizardPage.NextButtonEnabledProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether to show the next button.
		/// </summary>
		public Visibility NextButtonVisibility {
			get { return (Visibility)this.GetValue(WizardPage.NextButtonVisibilityProperty); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the next button.  If <b>null</b>, the parent <see cref="Wizard" /> property controls this setting.
		/// </summary>
		public bool? NextButtonVisible {
			get { return (bool?)this.GetValue(WizardPage.NextButtonVisibleProperty); }
			set { this.SetValue(WizardPage.NextButtonVisibleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the next page or workflow step index.
		/// </summary>
		public object NextPage {
			// The value is a WizardPage, a string, an int step index or null. Numeric strings are
			// stored as int by the coerce callback.
			get { return this.GetValue(WizardPage.NextPageProperty); }
			set { this.SetValue(WizardPage.NextPageProperty, value); }
		}

		/// <summary>
		/// Raises the <see cref="Cancel" /> routed event.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs" /> that contains the event data.</param>
		protected internal virtual void OnCancel(RoutedEventArgs e) {
			// RaiseEvent dispatches on e.RoutedEvent, so the caller must create e with CancelEvent
			// for Cancel handlers to run.
			this.RaiseEvent(e);
		}

		/// <summary>
		/// Returns class-specific <see cref="AutomationPeer"/> implementations for the Wizard Page infrastructure.
		/// </summary>
		/// <returns>The <see cref="AutomationPeer"/> subclass to return.</returns>
		protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer() {
			// UI Automation clients get the wizard-specific peer instead of the default
			// ContentControl peer.
			return new WizardPageWrapperAutomationPeer(this);
		}
		
		/// <summary>
		/// Raises the <see cref="Finish" /> routed event.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs" /> that contains the event data.</param>
		protected internal virtual void OnFinish(RoutedEventArgs e) {
			// The args must carry FinishEvent, as RaiseEvent routes by e.RoutedEvent.
			this.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="Help" /> routed event.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs" /> that contains the event data.</param>
		protected internal virtual void OnHelp(RoutedEventArgs e) {
			// The args must carry HelpEvent, as RaiseEvent routes by e.RoutedEvent.
			this.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="Selected" /> routed event.
		/// </summary>
		/// <param name="e">A <see cref="WizardSelectedPageChangeEventArgs" /> that contains the event data.</param>
		protected internal virtual void OnSelected(WizardSelectedPageChangeEventArgs e) {
			// The args must carry SelectedEvent. The Selecting/Unselecting pair comes before the
			// change and Selected/Unselected after it.
			this.RaiseEvent(e);
		}
		
		/// <summary>
		/// Raises the <see cref="Selecting" /> routed event.
		/// </summary>
		/// <param name="e">A <see cref="WizardSelectedPageChangeEventArgs" /> that contains the event data.</param>
		protected internal virtual void OnSelecting(WizardSelectedPageChangeEventArgs e) {
			// The args must carry SelectingEvent.
			this.RaiseEvent(e);
		}
		
		/// <summary>
		/// Raises the <see cref="Unselected" /> routed event.
		/// </summary>
		/// <param name="e">A <see cref="WizardSelectedPageChangeEventArgs" /> that contains the event data.</param>
		protected internal virtual void OnUnselected(WizardSelectedPageChangeEventArgs e) {
			// The args must carry UnselectedEvent.
			this.RaiseEvent(e);
		}

		/// <summary>
		/// Raises the <see cref="Unselecting" /> routed event.
		/// </summary>
		/// <param name="e">A <see cref="WizardSelectedPageChangeEventArgs" /> that contains the event data.</param>
		protected internal virtual void OnUnselecting(WizardSelectedPageChangeEventArgs e) {
			// The args must carry UnselectingEvent.
			this.RaiseEvent(e);
		}

		/// <summary>
		/// Gets or sets the type of page.
		/// </summary>
		public WizardPageType PageType {
			get { return (WizardPageType)this.GetValue(WizardPage.PageTypeProperty); }
			set { this.SetValue(WizardPage.PageTypeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the previous page or workflow step index.
		/// </summary>
		public object PreviousPage {
			// This accepts the same forms as NextPage and goes through the same coercion and
			// validation.
			get { return this.GetValue(WizardPage.PreviousPageProperty); }
			set { this.SetValue(WizardPage.PreviousPageProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the title for this page for display in the window title bar.
		/// </summary>
		[Localizability(LocalizationCategory.Title)]
		public string Title {
			get { return (string)this.GetValue(WizardPage.TitleProperty); }
			set { this.SetValue(WizardPage.TitleProperty, value); }
		}

		/// <summary>
		/// Provides a textual description of the object.
		/// </summary>
		/// <returns>The text name.</returns>
		public override string ToString() {
			if (this.Name != null)
				return "WizardPage[" + this.Name + "]";

			return base.ToString();
		}

		/// <summary>
		/// Gets the <see cref="Wizard"/> that contains this page.
		/// </summary>
		public Wizard Wizard {
			// This is null unless the page is an item container of a Wizard. This covers a
			// detached page and one hosted by some other ItemsControl.
			get  { return (ItemsControl.ItemsControlFromItemContainer(this) as Wizard); }
		}
		
		/// <summary>
		/// Initializes static members of the <see cref="WizardPage"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static WizardPage() {
			// The default style is looked up by the WizardPage type key, so the theme supplies the
			// template, including PART_Header.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardPage), new FrameworkPropertyMetadata(typeof(WizardPage)));
			// Arrow-key navigation cycles inside the page instead of moving out to the wizard's
			// buttons.
			KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(WizardPage), new FrameworkPropertyMetadata(KeyboardNavigationMode.Contained));
			// The page itself takes no focus; Tab goes straight to its content.
			Control.IsTabStopProperty.OverrideMetadata(typeof(WizardPage), new FrameworkPropertyMetadata(false));
			// Tab order is resolved locally within the page before moving on.
			KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(WizardPage), new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
		}
	}
}
