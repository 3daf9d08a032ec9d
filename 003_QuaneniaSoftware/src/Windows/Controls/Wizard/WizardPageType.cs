namespace QuaneniaSoftware.Windows.Controls.Wizard {
	
	/// <summary>
	/// Defines common page types.
	/// </summary>
	public enum WizardPageType {

		/// <summary>
		/// A blank page.
		/// </summary>
		Blank,
		
		/// <summary>
		/// An interior page.
		/// </summary>
		Interior,

		/// <summary>
		/// An exterior page.
		/// </summary>
		Exterior
			
	}
}
