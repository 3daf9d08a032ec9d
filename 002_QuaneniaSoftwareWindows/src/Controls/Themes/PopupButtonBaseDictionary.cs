namespace QuaneniaSoftware.Windows.Controls.Themes {
	/// <summary>
	/// Provides the base for PopupButton-related user interface theme-specific resources.
	/// </summary>
	public abstract class PopupButtonBaseDictionary : QuaneniaSoftware.Windows.Themes.ThemedResourceDictionary {
			
		/// <summary>
		/// Identifies the name of a shared PopupButton theme resource group.
		/// </summary>
		public const string GroupName = "PopupButton";

		
		/// <summary>
		/// Gets the name of the resource group in which the themed resource dictionary belongs.
		/// </summary>
		/// <returns>
		///		The name of the resource group in which the themed resource dictionary belongs.
		/// </returns>
		public override string Group {
			// Every PopupButton dictionary reports this same group name, so dictionaries for all
			// themes of this control fall under one group.
			get { return GroupName; }
		}
	}
}
