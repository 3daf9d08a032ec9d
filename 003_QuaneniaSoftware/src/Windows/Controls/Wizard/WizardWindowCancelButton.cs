namespace QuaneniaSoftware.Windows.Controls.Wizard {

	/// <summary>
	/// Defines the cancel behavior of the window button.
	/// </summary>
	public enum WizardWindowCancelButton {

		/// <summary>
		/// No window button.
		/// </summary>
		None,
		
		/// <summary>
		/// The window button acts as the cancel button.
		/// </summary>
		Cancel,
		
	}
}
