using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Automation.Peers {

	/// <summary>Provides the default <see cref="WizardPage"/> wrapper AutomationPeer.</summary>
	public class WizardPageWrapperAutomationPeer : FrameworkElementAutomationPeer {

		/// <summary>Initializes a new instance of the <see cref="WizardPageWrapperAutomationPeer"/> class.</summary>
		/// <param name="owner">The <see cref="WizardPage"/> that is associated with this WizardPageWrapperAutomationPeer.</param>
		public WizardPageWrapperAutomationPeer(WizardPage owner) : base(owner) { }
	}
}
