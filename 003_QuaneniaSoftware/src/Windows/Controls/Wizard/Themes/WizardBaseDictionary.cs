using QuaneniaSoftware.Windows.Themes;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Themes {

    /// <summary>
    /// Represents the base resource dictionary for Wizard.
    /// </summary>
    public abstract class WizardBaseDictionary : ThemedResourceDictionary {

		/// <summary>
		/// Represents the resource group name.
		/// </summary>
		public const string GroupName = "Wizard";

        /// <summary>
        /// Gets the resource group.
        /// </summary>
        /// <value>The resource group.</value>
        public override string Group {
            // All Wizard theme dictionaries report this one group name; the Aero wizard
            // dictionaries use a separate group.
            get { return GroupName; }
        }
    }
}
