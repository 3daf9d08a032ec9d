using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Automation.Peers
{

	/// <summary>
	/// Exposes a <see cref="TreeListViewSplitter"/> to UI Automation.
	/// </summary>
	public class TreeListViewSplitterAutomationPeer : ThumbAutomationPeer, ITransformProvider
	{

		/// <summary>
		/// Initializes a new instance of <c>TreeListViewSplitterAutomationPeer</c>.
		/// </summary>
		/// <param name="owner">The <see cref="TreeListViewSplitter"/> to be associated with the <c>TreeListViewSplitterAutomationPeer</c> instance.</param>
		public TreeListViewSplitterAutomationPeer(TreeListViewSplitter owner) : base(owner) {}

		/// <summary>
		/// Called by <see cref="P:System.Windows.Automation.Peers.AutomationPeer.GetClassName"/> that gets a human readable name that, in addition to <see cref="M:System.Windows.Automation.Peers.AutomationPeer.GetName"/>, differentiates between two instances of the same type.
		/// </summary>
		/// <returns>A string that contains the control name.</returns>
		protected override string GetClassNameCore() {
			// Uses the runtime type, so a subclass of the splitter reports its own class name.
			return Owner.GetType().Name;
		}

		/// <summary>
		/// Gets the control pattern for the associated <see cref="TreeListViewSplitter"/> that is specified by the <see cref="System.Windows.Automation.Peers.PatternInterface"/> provided.
		/// </summary>
		/// <param name="patternInterface">One of the enumeration values.</param>
		/// <returns>The object that supports the specified pattern, or <c>null</c> if unsupported.</returns>
		public override object GetPattern(PatternInterface patternInterface) {
			// Only the Transform pattern is exposed; every other pattern returns null, and the
			// base thumb peer is not consulted.
			if (patternInterface == PatternInterface.Transform) return this;
			return null;
		}

		/// <summary>
		/// Does not set the keyboard input focus on the splitter.
		/// </summary>
		protected override void SetFocusCore() {}

		#region ITransformProvider Members

		/// <summary>
		/// CA1033 flags that subclasses cannot call explicit interface members; it is suppressed
		/// here and on each member below.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		bool ITransformProvider.CanMove {
			get { return true; }
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		bool ITransformProvider.CanResize {
			// Resize and Rotate report false, matching their implementations below, which always
			// throw.
			get { return false; }
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		bool ITransformProvider.CanRotate {
			get { return false; }
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		void ITransformProvider.Move(double x, double y) {
			// A disabled splitter rejects moves with ElementNotEnabledException, as UI Automation
			// expects.
			if (!IsEnabled())
				throw new ElementNotEnabledException();

			// Only x is checked and used; y is ignored, so a move acts along one axis only.
			if ((double.IsInfinity(x)) || (double.IsNaN(x))) throw new ArgumentOutOfRangeException("x");

			// The cast holds because the constructor accepts only a TreeListViewSplitter owner.
			var owner = (TreeListViewSplitter)Owner;
			owner.TryMoveSplitter(x);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		void ITransformProvider.Resize(double width, double height) {
			throw new InvalidOperationException();
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
		void ITransformProvider.Rotate(double degrees) {
			throw new InvalidOperationException();
		}

		#endregion
	}
}
