using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace QuaneniaSoftware.Windows.Controls.Wizard {
	/// <summary>
	/// Provides a set of <see cref="RoutedCommand"/> instances.
	/// </summary>
	public static class WizardCommands {

		private static RoutedCommand backtrackToPage;
		private static RoutedCommand cancel;
		private static RoutedCommand finish;
		private static RoutedCommand goToPage;
		private static RoutedCommand help;
		private static RoutedCommand nextPage;
		private static RoutedCommand previousPage;

		/// <summary>
		/// Initializes static members of the <see cref="WizardCommands"/> class.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static WizardCommands() {
			// BacktrackToPage shares its handlers with GoToPage; goToPage_Execute tells the two
			// apart by comparing e.Command.
			backtrackToPage = new RoutedCommand("BacktrackToPage", typeof(Wizard));
			// Class bindings are registered on Wizard, so every Wizard instance handles these
			// commands without any per-instance binding.
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(backtrackToPage, goToPage_Execute, goToPage_CanExecute));

			cancel = new RoutedCommand("Cancel", typeof(Wizard));
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(cancel, cancel_Execute, cancel_CanExecute));

			finish = new RoutedCommand("Finish", typeof(Wizard));
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(finish, finish_Execute, finish_CanExecute));

			goToPage = new RoutedCommand("GoToPage", typeof(Wizard));
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(goToPage, goToPage_Execute, goToPage_CanExecute));

			help = new RoutedCommand("Help", typeof(Wizard));
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(help, help_Execute, help_CanExecute));

			nextPage = new RoutedCommand("NextPage", typeof(Wizard));
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(nextPage, nextPage_Execute, nextPage_CanExecute));

			previousPage = new RoutedCommand("PreviousPage", typeof(Wizard));
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(previousPage, previousPage_Execute, previousPage_CanExecute));
		}

		/// <summary>
		/// Occurs when a cancel CanExecute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="CanExecuteRoutedEventArgs"/> that contains the event data.</param>
		private static void cancel_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			if ((wizard == null) || (wizard.SelectedPage == null))
				e.CanExecute = false;
			else if (wizard.SelectedPage.CancelButtonEnabled.HasValue)
				e.CanExecute = wizard.SelectedPage.CancelButtonEnabled.Value;
			else
				e.CanExecute = wizard.CancelButtonEnabled;
		}

		/// <summary>
		/// Occurs when a cancel Execute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="ExecutedRoutedEventArgs"/> that contains the event data.</param>
		private static void cancel_Execute(object sender, ExecutedRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			if (wizard != null) {
				// The same args object is reused through three stages: the wizard preview, then
				// the selected page, then the wizard event. Setting Handled at any stage stops the
				// stages after it.
				RoutedEventArgs routedEventArgs = new RoutedEventArgs(Wizard.PreviewCancelEvent, wizard);
				wizard.RaiseEvent(routedEventArgs);

				if (!routedEventArgs.Handled) {
					if (wizard.SelectedPage != null) {
						routedEventArgs.RoutedEvent = WizardPage.CancelEvent;
						routedEventArgs.Source = wizard.SelectedPage;
						wizard.SelectedPage.OnCancel(routedEventArgs);
					}
					
					if (!routedEventArgs.Handled) {
						routedEventArgs.RoutedEvent = Wizard.CancelEvent;
						routedEventArgs.Source = wizard;
						wizard.RaiseEvent(routedEventArgs);
					}
				}

				// The window is closed even when a handler marked the cancel as handled. Handled
				// only suppresses the later events, not the close.
				if ((wizard.CancelButtonClosesWindow) && (!BrowserInteropHelper.IsBrowserHosted)) {
					System.Windows.Window hostWindow = wizard.FindWindow();
					if (hostWindow != null) {
						// Setting DialogResult throws InvalidOperationException when the window
						// was not shown with ShowDialog. Swallowing it lets Close still run.
						try {
							if (wizard.IsWindowDialogResultUpdatingEnabled)
								hostWindow.DialogResult = false;
						}
						catch (System.InvalidOperationException) { }
						hostWindow.Close();
					}
				}
			}
		}

		/// <summary>
		/// Occurs when a finish CanExecute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="CanExecuteRoutedEventArgs"/> that contains the event data.</param>
		private static void finish_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			// Precedence is the page override, then the wizard override, then the default. By
			// default Finish is enabled only on the last item, for example SelectedIndex 4 of 5
			// items.
			if ((wizard == null) || (wizard.SelectedPage == null))
				e.CanExecute = false;
			else if (wizard.SelectedPage.FinishButtonEnabled.HasValue)
				e.CanExecute = wizard.SelectedPage.FinishButtonEnabled.Value;
			else if (wizard.FinishButtonEnabled.HasValue)
				e.CanExecute = wizard.FinishButtonEnabled.Value;
			else
				e.CanExecute = wizard.SelectedIndex == wizard.Items.Count - 1;
		}

		/// <summary>
		/// Occurs when a finish Execute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="ExecutedRoutedEventArgs"/> that contains the event data.</param>
		private static void finish_Execute(object sender, ExecutedRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			if (wizard != null) {
				RoutedEventArgs routedEventArgs = new RoutedEventArgs(Wizard.PreviewFinishEvent, wizard);
				wizard.RaiseEvent(routedEventArgs);

				if (!routedEventArgs.Handled) {
					if (wizard.SelectedPage != null) {
						routedEventArgs.RoutedEvent = WizardPage.FinishEvent;
						routedEventArgs.Source = wizard.SelectedPage;
						wizard.SelectedPage.OnFinish(routedEventArgs);
					}
					
					if (!routedEventArgs.Handled) {
						routedEventArgs.RoutedEvent = Wizard.FinishEvent;
						routedEventArgs.Source = wizard;
						wizard.RaiseEvent(routedEventArgs);
					}
				}

				// As with cancel, the close happens regardless of Handled. DialogResult is true
				// here, where cancel sets false.
				if ((wizard.FinishButtonClosesWindow) && (!BrowserInteropHelper.IsBrowserHosted)) {
					System.Windows.Window hostWindow = wizard.FindWindow();
					if (hostWindow != null) {
						try {
							if (wizard.IsWindowDialogResultUpdatingEnabled)
								hostWindow.DialogResult = true;
						}
						catch (System.InvalidOperationException) { }
						hostWindow.Close();
					}
				}
			}
		}

		/// <summary>
		/// Occurs when a goToPage CanExecute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="CanExecuteRoutedEventArgs"/> that contains the event data.</param>
		private static void goToPage_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			if ((wizard == null) || (wizard.SelectedPage == null))
				e.CanExecute = false;
			else if (e.Parameter is WizardPage)
				e.CanExecute = wizard.Items.Contains(e.Parameter);
			else if ((e.Parameter is string) || (e.Parameter is int)) {
				// An int parameter goes through ToString and TryParse, so it takes the same index
				// path as a numeric string. A string that does not parse is treated as a page
				// name.
				int pageIndex = -1;
				if (int.TryParse(e.Parameter.ToString(), out pageIndex))
					e.CanExecute = (pageIndex >= 0) && (pageIndex < wizard.Items.Count);
				else
					e.CanExecute = (wizard.FindWizardPage((string)e.Parameter) != null);
			}
			else
				e.CanExecute = false;
		}

		/// <summary>
		/// Occurs when a goToPage Execute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="ExecutedRoutedEventArgs"/> that contains the event data.</param>
		private static void goToPage_Execute(object sender, ExecutedRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			if (wizard != null) {
				WizardPage page = null;
				if (e.Parameter is WizardPage)
					page = (WizardPage)e.Parameter;
				else if ((e.Parameter is string) || (e.Parameter is int)) {
					int pageIndex = -1;
					// Execute does not check the index range itself; it relies on CanExecute
					// having rejected indexes outside 0..Count-1.
					if (int.TryParse(e.Parameter.ToString(), out pageIndex))
						page = (WizardPage)wizard.Items[pageIndex];
					else
						page = wizard.FindWizardPage((string)e.Parameter);
				}

				if (page != null) {
					if (e.Command == WizardCommands.BacktrackToPage) {
						// PageStack keeps the most recent page at index 0. Removing the entries in
						// front of the target leaves the target on top. For example, with a stack
						// of [C, B, A] and target A at index 2, two removals leave [A].
						if ((wizard.PageSequenceType == WizardPageSequenceType.Stack) && (wizard.PageStack.Count > 0)) {
							// If the page's name is not on the stack, IndexOf returns -1 and the
							// loop removes nothing.
							int pageIndexPriorToSelectedPage = wizard.PageStack.IndexOf(page.Name);
							while (pageIndexPriorToSelectedPage-- > 0)
								wizard.PageStack.RemoveAt(0);
						}
						// Backtracking is flagged as backward progress, while GoToPage below is
						// flagged as forward.
						wizard.SetSelectedPage(page, WizardPageSelectionFlags.BackwardProgress | WizardPageSelectionFlags.BacktrackToPageCommand);
					}
					else
						wizard.SetSelectedPage(page, WizardPageSelectionFlags.ForwardProgress | WizardPageSelectionFlags.GoToPageCommand);
				}
			}
		}

		/// <summary>
		/// Occurs when a help CanExecute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="CanExecuteRoutedEventArgs"/> that contains the event data.</param>
		private static void help_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			if ((wizard == null) || (wizard.SelectedPage == null))
				e.CanExecute = false;
			else if (wizard.SelectedPage.HelpButtonEnabled.HasValue)
				e.CanExecute = wizard.SelectedPage.HelpButtonEnabled.Value;
			else
				e.CanExecute = wizard.HelpButtonEnabled;
		}

		/// <summary>
		/// Occurs when a help Execute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="ExecutedRoutedEventArgs"/> that contains the event data.</param>
		private static void help_Execute(object sender, ExecutedRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			if (wizard != null) {
				RoutedEventArgs routedEventArgs = new RoutedEventArgs(Wizard.PreviewHelpEvent, wizard);
				wizard.RaiseEvent(routedEventArgs);

				if (!routedEventArgs.Handled) {
					if (wizard.SelectedPage != null) {
						routedEventArgs.RoutedEvent = WizardPage.HelpEvent;
						routedEventArgs.Source = wizard.SelectedPage;
						wizard.SelectedPage.OnHelp(routedEventArgs);
					}
					
					if (!routedEventArgs.Handled) {
						routedEventArgs.RoutedEvent = Wizard.HelpEvent;
						routedEventArgs.Source = wizard;
						wizard.RaiseEvent(routedEventArgs);
					}
				}
			}
		}

		/// <summary>
		/// Occurs when an nextPage CanExecute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="CanExecuteRoutedEventArgs"/> that contains the event data.</param>
		private static void nextPage_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			// The order of checks is the page override, then the wizard override, then the page's
			// explicit NextPage, then the next item found by FindNextWizardPage.
			if ((wizard == null) || (wizard.SelectedPage == null))
				e.CanExecute = false;
			else if (wizard.SelectedPage.NextButtonEnabled.HasValue)
				e.CanExecute = wizard.SelectedPage.NextButtonEnabled.Value;
			else if (wizard.NextButtonEnabled.HasValue)
				e.CanExecute = wizard.NextButtonEnabled.Value;
			else if (wizard.SelectedPage.NextPage is WizardPage)
				e.CanExecute = wizard.Items.Contains(wizard.SelectedPage.NextPage);
			else if ((wizard.SelectedPage.NextPage is string) || (wizard.SelectedPage.NextPage is int)) {
				int pageIndex = -1;
				if (int.TryParse(wizard.SelectedPage.NextPage.ToString(), out pageIndex))
					e.CanExecute = (pageIndex >= 0) && (pageIndex < wizard.Items.Count);
				else
					e.CanExecute = (wizard.FindWizardPage((string)wizard.SelectedPage.NextPage) != null);
			}
			else
				e.CanExecute = (wizard.FindNextWizardPage(wizard.SelectedIndex, true, false) != null);
		}

		/// <summary>
		/// Occurs when an nextPage Execute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="ExecutedRoutedEventArgs"/> that contains the event data.</param>
		private static void nextPage_Execute(object sender, ExecutedRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			if ((wizard != null) && (wizard.SelectedPage != null)) {
				WizardPage page = null;
				if (wizard.SelectedPage.NextPage is WizardPage)
					page = (WizardPage)wizard.SelectedPage.NextPage;
				else if ((wizard.SelectedPage.NextPage is string) || (wizard.SelectedPage.NextPage is int)) {
					int pageIndex = -1;
					if (int.TryParse(wizard.SelectedPage.NextPage.ToString(), out pageIndex))
						page = (WizardPage)wizard.Items[pageIndex];
					else
						page = wizard.FindWizardPage((string)wizard.SelectedPage.NextPage);
				}
				else
					page = wizard.FindNextWizardPage(wizard.SelectedIndex, true, false);

				if (page != null)
					wizard.SetSelectedPage(page, WizardPageSelectionFlags.ForwardProgress | WizardPageSelectionFlags.NextPageCommand);
			}
		}

		/// <summary>
		/// Occurs when an previousPage CanExecute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="CanExecuteRoutedEventArgs"/> that contains the event data.</param>
		private static void previousPage_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			if ((wizard == null) || (wizard.SelectedPage == null))
				e.CanExecute = false;
			else if (wizard.SelectedPage.BackButtonEnabled.HasValue)
				e.CanExecute = wizard.SelectedPage.BackButtonEnabled.Value;
			else if (wizard.BackButtonEnabled.HasValue)
				e.CanExecute = wizard.BackButtonEnabled.Value;
			else if (wizard.PageSequenceType == WizardPageSequenceType.Stack)
				e.CanExecute = wizard.PageStack.Count > 1;
			else if (wizard.SelectedPage.PreviousPage is WizardPage)
				e.CanExecute = wizard.Items.Contains(wizard.SelectedPage.PreviousPage);
			else if ((wizard.SelectedPage.PreviousPage is string) || (wizard.SelectedPage.PreviousPage is int)) {
				int pageIndex = -1;
				if (int.TryParse(wizard.SelectedPage.PreviousPage.ToString(), out pageIndex))
					e.CanExecute = (pageIndex >= 0) && (pageIndex < wizard.Items.Count);
				else
					e.CanExecute = (wizard.FindWizardPage((string)wizard.SelectedPage.PreviousPage) != null);
			}
			else
				e.CanExecute = (wizard.FindNextWizardPage(wizard.SelectedIndex, false, false) != null);
		}

		/// <summary>
		/// Occurs when an previousPage Execute request is raised.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">A <see cref="ExecutedRoutedEventArgs"/> that contains the event data.</param>
		private static void previousPage_Execute(object sender, ExecutedRoutedEventArgs e) {
			Wizard wizard = sender as Wizard;
			if (wizard != null) {
				WizardPage page = null;
				// This branch pops the current page and then reads the new top, if one remains.
				if (wizard.PageSequenceType == WizardPageSequenceType.Stack) {
					if (wizard.PageStack.Count > 0)
						wizard.PageStack.RemoveAt(0);
					if (wizard.PageStack.Count > 0)
						page = wizard.FindWizardPage(wizard.PageStack[0]);
					// If the top entry's name no longer matches a page, the first item is used
					// instead.
					if ((page == null) && (wizard.Items.Count > 0))
						page = (WizardPage)wizard.Items[0];
				}
				else {
					// Outside Stack mode, SelectedPage is read without a null check here, unlike
					// nextPage_Execute. This path depends on CanExecute having returned false when
					// no page is selected.
					if (wizard.SelectedPage.PreviousPage is WizardPage)
						page = (WizardPage)wizard.SelectedPage.PreviousPage;
					else if ((wizard.SelectedPage.PreviousPage is string) || (wizard.SelectedPage.PreviousPage is int)) {
						int pageIndex = -1;
						if (int.TryParse(wizard.SelectedPage.PreviousPage.ToString(), out pageIndex))
							page = (WizardPage)wizard.Items[pageIndex];
						else
							page = wizard.FindWizardPage((string)wizard.SelectedPage.PreviousPage);
					}
					else
						page = wizard.FindNextWizardPage(wizard.SelectedIndex, false, false);
				}
				
				if (page != null)
					wizard.SetSelectedPage(page, WizardPageSelectionFlags.BackwardProgress | WizardPageSelectionFlags.PreviousPageCommand);
			}
		}

		/// <summary>
		/// Gets the navigate to page <see cref="RoutedCommand"/>.
		/// </summary>
		/// <value>The navigate to page <see cref="RoutedCommand"/>.</value>
		public static RoutedCommand BacktrackToPage {
			get {
				return backtrackToPage;
			}
		}

		/// <summary>
		/// Gets the cancel <see cref="RoutedCommand"/>.
		/// </summary>
		/// <value>The cancel <see cref="RoutedCommand"/>.</value>
		public static RoutedCommand Cancel {
			get {
				return cancel;
			}
		}

		/// <summary>
		/// Gets the finish <see cref="RoutedCommand"/>.
		/// </summary>
		/// <value>The finish <see cref="RoutedCommand"/>.</value>
		public static RoutedCommand Finish {
			get {
				return finish;
			}
		}

		/// <summary>
		/// Gets the navigate to page <see cref="RoutedCommand"/>.
		/// </summary>
		/// <value>The navigate to page <see cref="RoutedCommand"/>.</value>
		public static RoutedCommand GoToPage {
			get {
				return goToPage;
			}
		}

		/// <summary>
		/// Gets the help <see cref="RoutedCommand"/>.
		/// </summary>
		/// <value>The help <see cref="RoutedCommand"/>.</value>
		public static RoutedCommand Help {
			get {
				return help;
			}
		}

		/// <summary>
		/// Gets the next page <see cref="RoutedCommand"/>.
		/// </summary>
		/// <value>The next page <see cref="RoutedCommand"/>.</value>
		public static RoutedCommand NextPage {
			get {
				return nextPage;
			}
		}

		/// <summary>
		/// Gets the previous page <see cref="RoutedCommand"/>.
		/// </summary>
		/// <value>The previous page <see cref="RoutedCommand"/>.</value>
		public static RoutedCommand PreviousPage {
			get {
				return previousPage;
			}
		}
	}
}
