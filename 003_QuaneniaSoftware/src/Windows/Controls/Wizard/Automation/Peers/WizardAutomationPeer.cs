using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Globalization;
using System.Reflection;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Automation.Peers {
	/// <summary>
	/// Represents an automation peer for the <see cref="QuaneniaSoftware.Windows.Controls.Wizard.Wizard"/> control.
	/// </summary>
	public class WizardAutomationPeer : ItemsControlAutomationPeer, ISelectionProvider {

		/// <summary>
		/// Initializes a new instance of the <see cref="WizardAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The <see cref="Wizard"/> that is associated with this <see cref="WizardAutomationPeer"/>.</param>
		public WizardAutomationPeer(Wizard owner) : base(owner) {
		}

		/// <summary>
		/// Gets a value indicating whether more than one item in the container can be selected at the same time.
		/// </summary>
		/// <value>
		/// <c>true</c> if more than one item in the container can be selected at the same time; otherwise, <c>false</c>.
		/// </value>
		bool ISelectionProvider.CanSelectMultiple {
			// Pages are selected one at a time through the wizard's single SelectedPage, so UI
			// Automation clients are told that multiple selection is never possible.
			[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
			get { return false; }
		}

		/// <summary>
		/// Gets the selected items in the container.
		/// </summary>
		/// <returns>An array of type <see cref="System.Windows.Automation.Provider.IRawElementProviderSimple"/> that contains the <see cref="System.Windows.Automation.Provider.IRawElementProviderSimple"/> provider for the selected page; otherwise, <c>null</c>, if no page is currently selected or no peer was found for it.</returns>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		IRawElementProviderSimple[] ISelectionProvider.GetSelection() {
			
			// When no page is selected, the selection is reported as null rather than as an empty
			// array.
			WizardPage page = Wizard.SelectedPage;

			if (page == null)
				return null;

			AutomationPeer itemPeer = null;

			// The base class keeps the peers it has created for its items in a non-public
			// property, so that property is read by reflection to reuse the existing peer for the
			// page. InvokeMember throws, rather than returning null, if no such member is found.
			object itemPeersObject = GetType().InvokeMember("ItemPeers", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null, this, new object[] { }, CultureInfo.InvariantCulture);
			if (itemPeersObject != null)
				itemPeer = itemPeersObject.GetType().InvokeMember("Item", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, itemPeersObject, new object[] { page }, CultureInfo.InvariantCulture) as AutomationPeer;
			
			// A page with no item peer yet is reported the same way as having no selection.
			if (itemPeer == null)
				return null;

			IRawElementProviderSimple itemProvider = ProviderFromPeer(itemPeer);
			return new IRawElementProviderSimple[] { itemProvider };

		}

		/// <summary>
		/// Gets a value indicating whether at least one item within the container is required to be selected at all times.
		/// </summary>
		/// <value>
		/// <c>true</c> if at least one item within the container is required to be selected at all times; otherwise, <c>false</c>.
		/// </value>
		bool ISelectionProvider.IsSelectionRequired {
			// Clients are told that a page is always expected to be selected.
			[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
			get { return true; }
		}

		/// <summary>
		/// Gets an automation peer for the specified item.
		/// </summary>
		/// <param name="item">The data item.</param>
		/// <returns>The corresponding <see cref="ItemAutomationPeer"/>.</returns>
		protected override ItemAutomationPeer CreateItemAutomationPeer(object item) {
			// Each item gets a page peer that carries the SelectionItem pattern and names this
			// peer as its selection container.
			return new WizardPageAutomationPeer(item, this);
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
		/// Gets the collection of child elements of the <see cref="WizardAutomationPeer"/>.
		/// </summary>
		/// <returns>A list of child automation peers.</returns>
		[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
		protected override List<AutomationPeer> GetChildrenCore() {
			List<AutomationPeer> list = base.GetChildrenCore();
			if (list == null)
				list = new List<AutomationPeer>();
			// The button container is not one of the items, so its peer is added after the page
			// peers to make it reachable in the automation tree.
			list.Add(UIElementAutomationPeer.CreatePeerForElement(Wizard.ButtonContainer));
			return list;
		}

		/// <summary>
		/// Gets the name of the class for this <see cref="WizardAutomationPeer"/>.
		/// </summary>
		/// <returns>
		/// The name of the class for this <see cref="WizardAutomationPeer"/>.
		/// </returns>
		protected override string GetClassNameCore() {
			return "Wizard";
		}

		/// <summary>
		/// Gets the name of the <see cref="WizardAutomationPeer"/>.
		/// </summary>
		/// <returns>The name of the <see cref="WizardAutomationPeer"/>.</returns>
		protected override string GetNameCore() {
			string value = base.GetNameCore();
			// Falls back to the fixed name when the base class supplies none, so the wizard never
			// reports an empty name.
			if (String.IsNullOrEmpty(value))
				value = "Wizard";
			return value;
		}

		/// <summary>
		/// Gets the pattern that corresponds to the <see cref="WizardAutomationPeer"/> that has been implemented.
		/// </summary>
		/// <param name="patternInterface">One of the enumeration values.</param>
		/// <returns>
		/// The object that implements the <see cref="PatternInterface"/> or <c>null</c> if the <see cref="WizardAutomationPeer"/> does not implement the requested control pattern.
		/// </returns>
		public override object GetPattern(PatternInterface patternInterface) {
			// Only the Selection pattern is answered here; every other request goes to the base
			// class.
			if (patternInterface == PatternInterface.Selection)
				return this;
			return base.GetPattern(patternInterface);
		}

		/// <summary>
		/// Gets the <see cref="Wizard"/> whose values are reported to UI Automation.
		/// </summary>
		/// <value>The <see cref="Wizard"/> whose values are reported to UI Automation.</value>
		public Wizard Wizard {
			// Null only if the owner is not a Wizard, which the constructor's parameter type rules
			// out.
			get { return Owner as Wizard; }
		}
	}
}
