namespace QuaneniaSoftware.Windows.Controls.Wizard {

	/// <summary>
	/// Defines common page sequence types.
	/// </summary>
	public enum WizardPageSequenceType {

		/// <summary>
		/// The default sequence using back and next functionality.
		/// </summary>
		Normal,

		/// <summary>
		/// A stack-based page sequence.
		/// </summary>
		Stack

	}

}
