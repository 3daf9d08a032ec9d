using QuaneniaSoftware.Windows.Themes;
using System;
using System.Reflection;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Themes {

    /// <summary>
    /// Represents the Classic theme resource dictionary for Wizard.
    /// </summary>
    public sealed class WizardClassicDictionary : WizardCommonDictionary {

        // Singleton
        private static WizardClassicDictionary instance;

        /// <summary>
        /// Gets the default styles as a singleton.
        /// </summary>
        /// <value>The default styles as a singleton.</value>
        public static WizardClassicDictionary Instance {
            get {
                // Created on first use and then shared by every caller.
                if (instance == null) {
                    instance = new WizardClassicDictionary();
                }
                return instance;
            }
        }

        /// <summary>
        /// Gets the location of the resource dictionary as a URI.
        /// </summary>
        /// <value>The location's URI.</value>
        public override Uri LocationUri {
            // Resolved against the assembly containing this class, so Classic.xaml must be built
            // into that same assembly at this relative path.
            get { return ThemedResourceDictionary.GetLocationUri(Assembly.GetExecutingAssembly(), @"Themes/Wizard/Classic.xaml"); }
        }

        /// <summary>
        /// Gets the theme.
        /// </summary>
        /// <value>The theme.</value>
        public override string Theme {
            // The theme name is the enum member's name as text.
            get { return CommonThemeName.Classic.ToString() ; }
        }
    }
}
