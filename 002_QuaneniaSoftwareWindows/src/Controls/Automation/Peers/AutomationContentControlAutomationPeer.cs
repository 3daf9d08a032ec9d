using System.Windows;
using System.Windows.Automation.Peers;
using QuaneniaSoftware.Windows.Controls.Primitives;

namespace QuaneniaSoftware.Windows.Controls.Automation.Peers
{
	/// <summary>
	/// Exposes 
	/// <see cref="AutomationContentControl"/>
	/// types to UI Automation.
	/// </summary>
	public class AutomationContentControlAutomationPeer : FrameworkElementAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the AutomationContentControlAutomationPeer class.
		/// </summary>
		/// <param name="owner">The 
		/// <see cref="AutomationContentControl"/>
		/// that is associated with the 
		/// AutomationContentControlAutomationPeer being created.</param>
		public AutomationContentControlAutomationPeer(AutomationContentControl owner) : base((FrameworkElement)owner)
		{ }

		#region Overrides

		/// <summary>
		/// When overridden in a derived class, is called by 
		/// <see cref="AutomationPeer.GetAutomationControlType"/>.
		/// </summary>
		/// <returns>The <see cref="AutomationControlType"/> that is associated with this AutomationContentControlAutomationPeer.</returns>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			// The constructor only accepts an AutomationContentControl, so Owner is always one and
			// the cast does not give null.
			AutomationContentControl contentControl = this.Owner as AutomationContentControl;
			// The control type comes from the owning control. One peer class can then report any
			// role the control is set to.
			return contentControl.ControlType;
		}

		/// <summary>
		/// Gets the name of the class representing the 
		/// <see cref="AutomationContentControl"/>
		/// that owns the AutomationContentControlAutomationPeer.
		/// </summary>
		/// <returns>The name of the owner's type.</returns>
		protected override string GetClassNameCore()
		{
			// This uses the runtime type, so a subclass reports its own name. A class Foo derived
			// from AutomationContentControl reports "Foo".
			return this.Owner.GetType().Name;
		}

		#endregion
	}
}
