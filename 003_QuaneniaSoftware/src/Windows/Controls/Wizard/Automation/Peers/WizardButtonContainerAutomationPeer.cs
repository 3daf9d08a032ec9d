using System;
using System.Windows.Automation.Peers;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Automation.Peers {

	/// <summary>
	/// Represents an automation peer for the WizardButtonContainer control.
	/// </summary>
    public class WizardButtonContainerAutomationPeer : FrameworkElementAutomationPeer {

		/// <summary>
		/// Initializes a new instance of the <see cref="WizardButtonContainerAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The <see cref="WizardButtonContainer"/> that is associated with this WizardButtonContainerAutomationPeer.</param>
		public WizardButtonContainerAutomationPeer(WizardButtonContainer owner) : base(owner) {
        }

		/// <summary>
		/// Gets <see cref="AutomationControlType.Pane"/>.
		/// </summary>
		/// <returns>
		/// <see cref="AutomationControlType.Pane"/>
		/// </returns>
        protected override AutomationControlType GetAutomationControlTypeCore() {
            // Reported as a plain pane, like the wizard and its pages.
            return AutomationControlType.Pane;
        }

		/// <summary>
		/// Gets the name of the class for this WizardButtonContainerAutomationPeer.
		/// </summary>
		/// <returns>
		/// The name of the class for this WizardButtonContainerAutomationPeer.
		/// </returns>
        protected override string GetClassNameCore() {
            // Fixed name reported to UI Automation clients as the class name.
            return "WizardButtonContainer";
        }

		/// <summary>
		/// Gets the name of the WizardButtonContainerAutomationPeer.
		/// </summary>
		/// <returns>The name of the WizardButtonContainerAutomationPeer.</returns>
        protected override string GetNameCore() {
            string value = base.GetNameCore();
            // Falls back to the fixed name when the base class supplies none, so the container
            // never reports an empty name.
            if (String.IsNullOrEmpty(value))
                value = "WizardButtonContainer";
            return value;
        }
    }
}
