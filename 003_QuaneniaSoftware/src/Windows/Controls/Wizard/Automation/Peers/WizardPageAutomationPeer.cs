using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Automation.Peers {
	/// <summary>
	/// Represents an automation peer for the <see cref="QuaneniaSoftware.Windows.Controls.Wizard.WizardPage"/> control.
	/// </summary>
	public class WizardPageAutomationPeer : ItemAutomationPeer, ISelectionItemProvider {

		/// <summary>
		/// Initializes a new instance of the <see cref="WizardPageAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The <see cref="WizardPage"/> that is associated with this <see cref="WizardPageAutomationPeer"/>.</param>
		/// <param name="wizardAutomationPeer">The wizard automation peer.</param>
		public WizardPageAutomationPeer(object owner, WizardAutomationPeer wizardAutomationPeer)
			: base(owner, wizardAutomationPeer) {
		}

		/// <summary>
		/// In the derived class, adds the UI item to the collection of selected items in a container.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		void ISelectionItemProvider.AddToSelection() {

			// All three selection calls check, in this order, that the page is enabled and that it
			// has a parent wizard before they touch the selection.
			if (!IsEnabled())
				throw new ElementNotEnabledException("The WizardPage is not enabled.");

			if (WizardPage.Wizard == null)
				throw new InvalidOperationException("No parent Wizard was found for the WizardPage.");

			// With single selection, adding is only valid for the page that is already selected.
			// In that case nothing changes and the call returns quietly.
			if (WizardPage.Wizard.SelectedPage != WizardPage)
				throw new InvalidOperationException("Cannot add more than one WizardPage to the Wizard's selection.");

		}

		/// <summary>
		/// In the derived class, gets a value indicating whether an item is selected.
		/// </summary>
		/// <returns>true if the element is selected; otherwise false.</returns>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		bool ISelectionItemProvider.IsSelected {
			get {
				return WizardPage.IsSelected;
			}
		}

		/// <summary>
		/// In the derived class, removes the UI item from the collection of selected items in the container.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		void ISelectionItemProvider.RemoveFromSelection() {

			if (!IsEnabled())
				throw new ElementNotEnabledException("The WizardPage is not enabled.");

			if (WizardPage.Wizard == null)
				throw new InvalidOperationException("No parent Wizard was found for the WizardPage.");

			// Deselecting clears the wizard's SelectedPage to null; a page that is not selected
			// cannot be removed.
			if (WizardPage.IsSelected)
				WizardPage.Wizard.SelectedPage = null;
			else
				throw new InvalidOperationException("The WizardPage is not currently selected in the parent Wizard.");

		}

		/// <summary>
		/// In the derived class, selects the specific item within its <see cref="P:SelectionContainer"/>.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		void ISelectionItemProvider.Select() {

			if (!IsEnabled())
				throw new ElementNotEnabledException("The WizardPage is not enabled.");

			if (WizardPage.Wizard == null)
				throw new InvalidOperationException("No parent Wizard was found for the WizardPage.");

			// Selection goes through the wizard's SelectedPage setter, so whatever the wizard does
			// on a page change also happens for automation clients.
			WizardPage.Wizard.SelectedPage = WizardPage;

		}

		/// <summary>
		/// In the derived class, gets the UI Automation provider that implements <see cref="T:System.Windows.Automation.Provider.ISelectionProvider"/> and acts as under a container.
		/// </summary>
		/// <returns>The provider of the <see cref="WizardAutomationPeer"/>.</returns>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		IRawElementProviderSimple ISelectionItemProvider.SelectionContainer {
			get {
				// The container is the wizard peer that was passed in at construction.
				IRawElementProviderSimple provider = ProviderFromPeer(ItemsControlAutomationPeer);
				return provider;
			}
		}

		/// <summary>
		/// Raises the IsSelected changed event.
		/// </summary>
		internal void RaiseAutomationIsSelectedChanged() {
			// The old value is taken as the opposite of the current one, so this must be called
			// after IsSelected has already changed.
			RaisePropertyChangedEvent(SelectionItemPatternIdentifiers.IsSelectedProperty, !WizardPage.IsSelected, WizardPage.IsSelected);
		}

		/// <summary>
		/// Raises the <see cref="System.Windows.Automation.Peers.AutomationEvents.SelectionItemPatternOnElementSelected"/> event.
		/// </summary>
		internal void RaiseAutomationSelectionItemPatternOnElementSelected() {
			RaiseAutomationEvent(AutomationEvents.SelectionItemPatternOnElementSelected);
		}

		/// <summary>
		/// Gets <see cref="AutomationControlType.Pane"/>.
		/// </summary>
		/// <returns>
		/// <see cref="AutomationControlType.Pane"/>
		/// </returns>
		protected override AutomationControlType GetAutomationControlTypeCore() {
			return AutomationControlType.Pane;
		}

		/// <summary>
		/// Gets the name of the class for this <see cref="WizardPageAutomationPeer"/>.
		/// </summary>
		/// <returns>
		/// The name of the class for this <see cref="WizardPageAutomationPeer"/>.
		/// </returns>
		protected override string GetClassNameCore() {
			return "WizardPage";
		}

		/// <summary>
		/// Gets the name of the <see cref="WizardPageAutomationPeer"/>.
		/// </summary>
		/// <returns>The name of the <see cref="WizardPageAutomationPeer"/>.</returns>
		protected override string GetNameCore() {
			string value = base.GetNameCore();
			if (string.IsNullOrEmpty(value)) {
				// WizardPage is null when the item is not a WizardPage; the name then stays as the
				// base class returned it.
				if (WizardPage != null)
					value = WizardPage.Caption;
			}
			return value;
		}

		/// <summary>
		/// Gets the pattern that corresponds to the <see cref="WizardPageAutomationPeer"/> that has been implemented.
		/// </summary>
		/// <param name="patternInterface">One of the enumeration values.</param>
		/// <returns>
		/// The object that implements the <see cref="PatternInterface"/> or <c>null</c> if the <see cref="WizardPageAutomationPeer"/> does not implement the requested control pattern.
		/// </returns>
		public override object GetPattern(PatternInterface patternInterface) {
			if (patternInterface == PatternInterface.SelectionItem)
				return this;
			// Unlike the wizard peer, this peer does not pass other requests to the base class, so
			// SelectionItem is the only pattern it exposes.
			return null;
		}

		/// <summary>
		/// Gets the <see cref="WizardPage"/> whose values are reported to UI Automation.
		/// </summary>
		/// <value>The <see cref="WizardPage"/> whose values are reported to UI Automation.</value>
		public WizardPage WizardPage {
			get { return Item as WizardPage; }
		}
	}
}
