using QuaneniaSoftware.Windows.Controls.Wizard.Automation.Peers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaneniaSoftware.Windows.Controls.Wizard {

	/// <summary>
	/// Represents a wizard: an items control of <see cref="WizardPage"/> objects that shows one page at a time, with Back, Next,
	/// Finish, Cancel and Help buttons driven by <see cref="WizardCommands"/>.
	/// </summary>
	[TemplatePart(Name = ButtonContainerPartName, Type = typeof(WizardButtonContainer))]
	[DefaultEvent("SelectedPageChanged")]
	[DefaultProperty("Items")]
	public class Wizard : ItemsControl {

		// Fields
		private const string ButtonContainerPartName = "PART_ButtonContainer";

		/// <summary>
		/// Names of the pages visited in Stack mode, the most recent first.
		/// </summary>
		private List<string> pageStack = new List<string>();

		//Event Definitions
		/// <summary>
		/// Identifies the Cancel event.
		/// </summary>
		public static readonly RoutedEvent CancelEvent = EventManager.RegisterRoutedEvent("Cancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));

		/// <summary>
		/// Identifies the Finish event.
		/// </summary>
		public static readonly RoutedEvent FinishEvent = EventManager.RegisterRoutedEvent("Finish", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));

		/// <summary>
		/// Identifies the Help event.
		/// </summary>
		public static readonly RoutedEvent HelpEvent = EventManager.RegisterRoutedEvent("Help", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));

		/// <summary>
		/// Identifies the PreviewCancel event.
		/// </summary>
		public static readonly RoutedEvent PreviewCancelEvent = EventManager.RegisterRoutedEvent("PreviewCancel", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(Wizard));

		/// <summary>
		/// Identifies the PreviewFinish event.
		/// </summary>
		public static readonly RoutedEvent PreviewFinishEvent = EventManager.RegisterRoutedEvent("PreviewFinish", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(Wizard));

		/// <summary>
		/// Identifies the PreviewHelp event.
		/// </summary>
		public static readonly RoutedEvent PreviewHelpEvent = EventManager.RegisterRoutedEvent("PreviewHelp", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(Wizard));

		/// <summary>
		/// Identifies the PreviewSelectedPageChanging event.
		/// </summary>
		public static readonly RoutedEvent PreviewSelectedPageChangingEvent = EventManager.RegisterRoutedEvent("PreviewSelectedPageChanging", RoutingStrategy.Tunnel, typeof(EventHandler<WizardSelectedPageChangeEventArgs>), typeof(Wizard));

		/// <summary>
		/// Identifies the SelectedPageChanged event.
		/// </summary>
		public static readonly RoutedEvent SelectedPageChangedEvent = EventManager.RegisterRoutedEvent("SelectedPageChanged", RoutingStrategy.Bubble, typeof(EventHandler<WizardSelectedPageChangeEventArgs>), typeof(Wizard));

		// Dependency Property Definitions
		/// <summary>
		/// Identifies the <see cref="BackButtonEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty BackButtonEnabledProperty = DependencyProperty.Register("BackButtonEnabled", typeof(bool?), typeof(Wizard), new FrameworkPropertyMetadata(null, WizardPage.OnButtonEnabledPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="BackButtonText"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty BackButtonTextProperty = DependencyProperty.Register("BackButtonText", typeof(string), typeof(Wizard), new FrameworkPropertyMetadata("< _Back"));

		/// <summary>
		/// Identifies the <see cref="BackButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty BackButtonVisibleProperty = DependencyProperty.Register("BackButtonVisible", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(true, WizardPage.OnButtonVisiblePropertyChanged));

		/// <summary>
		/// Identifies the <see cref="CancelButtonClosesWindow"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CancelButtonClosesWindowProperty = DependencyProperty.Register("CancelButtonClosesWindow", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the <see cref="CancelButtonEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CancelButtonEnabledProperty = DependencyProperty.Register("CancelButtonEnabled", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(true, WizardPage.OnButtonEnabledPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="CancelButtonText"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CancelButtonTextProperty = DependencyProperty.Register("CancelButtonText", typeof(string), typeof(Wizard), new FrameworkPropertyMetadata("Cancel"));

		/// <summary>
		/// Identifies the <see cref="CancelButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CancelButtonVisibleProperty = DependencyProperty.Register("CancelButtonVisible", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(true, WizardPage.OnButtonVisiblePropertyChanged));

		/// <summary>
		/// Identifies the <see cref="FinishButtonClosesWindow"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FinishButtonClosesWindowProperty = DependencyProperty.Register("FinishButtonClosesWindow", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the <see cref="FinishButtonEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FinishButtonEnabledProperty = DependencyProperty.Register("FinishButtonEnabled", typeof(bool?), typeof(Wizard), new FrameworkPropertyMetadata(null, WizardPage.OnButtonEnabledPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="FinishButtonText"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FinishButtonTextProperty = DependencyProperty.Register("FinishButtonText", typeof(string), typeof(Wizard), new FrameworkPropertyMetadata("_Finish"));

		/// <summary>
		/// Identifies the <see cref="FinishButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty FinishButtonVisibleProperty = DependencyProperty.Register("FinishButtonVisible", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(true, WizardPage.OnButtonVisiblePropertyChanged));

		/// <summary>
		/// Identifies the <see cref="HelpButtonEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HelpButtonEnabledProperty = DependencyProperty.Register("HelpButtonEnabled", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(true, WizardPage.OnButtonEnabledPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="HelpButtonText"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HelpButtonTextProperty = DependencyProperty.Register("HelpButtonText", typeof(string), typeof(Wizard), new FrameworkPropertyMetadata("_Help"));

		/// <summary>
		/// Identifies the <see cref="HelpButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HelpButtonVisibleProperty = DependencyProperty.Register("HelpButtonVisible", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(false, WizardPage.OnButtonVisiblePropertyChanged));

		/// <summary>
		/// Identifies the <see cref="IsWindowDialogResultUpdatingEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsWindowDialogResultUpdatingEnabledProperty = DependencyProperty.Register("IsWindowDialogResultUpdatingEnabled", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(true));

		/// <summary>
		/// Identifies the <see cref="NextButtonEnabled"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NextButtonEnabledProperty = DependencyProperty.Register("NextButtonEnabled", typeof(bool?), typeof(Wizard), new FrameworkPropertyMetadata(null, WizardPage.OnButtonEnabledPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="NextButtonText"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NextButtonTextProperty = DependencyProperty.Register("NextButtonText", typeof(string), typeof(Wizard), new FrameworkPropertyMetadata("_Next >"));

		/// <summary>
		/// Identifies the <see cref="NextButtonVisible"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty NextButtonVisibleProperty = DependencyProperty.Register("NextButtonVisible", typeof(bool), typeof(Wizard), new FrameworkPropertyMetadata(true, WizardPage.OnButtonVisiblePropertyChanged));

		/// <summary>
		/// Identifies the <see cref="PageSequenceType"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PageSequenceTypeProperty = DependencyProperty.Register("PageSequenceType", typeof(WizardPageSequenceType), typeof(Wizard), new FrameworkPropertyMetadata(WizardPageSequenceType.Normal, OnPageSequenceTypePropertyChanged));

		private static readonly DependencyPropertyKey SelectedPagePropertyKey = DependencyProperty.RegisterReadOnly("SelectedPage", typeof(WizardPage), typeof(Wizard), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Identifies the <see cref="SelectedPage"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectedPageProperty = SelectedPagePropertyKey.DependencyProperty;

		/// <summary>
		/// Identifies the <see cref="WindowCancelButton"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WindowCancelButtonProperty = DependencyProperty.Register("WindowCancelButton", typeof(WizardWindowCancelButton), typeof(Wizard), new FrameworkPropertyMetadata(WizardWindowCancelButton.None, OnWindowButtonPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="WindowDefaultButton"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WindowDefaultButtonProperty = DependencyProperty.Register("WindowDefaultButton", typeof(WizardWindowDefaultButton), typeof(Wizard), new FrameworkPropertyMetadata(WizardWindowDefaultButton.None, OnWindowButtonPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="WindowTitle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(string), typeof(Wizard), new FrameworkPropertyMetadata(null, OnWindowTitlePropertyChanged));

		/// <summary>
		/// Identifies the <see cref="WindowTitleBehavior"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty WindowTitleBehaviorProperty = DependencyProperty.Register("WindowTitleBehavior", typeof(WizardWindowTitleBehavior), typeof(Wizard), new FrameworkPropertyMetadata(WizardWindowTitleBehavior.None, OnWindowTitlePropertyChanged));

		// Events
		/// <summary>
		/// Occurs when the wizard is cancelled, after the selected page's Cancel event.
		/// </summary>
		[Description("Occurs when the wizard is cancelled, after the selected page's Cancel event.")]
		public event RoutedEventHandler Cancel {
			add { this.AddHandler(Wizard.CancelEvent, value); }
			remove { this.RemoveHandler(Wizard.CancelEvent, value); }
		}

		/// <summary>
		/// Occurs when the wizard is finished, after the selected page's Finish event.
		/// </summary>
		[Description("Occurs when the wizard is finished, after the selected page's Finish event.")]
		public event RoutedEventHandler Finish {
			add { this.AddHandler(Wizard.FinishEvent, value); }
			remove { this.RemoveHandler(Wizard.FinishEvent, value); }
		}

		/// <summary>
		/// Occurs when help is requested, after the selected page's Help event.
		/// </summary>
		[Description("Occurs when help is requested, after the selected page's Help event.")]
		public event RoutedEventHandler Help {
			add { this.AddHandler(Wizard.HelpEvent, value); }
			remove { this.RemoveHandler(Wizard.HelpEvent, value); }
		}

		/// <summary>
		/// Occurs before the wizard is cancelled; a handler that marks it handled suppresses the page and wizard Cancel events.
		/// </summary>
		[Description("Occurs before the wizard is cancelled.")]
		public event RoutedEventHandler PreviewCancel {
			add { this.AddHandler(Wizard.PreviewCancelEvent, value); }
			remove { this.RemoveHandler(Wizard.PreviewCancelEvent, value); }
		}

		/// <summary>
		/// Occurs before the wizard is finished; a handler that marks it handled suppresses the page and wizard Finish events.
		/// </summary>
		[Description("Occurs before the wizard is finished.")]
		public event RoutedEventHandler PreviewFinish {
			add { this.AddHandler(Wizard.PreviewFinishEvent, value); }
			remove { this.RemoveHandler(Wizard.PreviewFinishEvent, value); }
		}

		/// <summary>
		/// Occurs before help is requested; a handler that marks it handled suppresses the page and wizard Help events.
		/// </summary>
		[Description("Occurs before help is requested.")]
		public event RoutedEventHandler PreviewHelp {
			add { this.AddHandler(Wizard.PreviewHelpEvent, value); }
			remove { this.RemoveHandler(Wizard.PreviewHelpEvent, value); }
		}

		/// <summary>
		/// Occurs before the selected page changes. A handler may cancel the change or set another new page.
		/// </summary>
		[Description("Occurs before the selected page changes.")]
		public event EventHandler<WizardSelectedPageChangeEventArgs> PreviewSelectedPageChanging {
			add { this.AddHandler(Wizard.PreviewSelectedPageChangingEvent, value); }
			remove { this.RemoveHandler(Wizard.PreviewSelectedPageChangingEvent, value); }
		}

		/// <summary>
		/// Occurs after the selected page has changed.
		/// </summary>
		[Description("Occurs after the selected page has changed.")]
		public event EventHandler<WizardSelectedPageChangeEventArgs> SelectedPageChanged {
			add { this.AddHandler(Wizard.SelectedPageChangedEvent, value); }
			remove { this.RemoveHandler(Wizard.SelectedPageChangedEvent, value); }
		}

		/// <summary>
		/// Initializes static members of the <see cref="Wizard"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static Wizard() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
			// The wizard commands register their class bindings on Wizard in their static constructor, which must have run
			// before the first button asks whether it can execute.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(WizardCommands).TypeHandle);
		}

		/// <summary>
		/// Updates the window buttons when the default or cancel button setting changes.
		/// </summary>
		private static void OnWindowButtonPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			((Wizard)obj).UpdateWindowButtons();
		}

		/// <summary>
		/// Updates the window title when the title or its behavior changes.
		/// </summary>
		private static void OnWindowTitlePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			((Wizard)obj).UpdateWindowTitle();
		}

		/// <summary>
		/// Restarts the page stack from the selected page when the sequence type changes.
		/// </summary>
		private static void OnPageSequenceTypePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			Wizard wizard = (Wizard)obj;
			wizard.pageStack.Clear();
			if ((wizard.PageSequenceType == WizardPageSequenceType.Stack) && (wizard.SelectedPage != null))
				wizard.pageStack.Add(wizard.SelectedPage.Name);
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Gets or sets a value indicating whether the back button is enabled.  If <b>null</b>, it is enabled when a previous page exists.
		/// </summary>
		public bool? BackButtonEnabled {
			get { return (bool?)this.GetValue(Wizard.BackButtonEnabledProperty); }
			set { this.SetValue(Wizard.BackButtonEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets the text of the back button.
		/// </summary>
		[Localizability(LocalizationCategory.Button)]
		public string BackButtonText {
			get { return (string)this.GetValue(Wizard.BackButtonTextProperty); }
			set { this.SetValue(Wizard.BackButtonTextProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the back button on pages that do not set it themselves.
		/// </summary>
		public bool BackButtonVisible {
			get { return (bool)this.GetValue(Wizard.BackButtonVisibleProperty); }
			set { this.SetValue(Wizard.BackButtonVisibleProperty, value); }
		}

		/// <summary>
		/// Gets the <see cref="WizardButtonContainer"/> of the template, or <c>null</c> before the template is applied.
		/// </summary>
		public WizardButtonContainer ButtonContainer {
			get { return this.GetTemplateChild(Wizard.ButtonContainerPartName) as WizardButtonContainer; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the cancel command closes the window that hosts the wizard.
		/// </summary>
		public bool CancelButtonClosesWindow {
			get { return (bool)this.GetValue(Wizard.CancelButtonClosesWindowProperty); }
			set { this.SetValue(Wizard.CancelButtonClosesWindowProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the cancel button is enabled on pages that do not set it themselves.
		/// </summary>
		public bool CancelButtonEnabled {
			get { return (bool)this.GetValue(Wizard.CancelButtonEnabledProperty); }
			set { this.SetValue(Wizard.CancelButtonEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets the text of the cancel button.
		/// </summary>
		[Localizability(LocalizationCategory.Button)]
		public string CancelButtonText {
			get { return (string)this.GetValue(Wizard.CancelButtonTextProperty); }
			set { this.SetValue(Wizard.CancelButtonTextProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the cancel button on pages that do not set it themselves.
		/// </summary>
		public bool CancelButtonVisible {
			get { return (bool)this.GetValue(Wizard.CancelButtonVisibleProperty); }
			set { this.SetValue(Wizard.CancelButtonVisibleProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the finish command closes the window that hosts the wizard.
		/// </summary>
		public bool FinishButtonClosesWindow {
			get { return (bool)this.GetValue(Wizard.FinishButtonClosesWindowProperty); }
			set { this.SetValue(Wizard.FinishButtonClosesWindowProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the finish button is enabled.  If <b>null</b>, it is enabled on the last page.
		/// </summary>
		public bool? FinishButtonEnabled {
			get { return (bool?)this.GetValue(Wizard.FinishButtonEnabledProperty); }
			set { this.SetValue(Wizard.FinishButtonEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets the text of the finish button.
		/// </summary>
		[Localizability(LocalizationCategory.Button)]
		public string FinishButtonText {
			get { return (string)this.GetValue(Wizard.FinishButtonTextProperty); }
			set { this.SetValue(Wizard.FinishButtonTextProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the finish button on pages that do not set it themselves.
		/// </summary>
		public bool FinishButtonVisible {
			get { return (bool)this.GetValue(Wizard.FinishButtonVisibleProperty); }
			set { this.SetValue(Wizard.FinishButtonVisibleProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the help button is enabled on pages that do not set it themselves.
		/// </summary>
		public bool HelpButtonEnabled {
			get { return (bool)this.GetValue(Wizard.HelpButtonEnabledProperty); }
			set { this.SetValue(Wizard.HelpButtonEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets the text of the help button.
		/// </summary>
		[Localizability(LocalizationCategory.Button)]
		public string HelpButtonText {
			get { return (string)this.GetValue(Wizard.HelpButtonTextProperty); }
			set { this.SetValue(Wizard.HelpButtonTextProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the help button on pages that do not set it themselves.
		/// </summary>
		public bool HelpButtonVisible {
			get { return (bool)this.GetValue(Wizard.HelpButtonVisibleProperty); }
			set { this.SetValue(Wizard.HelpButtonVisibleProperty, value); }
		}

		/// <summary>
		/// Gets a value indicating whether the wizard is hosted by a designer.
		/// </summary>
		public bool InDesignMode {
			get { return DesignerProperties.GetIsInDesignMode(this); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether closing the host window on finish or cancel also sets its dialog result.
		/// </summary>
		public bool IsWindowDialogResultUpdatingEnabled {
			get { return (bool)this.GetValue(Wizard.IsWindowDialogResultUpdatingEnabledProperty); }
			set { this.SetValue(Wizard.IsWindowDialogResultUpdatingEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the next button is enabled.  If <b>null</b>, it is enabled when a next page exists.
		/// </summary>
		public bool? NextButtonEnabled {
			get { return (bool?)this.GetValue(Wizard.NextButtonEnabledProperty); }
			set { this.SetValue(Wizard.NextButtonEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets the text of the next button.
		/// </summary>
		[Localizability(LocalizationCategory.Button)]
		public string NextButtonText {
			get { return (string)this.GetValue(Wizard.NextButtonTextProperty); }
			set { this.SetValue(Wizard.NextButtonTextProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the next button on pages that do not set it themselves.
		/// </summary>
		public bool NextButtonVisible {
			get { return (bool)this.GetValue(Wizard.NextButtonVisibleProperty); }
			set { this.SetValue(Wizard.NextButtonVisibleProperty, value); }
		}

		/// <summary>
		/// Gets or sets how the previous page is determined.
		/// </summary>
		public WizardPageSequenceType PageSequenceType {
			get { return (WizardPageSequenceType)this.GetValue(Wizard.PageSequenceTypeProperty); }
			set { this.SetValue(Wizard.PageSequenceTypeProperty, value); }
		}

		/// <summary>
		/// Gets the names of the pages visited in <see cref="WizardPageSequenceType.Stack"/> mode, the most recent at index 0.
		/// </summary>
		public IList<string> PageStack {
			get { return this.pageStack; }
		}

		/// <summary>
		/// Gets the index of the selected page within <see cref="ItemsControl.Items"/>, or -1 if no page is selected.
		/// </summary>
		public int SelectedIndex {
			get { return (this.SelectedPage != null) ? this.Items.IndexOf(this.SelectedPage) : -1; }
		}

		/// <summary>
		/// Gets or sets the selected page. Setting it navigates forward or backward, depending on the position of the new page.
		/// </summary>
		public WizardPage SelectedPage {
			get { return (WizardPage)this.GetValue(Wizard.SelectedPageProperty); }
			set {
				WizardPageSelectionFlags flags = WizardPageSelectionFlags.ForwardProgress;
				if ((value != null) && (this.Items.IndexOf(value) < this.SelectedIndex))
					flags = WizardPageSelectionFlags.BackwardProgress;
				this.SetSelectedPage(value, flags);
			}
		}

		/// <summary>
		/// Gets or sets which of the wizard's buttons acts as the cancel button of the window (the Esc key).
		/// </summary>
		public WizardWindowCancelButton WindowCancelButton {
			get { return (WizardWindowCancelButton)this.GetValue(Wizard.WindowCancelButtonProperty); }
			set { this.SetValue(Wizard.WindowCancelButtonProperty, value); }
		}

		/// <summary>
		/// Gets or sets which of the wizard's buttons acts as the default button of the window (the Enter key).
		/// </summary>
		public WizardWindowDefaultButton WindowDefaultButton {
			get { return (WizardWindowDefaultButton)this.GetValue(Wizard.WindowDefaultButtonProperty); }
			set { this.SetValue(Wizard.WindowDefaultButtonProperty, value); }
		}

		/// <summary>
		/// Gets or sets the window title used when <see cref="WindowTitleBehavior"/> is <see cref="WizardWindowTitleBehavior.Custom"/>.
		/// </summary>
		[Localizability(LocalizationCategory.Title)]
		public string WindowTitle {
			get { return (string)this.GetValue(Wizard.WindowTitleProperty); }
			set { this.SetValue(Wizard.WindowTitleProperty, value); }
		}

		/// <summary>
		/// Gets or sets how the title of the host window is determined.
		/// </summary>
		public WizardWindowTitleBehavior WindowTitleBehavior {
			get { return (WizardWindowTitleBehavior)this.GetValue(Wizard.WindowTitleBehaviorProperty); }
			set { this.SetValue(Wizard.WindowTitleBehaviorProperty, value); }
		}

		/// <summary>
		/// Returns the window that hosts the wizard.
		/// </summary>
		/// <returns>The host <see cref="Window"/>, or <c>null</c>.</returns>
		internal Window FindWindow() {
			return Window.GetWindow(this);
		}

		/// <summary>
		/// Returns the page with the specified name.
		/// </summary>
		/// <param name="name">The name of the page.</param>
		/// <returns>The first <see cref="WizardPage"/> whose name matches, or <c>null</c>.</returns>
		public WizardPage FindWizardPage(string name) {
			foreach (object item in this.Items) {
				WizardPage page = item as WizardPage;
				if ((page != null) && (page.Name == name))
					return page;
			}
			return null;
		}

		/// <summary>
		/// Returns the page next to the specified index.
		/// </summary>
		/// <param name="index">The index to start from; it is not itself considered. -1 starts before the first item.</param>
		/// <param name="forward"><c>true</c> to search toward the end; <c>false</c> to search toward the start.</param>
		/// <param name="wrap"><c>true</c> to continue at the other end once an end is reached.</param>
		/// <returns>The <see cref="WizardPage"/> found, or <c>null</c>.</returns>
		public WizardPage FindNextWizardPage(int index, bool forward, bool wrap) {
			int count = this.Items.Count;
			for (int step = 1; step <= count; step++) {
				int pageIndex = forward ? index + step : index - step;
				if ((pageIndex < 0) || (pageIndex >= count)) {
					if (!wrap)
						return null;
					pageIndex = ((pageIndex % count) + count) % count;
				}
				if (pageIndex == index)
					return null;
				WizardPage page = this.Items[pageIndex] as WizardPage;
				if (page != null)
					return page;
			}
			return null;
		}

		/// <summary>
		/// Selects the specified page, as the <see cref="WizardCommands.GoToPage"/> command does.
		/// </summary>
		/// <param name="page">A page of this wizard.</param>
		public void GoToPage(WizardPage page) {
			if ((page != null) && (this.Items.Contains(page)))
				this.SetSelectedPage(page, WizardPageSelectionFlags.ForwardProgress | WizardPageSelectionFlags.GoToPageCommand);
		}

		/// <summary>
		/// Selects the specified page. The change first raises <see cref="PreviewSelectedPageChanging"/>, then the old page's
		/// Unselecting and the new page's Selecting events; any of them may cancel it, and the first two may set another new page.
		/// After the change the old page's Unselected, the new page's Selected and the wizard's <see cref="SelectedPageChanged"/>
		/// events are raised.
		/// </summary>
		/// <param name="page">A page of this wizard, or <c>null</c> to select none.</param>
		/// <param name="flags">A combination of <see cref="WizardPageSelectionFlags"/> describing the change.</param>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "flags")]
		public void SetSelectedPage(WizardPage page, WizardPageSelectionFlags flags) {
			WizardPage oldPage = this.SelectedPage;
			if (page == oldPage)
				return;
			if ((page != null) && (!this.Items.Contains(page)))
				throw new ArgumentException("The page is not an item of this wizard.", "page");

			WizardSelectedPageChangeEventArgs e = new WizardSelectedPageChangeEventArgs(oldPage, page, flags, Wizard.PreviewSelectedPageChangingEvent);
			this.RaiseEvent(e);
			if ((e.Cancel) || (!this.IsSelectablePage(e.NewSelectedPage, oldPage)))
				return;
			page = e.NewSelectedPage;

			if (oldPage != null) {
				e = new WizardSelectedPageChangeEventArgs(oldPage, page, flags, WizardPage.UnselectingEvent);
				oldPage.OnUnselecting(e);
				if ((e.Cancel) || (!this.IsSelectablePage(e.NewSelectedPage, oldPage)))
					return;
				page = e.NewSelectedPage;
			}
			if (page != null) {
				e = new WizardSelectedPageChangeEventArgs(oldPage, page, flags, WizardPage.SelectingEvent);
				page.OnSelecting(e);
				if (e.Cancel)
					return;
			}

			// Back and backtrack have already brought the new page to the top of the stack
			if ((this.PageSequenceType == WizardPageSequenceType.Stack) && (page != null) &&
				((flags & (WizardPageSelectionFlags.PreviousPageCommand | WizardPageSelectionFlags.BacktrackToPageCommand)) == 0))
				this.pageStack.Insert(0, page.Name);

			this.SetValue(Wizard.SelectedPagePropertyKey, page);
			if (page != null)
				page.UpdateButtonVisibility();
			this.UpdateWindowTitle();
			this.UpdateWindowButtons();
			CommandManager.InvalidateRequerySuggested();

			if (oldPage != null)
				oldPage.OnUnselected(new WizardSelectedPageChangeEventArgs(oldPage, page, flags, WizardPage.UnselectedEvent));
			if (page != null)
				page.OnSelected(new WizardSelectedPageChangeEventArgs(oldPage, page, flags, WizardPage.SelectedEvent));
			this.RaiseAutomationSelectionEvents(oldPage, page);
			this.OnSelectedPageChanged(new WizardSelectedPageChangeEventArgs(oldPage, page, flags, Wizard.SelectedPageChangedEvent));
		}

		/// <summary>
		/// Returns whether a handler's choice of new page can be selected: another page of this wizard, or none.
		/// </summary>
		private bool IsSelectablePage(WizardPage page, WizardPage oldPage) {
			return (page != oldPage) && ((page == null) || (this.Items.Contains(page)));
		}

		/// <summary>
		/// Tells UI Automation clients that the selection moved, if they have asked for the wizard's peer.
		/// </summary>
		private void RaiseAutomationSelectionEvents(WizardPage oldPage, WizardPage newPage) {
			WizardAutomationPeer wizardPeer = UIElementAutomationPeer.FromElement(this) as WizardAutomationPeer;
			if ((wizardPeer == null) || (this.ButtonContainer == null))
				return;
			List<AutomationPeer> children = wizardPeer.GetChildren();
			if (children == null)
				return;
			foreach (AutomationPeer child in children) {
				WizardPageAutomationPeer pagePeer = child as WizardPageAutomationPeer;
				if (pagePeer == null)
					continue;
				if (pagePeer.WizardPage == newPage) {
					pagePeer.RaiseAutomationIsSelectedChanged();
					pagePeer.RaiseAutomationSelectionItemPatternOnElementSelected();
				}
				else if (pagePeer.WizardPage == oldPage)
					pagePeer.RaiseAutomationIsSelectedChanged();
			}
		}

		/// <summary>
		/// Raises the <see cref="SelectedPageChanged"/> routed event.
		/// </summary>
		/// <param name="e">A <see cref="WizardSelectedPageChangeEventArgs"/> that contains the event data.</param>
		protected virtual void OnSelectedPageChanged(WizardSelectedPageChangeEventArgs e) {
			this.RaiseEvent(e);
		}

		/// <summary>
		/// Sets the default and cancel buttons of the window according to <see cref="WindowDefaultButton"/> and <see cref="WindowCancelButton"/>.
		/// </summary>
		internal void UpdateWindowButtons() {
			WizardButtonContainer buttonContainer = this.ButtonContainer;
			if (buttonContainer == null)
				return;

			Button nextButton = buttonContainer.NextButton as Button;
			Button finishButton = buttonContainer.FinishButton as Button;
			Button cancelButton = buttonContainer.CancelButton as Button;
			WizardPage page = this.SelectedPage;
			bool isNextShown = (page == null) || (page.NextButtonVisibility == Visibility.Visible);
			bool isFinishShown = (page == null) || (page.FinishButtonVisibility == Visibility.Visible);

			Button defaultButton = null;
			switch (this.WindowDefaultButton) {
				case WizardWindowDefaultButton.Next:
					defaultButton = nextButton;
					break;
				case WizardWindowDefaultButton.Finish:
					defaultButton = finishButton;
					break;
				case WizardWindowDefaultButton.FinishThenNext:
					defaultButton = isFinishShown ? finishButton : nextButton;
					break;
				case WizardWindowDefaultButton.NextThenFinish:
					defaultButton = isNextShown ? nextButton : finishButton;
					break;
			}
			if (nextButton != null)
				nextButton.IsDefault = (defaultButton == nextButton);
			if (finishButton != null)
				finishButton.IsDefault = (defaultButton == finishButton);
			if (cancelButton != null)
				cancelButton.IsCancel = (this.WindowCancelButton == WizardWindowCancelButton.Cancel);
		}

		/// <summary>
		/// Sets the title of the host window according to <see cref="WindowTitleBehavior"/>. A missing title leaves the window's title as it is.
		/// </summary>
		internal void UpdateWindowTitle() {
			string title = null;
			switch (this.WindowTitleBehavior) {
				case WizardWindowTitleBehavior.PageTitle:
					title = (this.SelectedPage != null) ? this.SelectedPage.Title : null;
					break;
				case WizardWindowTitleBehavior.PageCaption:
					title = (this.SelectedPage != null) ? this.SelectedPage.Caption : null;
					break;
				case WizardWindowTitleBehavior.Custom:
					title = this.WindowTitle;
					break;
			}
			if (title != null) {
				Window window = this.FindWindow();
				if (window != null)
					window.Title = title;
			}
		}

		/// <summary>
		/// Returns a new <see cref="WizardPage"/> to hold an item that is not a page.
		/// </summary>
		/// <returns>A new <see cref="WizardPage"/>.</returns>
		protected override DependencyObject GetContainerForItemOverride() {
			return new WizardPage();
		}

		/// <summary>
		/// Returns a value indicating whether the item is its own container.
		/// </summary>
		/// <param name="item">The item to check.</param>
		/// <returns><c>true</c> if the item is a <see cref="WizardPage"/>; otherwise, <c>false</c>.</returns>
		protected override bool IsItemItsOwnContainerOverride(object item) {
			return (item is WizardPage);
		}

		/// <summary>
		/// Selects the first page once the wizard and its pages have been initialized.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnInitialized(EventArgs e) {
			base.OnInitialized(e);
			this.EnsureSelectedPage();
		}

		/// <summary>
		/// Keeps the selection on a page of the wizard when pages are added or removed after initialization.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e) {
			base.OnItemsChanged(e);
			if (this.IsInitialized)
				this.EnsureSelectedPage();
		}

		/// <summary>
		/// Selects the first page when no page of the wizard is selected.
		/// </summary>
		private void EnsureSelectedPage() {
			WizardPage page = this.SelectedPage;
			if ((page != null) && (this.Items.Contains(page)))
				return;
			if (page != null)
				this.SetValue(Wizard.SelectedPagePropertyKey, null);
			page = this.FindNextWizardPage(-1, true, false);
			if (page != null)
				this.SetSelectedPage(page, WizardPageSelectionFlags.ForwardProgress);
		}

		/// <summary>
		/// Updates the window buttons once the template is applied.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();
			this.UpdateWindowButtons();
		}

		/// <summary>
		/// Returns class-specific <see cref="AutomationPeer"/> implementations for the Wizard infrastructure.
		/// </summary>
		/// <returns>The <see cref="AutomationPeer"/> subclass to return.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new WizardAutomationPeer(this);
		}
	}
}
