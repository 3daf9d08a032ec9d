using QuaneniaSoftware.Windows.Controls.Wizard;
using QuaneniaSoftware.Windows.Media;
using QuaneniaSoftware.Windows.Media.Animation;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.Wizard {
	/// <summary>
	/// Provides transition animations for a WizardPage.
	/// </summary>
	public class WizardPagePresenter : TransitionPresenter {
		/// <summary>
		/// Performs static initialization of the <see cref="WizardPagePresenter"/> class.
		/// </summary>
		static WizardPagePresenter() {
			// The first content shown does not animate in. Only switches between pages run a
			// transition.
			IsFirstContentTransitionEnabledProperty.OverrideMetadata(typeof(WizardPagePresenter), new FrameworkPropertyMetadata(false));
		}

		/// <summary>
		/// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the FrameworkElement-derived class.
		/// </summary>
		/// <param name="availableSize">The available size that parent elements can give to the child elements.</param>
		/// <returns>
		/// The desired size of this element in layout.
		/// </returns>
		protected override Size MeasureOverride(Size availableSize) {
			Size actualSize = new Size();
			actualSize = base.MeasureOverride(availableSize);

			// With no Wizard ancestor, the size is just the current content's size.
			Wizard wizard = (Wizard)VisualTreeHelperExtended.GetAncestor(this, typeof(Wizard));
			if (wizard != null) {
				// Every page is measured, not only the visible one, so the presenter keeps the
				// size of the largest page and does not jump as the user moves between pages. For
				// example, pages of 300x200 and 250x400 give 300x400.
				foreach (WizardPage page in wizard.Items) {
					page.Measure(availableSize);
					actualSize.Width = System.Math.Max(actualSize.Width, page.DesiredSize.Width);
					actualSize.Height = System.Math.Max(actualSize.Height, page.DesiredSize.Height);
				}
			}

			// Width is capped to the space offered, but height is not, so a tall page can ask for
			// more height than is available.
			actualSize.Width = System.Math.Min(actualSize.Width, availableSize.Width);

			return actualSize;
		}

		/// <summary>
		/// Called when the visual parent of this object changes.
		/// </summary>
		/// <param name="oldParent">The previous visual parent.</param>
		protected override void OnVisualParentChanged(DependencyObject oldParent) {
			base.OnVisualParentChanged(oldParent);

			// The ancestor Wizard is only reachable once the presenter is in the visual tree, so
			// the check runs each time the parent changes.
			Wizard wizard = (Wizard)VisualTreeHelperExtended.GetAncestor(this, typeof(Wizard));
			// Transitions are turned off in design mode. If no Wizard ancestor is found, the
			// setting is left as it was.
			if (wizard != null)
				this.IsTransitioningEnabled = !wizard.InDesignMode;
		}
	}
}
