using System.Windows.Automation.Peers;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Automation.Peers {

	/// <summary>
	/// Exposes a <see cref="TreeListViewItem"/> to UI Automation.
	/// </summary>
	public class TreeListViewItemAutomationPeer : TreeViewItemAutomationPeer {
		/// <summary>
		/// Initializes a new instance of the TreeListViewItemAutomationPeer class.
		/// </summary>
		/// <param name="owner">The control associated with this automation peer.</param>
		public TreeListViewItemAutomationPeer(TreeListViewItem owner)
			: base(owner) {
		}

		/// <summary>
		/// Gets the class name of the owner control.
		/// </summary>
		/// <returns>The type name of the control that is associated with the automation peer.</returns>
		protected override string GetClassNameCore() {
			return this.Owner.GetType().Name;
		}
	}
}
