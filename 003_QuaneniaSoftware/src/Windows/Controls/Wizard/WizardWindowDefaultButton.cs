namespace QuaneniaSoftware.Windows.Controls.Wizard {
	
	/// <summary>
	/// Defines which button is the default window button.
	/// </summary>
	public enum WizardWindowDefaultButton {

		/// <summary>
		/// No default button.
		/// </summary>
		None,

		/// <summary>
		/// The next button is the default button.
		/// </summary>
		Next,

		/// <summary>
		/// The finish button is the default button.
		/// </summary>
		Finish,

		/// <summary>
		/// The finish button is preferred as the default button, then the next button.
		/// </summary>
		FinishThenNext,

		/// <summary>
		/// The next button is preferred as the default button, then the finish button.
		/// </summary>
		NextThenFinish,

	}
}
