using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Automation.Peers {

	/// <summary>
	/// Exposes a <see cref="TreeListView"/> to UI Automation.
	/// </summary>
	public class TreeListViewAutomationPeer : TreeViewAutomationPeer {
		/// <summary>
		/// Initializes a new instance of the TreeListViewAutomationPeer class.
		/// </summary>
		/// <param name="owner">The control associated with this automation peer.</param>
		public TreeListViewAutomationPeer(TreeListView owner)
			: base(owner) {
		}
	
		/// <summary>
		/// Gets the class name of the owner control.
		/// </summary>
		/// <returns>The type name of the control that is associated with the automation peer.</returns>
		protected override string GetClassNameCore() {
			// The runtime type name is reported, so subclasses of TreeListView appear to
			// automation clients under their own class name.
			return this.Owner.GetType().Name;
		}
	}
}
