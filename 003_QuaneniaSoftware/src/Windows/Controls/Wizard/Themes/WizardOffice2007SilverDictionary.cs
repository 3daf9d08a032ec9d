using System;
using System.Windows.Markup;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Themes {
	/// <summary>
	/// Represents a dictionary for the Office 2007 Silver theme.
	/// </summary>
	public sealed class WizardOffice2007SilverDictionary : WizardCommonDictionary {

		private static WizardOffice2007SilverDictionary instance;

		/// <summary>
		/// Gets the singleton instance of this dictionary.
		/// </summary>
		/// <value>The singleton instance of this dictionary.</value>
		public static WizardOffice2007SilverDictionary Instance {
			get {
				// The instance is created lazily on first access, with no lock, so two threads
				// reading it at the same moment could each construct one.
				if (instance == null)
					instance = new WizardOffice2007SilverDictionary();
				return instance;
			}
		}
	
		/// <summary>
		/// Gets a URI indicating the location of the <see cref="ResourceDictionary"/>.
		/// </summary>
		/// <value>A URI indicating the location of the <see cref="ResourceDictionary"/>.</value>
		public override System.Uri LocationUri {
			get {
				// The path is resolved relative to the executing assembly, so it must match where
				// the theme XAML is compiled into this assembly.
				return QuaneniaSoftware.Windows.Themes.ThemedResourceDictionary.GetLocationUri(System.Reflection.Assembly.GetExecutingAssembly(), "Themes/Wizard/Office2007Silver.xaml");
			}
		}

		/// <summary>
		/// Gets the theme for which this <see cref="ResourceDictionary"/> is a resource.
		/// </summary>
		/// <value>The theme for which this <see cref="ResourceDictionary"/> is a resource.</value>
		public override string Theme {
			get {
				// The theme name comes from the enum member's name, so renaming that member
				// changes the string that themes are matched on.
				return QuaneniaSoftware.Windows.Themes.CommonThemeName.Office2007Silver.ToString();
			}
		}
	}
}
