namespace QuaneniaSoftware.Windows.Controls.Wizard {
	
	/// <summary>
	/// Defines how the window title is determined.
	/// </summary>
	public enum WizardWindowTitleBehavior {
		
		/// <summary>
		/// The window title is not updated.
		/// </summary>
		None,
		
		/// <summary>
		/// Synchronizes window title with current page title.
		/// </summary>
		PageTitle,
		
		/// <summary>
		/// Synchronizes window title with current page caption.
		/// </summary>
		PageCaption,
		
		/// <summary>
		/// A custom window title is used.
		/// </summary>
		Custom		
		
	}
}
