using QuaneniaSoftware.Windows.Themes;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Themes {

    /// <summary>
    /// Represents the base resource dictionary for Aero Wizard.
    /// </summary>
    public abstract class AeroWizardBaseDictionary : ThemedResourceDictionary {

		/// <summary>
		/// Represents the resource group name.
		/// </summary>
		public const string GroupName = "AeroWizard";

        /// <summary>
        /// Gets the resource group.
        /// </summary>
        /// <value>The resource group.</value>
        public override string Group {
            // Aero wizard dictionaries share this group, which is separate from the "Wizard"
            // group.
            get { return GroupName; }
        }
    }
}
