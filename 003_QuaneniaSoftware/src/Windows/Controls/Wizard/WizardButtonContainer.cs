using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Automation.Peers;
using QuaneniaSoftware.Windows.Controls.Wizard.Automation.Peers;

namespace QuaneniaSoftware.Windows.Controls.Wizard {
	/// <summary>
	/// Represents a control used to show the wizard's buttons.
	/// </summary>
	[TemplatePart(Name = NextButtonPartName, Type = typeof(ButtonBase))]
	[TemplatePart(Name = HelpButtonPartName, Type = typeof(ButtonBase))]
	[TemplatePart(Name = BackButtonPartName, Type = typeof(ButtonBase))]
	[TemplatePart(Name = CancelButtonPartName, Type = typeof(ButtonBase))]
	[TemplatePart(Name = FinishButtonPartName, Type = typeof(ButtonBase))]
	public class WizardButtonContainer : Control {

		/// <summary>
		/// These names must match the x:Name of the elements in the control template; the button
		/// properties below return null when the template lacks a part or supplies a non-ButtonBase
		/// element.
		/// </summary>
		private const string BackButtonPartName = "PART_BackButton";
		private const string CancelButtonPartName = "PART_CancelButton";
		private const string FinishButtonPartName = "PART_FinishButton";
		private const string HelpButtonPartName = "PART_HelpButton";
		private const string NextButtonPartName = "PART_NextButton";

		/// <summary>
		/// Initializes the <see cref="WizardButtonContainer"/> class.
		/// </summary>
		static WizardButtonContainer() {
			DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardButtonContainer), new FrameworkPropertyMetadata(typeof(WizardButtonContainer)));
			// The container is only a host for its buttons, so it is kept out of the tab order and
			// cannot take focus itself; keyboard focus goes straight to the buttons.
			IsTabStopProperty.OverrideMetadata(typeof(WizardButtonContainer), new FrameworkPropertyMetadata(false));
			FocusableProperty.OverrideMetadata(typeof(WizardButtonContainer), new FrameworkPropertyMetadata(false));
		}

		/// <summary>
		/// Finds the wizard.
		/// </summary>
		private Wizard FindWizard() {
			// Walks up the visual tree, not the logical tree, so the wizard is found even when
			// this container lives inside the wizard's own template. Returns null when the
			// container is not hosted in a Wizard.
			DependencyObject uic = this;
			while (uic != null) {
				Wizard objResult = uic as Wizard;
				if (objResult != null) return objResult;
				uic = VisualTreeHelper.GetParent(uic);
			}
			return null;
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate() {
			base.OnApplyTemplate();

			// The wizard can only wire its window buttons once this template's parts exist, so it
			// is told to refresh them every time a template is applied, including on
			// re-templating.
			Wizard objWizard = this.FindWizard();
			if (objWizard != null) objWizard.UpdateWindowButtons();
		}

		/// <summary>
		/// Gets the <see cref="ButtonBase"/> for the back button.
		/// </summary>
		public ButtonBase BackButton { 
			// Looked up on each call, so the result reflects the current template and is null
			// before a template is applied.
			get { return this.GetTemplateChild(BackButtonPartName) as ButtonBase; }
		}

		/// <summary>
		/// Gets the <see cref="ButtonBase"/> for the cancel button.
		/// </summary>
		public ButtonBase CancelButton {
			get { return this.GetTemplateChild(CancelButtonPartName) as ButtonBase; }
		}

		/// <summary>
		/// Gets the <see cref="ButtonBase"/> for the finish button.
		/// </summary>
		public ButtonBase FinishButton {
			get { return this.GetTemplateChild(FinishButtonPartName) as ButtonBase; }
		}

		/// <summary>
		/// Gets the <see cref="ButtonBase"/> for the help button.
		/// </summary>
		public ButtonBase HelpButton {
			get { return this.GetTemplateChild(HelpButtonPartName) as ButtonBase; }
		}

		/// <summary>
		/// Gets the <see cref="ButtonBase"/> for the next button.
		/// </summary>
		public ButtonBase NextButton {
			get { return this.GetTemplateChild(NextButtonPartName) as ButtonBase; }
		}

		/// <summary>
		/// Returns class-specific automation peers for Microsoft UI Automation to expose accessibility information for this control.
		/// </summary>
		/// <returns>The class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new WizardButtonContainerAutomationPeer(this);
		}

	}

}
