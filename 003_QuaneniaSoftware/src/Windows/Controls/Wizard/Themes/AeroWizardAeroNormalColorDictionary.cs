using System.Reflection;
using QuaneniaSoftware.Windows;
using QuaneniaSoftware.Windows.Themes;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Themes {
	/// <summary>Represents the Aero normal color theme resource dictionary.</summary>
	public sealed class AeroWizardAeroNormalColorDictionary : AeroWizardCommonDictionary {

		/// <summary>
		/// A single shared instance, created on first access through Instance.
		/// </summary>
		private static AeroWizardAeroNormalColorDictionary instance = null;

		/// <summary>Gets the executing instance.</summary>
		public static AeroWizardAeroNormalColorDictionary Instance {
			get {
				if (instance == null) {
					instance = new AeroWizardAeroNormalColorDictionary();
				}
				return instance;
			}
		}

		/// <summary>Gets the theme location URI.</summary>
		public override System.Uri LocationUri { get { return ThemedResourceDictionary.GetLocationUri(Assembly.GetExecutingAssembly(), "Themes/AeroWizard/AeroNormalColor.xaml"); } }

		/// <summary>Gets the theme name.</summary>
		public override string Theme { get { return CommonThemeName.AeroNormalColor.ToString(); }}
	}
}
