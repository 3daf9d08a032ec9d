using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.Wizard {
	/// <summary>
	/// Provides contextual information for WizardPageChange-related events.
	/// </summary>
	public class WizardSelectedPageChangeEventArgs : CancelRoutedEventArgs {

		/// <summary>
		/// The old page and the flags are fixed at construction; only the new page can be replaced
		/// afterwards.
		/// </summary>
		private WizardPage oldSelectedPage;
		private WizardPage newSelectedPage;
		private WizardPageSelectionFlags selectionFlags;

		/// <summary>
		/// Initializes a new instance of the <see cref="WizardSelectedPageChangeEventArgs"/> class.
		/// </summary>
		/// <param name="oldSelectedPage">The old selected page.</param>
		/// <param name="newSelectedPage">The new selected page.</param>
		/// <param name="selectionFlags">A combination of <see cref="WizardPageSelectionFlags"/>.</param>
		/// <param name="routedEvent">The event associated with this event data.</param>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
		public WizardSelectedPageChangeEventArgs(WizardPage oldSelectedPage, WizardPage newSelectedPage, WizardPageSelectionFlags selectionFlags, RoutedEvent routedEvent)
			: base(routedEvent) {
			this.oldSelectedPage = oldSelectedPage;
			this.newSelectedPage = newSelectedPage;
			this.selectionFlags = selectionFlags;
		}

		/// <summary>
		/// When overridden in a derived class, invokes the specified handler returned by the <see cref="CancelRoutedEventArgs.Handler"/> property.
		/// This is necessary so that derived classes can provide their own static delegate implementations, making them more performant.
		/// </summary>
		/// <param name="genericHandler">The reference to the handler implementation.</param>
		/// <param name="genericTarget">Hold a reference to the current target that is listening on the route; this should be retrieved from the <see cref="CancelRoutedEventArgs.Target"/> property.</param>
		protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget) {
			(genericHandler as EventHandler<WizardSelectedPageChangeEventArgs>).Invoke(genericTarget, this);
		}

		/// <summary>
		/// Gets or sets the new selected page.
		/// </summary>
		/// <value>The new selected page.</value>
		public WizardPage NewSelectedPage {
			// InvokeEventHandler casts every handler to
			// EventHandler<WizardSelectedPageChangeEventArgs>. A handler of any other delegate
			// type makes the cast give null, and the call then throws.
			get { return newSelectedPage; }
			// A handler may assign a different page here. The setter does no checking, so null is
			// stored as given.
			set { newSelectedPage = value; }
		}

		/// <summary>
		/// Gets the old selected page.
		/// </summary>
		/// <value>The old selected page.</value>
		public WizardPage OldSelectedPage {
			get { return oldSelectedPage; }
		}

		/// <summary>
		/// Gets a combination of <see cref="WizardPageSelectionFlags"/>.
		/// </summary>
		/// <value>A combination of <see cref="WizardPageSelectionFlags"/>.</value>
		[SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", MessageId = "Flags")]
		public WizardPageSelectionFlags SelectionFlags {
			get { return selectionFlags; }
		}
	}
}
