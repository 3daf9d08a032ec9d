using System;

namespace QuaneniaSoftware.Windows.Controls.Wizard {

	/// <summary>
	/// Describes how a page selection came about. A selection made by a button combines a direction with the command that made it.
	/// </summary>
	[Flags]
	public enum WizardPageSelectionFlags {

		/// <summary>
		/// No information.
		/// </summary>
		None = 0x00,

		/// <summary>
		/// The selection moves forward through the wizard.
		/// </summary>
		ForwardProgress = 0x01,

		/// <summary>
		/// The selection moves backward through the wizard.
		/// </summary>
		BackwardProgress = 0x02,

		/// <summary>
		/// The selection was made by the <see cref="WizardCommands.NextPage"/> command (the Next button).
		/// </summary>
		NextPageCommand = 0x04,

		/// <summary>
		/// The selection was made by the <see cref="WizardCommands.PreviousPage"/> command (the Back button).
		/// </summary>
		PreviousPageCommand = 0x08,

		/// <summary>
		/// The selection was made by the <see cref="WizardCommands.GoToPage"/> command or <see cref="Wizard.GoToPage"/>.
		/// </summary>
		GoToPageCommand = 0x10,

		/// <summary>
		/// The selection was made by the <see cref="WizardCommands.BacktrackToPage"/> command.
		/// </summary>
		BacktrackToPageCommand = 0x20,

	}
}
