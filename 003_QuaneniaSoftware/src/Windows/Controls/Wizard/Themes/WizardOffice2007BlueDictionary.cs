using QuaneniaSoftware.Products.Wizard;
using QuaneniaSoftware.Windows.Themes;
using System;
using System.Reflection;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Themes {
    /// <summary>
    /// Provides a themed <see cref="ResourceDictionary"/> specific to the Office2007Blue theme.
    /// </summary>
    public sealed class WizardOffice2007BlueDictionary : WizardCommonDictionary {
	
		private static WizardOffice2007BlueDictionary instance;

		/// <summary>
		/// Gets the singleton instance of this <see cref="ResourceDictionary"/>.
		/// </summary>
		public static WizardOffice2007BlueDictionary Instance {
			get {
				// Created lazily on first access without locking; two threads reading this
				// property at once could each create an instance.
				if (instance == null) {
					instance = new WizardOffice2007BlueDictionary();
				}
				return instance;
			}
		}

		/// <summary>
		/// Gets the <see cref="Uri"/> for the location where the assembly defining this <see cref="ResourceDictionary"/> is located.
		/// </summary>
		public override Uri LocationUri {
			// Resolved against the assembly that contains this class, so the XAML must be compiled
			// into this assembly at this relative path.
			get { return GetLocationUri(Assembly.GetExecutingAssembly(), @"Themes/Wizard/Office2007Blue.xaml"); }
		}

		/// <summary>
		/// Gets the theme group name to which this theme dictionary belongs.
		/// </summary>
		/// <returns>The theme group name, if any; otherwise, <c>null</c>.</returns>
		public override string Theme {
			// Must match the theme name used by the shared theme system so this dictionary is
			// picked up when Office2007Blue is selected.
			get { return CommonThemeName.Office2007Blue.ToString(); }
		}
	
    }
}
