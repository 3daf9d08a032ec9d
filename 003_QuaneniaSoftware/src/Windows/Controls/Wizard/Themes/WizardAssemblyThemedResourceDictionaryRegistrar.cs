/*
 * Maps each of ten theme names to a resource dictionary type under the "Wizard" key with
 * ThemeManager, at most once per process. Seven themes share the classic dictionary, and the three
 * Office 2007 themes each get their own.
 */
using System.Reflection;
using System.Windows;
using QuaneniaSoftware.Windows;
using QuaneniaSoftware.Windows.Themes;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Themes {
	/// <summary>
	/// Provides a registrar for the <see cref="Assembly" /> to register contained <see cref="ThemedResourceDictionary" /> resources.
	/// </summary>
	public class WizardAssemblyThemedResourceDictionaryRegistrar : AssemblyThemedResourceDictionaryRegistrar {

		/// <summary>
		/// Static, so it is shared by every registrar instance and guards against registering
		/// twice.
		/// </summary>
		private static bool isRegistered = false;

		/// <summary>
		/// Ensures resource dictionaries in the current assembly are registered.
		/// </summary>
		public override void Register() {
			if (isRegistered) return;
			// Set before the registrations run, so a call that arrives while they are running
			// returns early, and a failed registration is not retried.
			isRegistered = true;

			// Register resource dictionaries
			ThemeManager.Register(CommonThemeName.AeroNormalColor.ToString(), "Wizard", typeof(WizardClassicDictionary));
			ThemeManager.Register(CommonThemeName.Default.ToString(), "Wizard", typeof(WizardClassicDictionary));
			ThemeManager.Register(CommonThemeName.ClassicColor.ToString(), "Wizard", typeof(WizardClassicDictionary));
			ThemeManager.Register(CommonThemeName.LunaMetallic.ToString(), "Wizard", typeof(WizardClassicDictionary));
			ThemeManager.Register(CommonThemeName.LunaNormalColor.ToString(), "Wizard", typeof(WizardClassicDictionary));
			ThemeManager.Register(CommonThemeName.LunaHomestead.ToString(), "Wizard", typeof(WizardClassicDictionary));
			// Only these three themes map to their own dictionary types.
			ThemeManager.Register(CommonThemeName.Office2007Black.ToString(), "Wizard", typeof(WizardOffice2007BlackDictionary));
			ThemeManager.Register(CommonThemeName.Office2007Blue.ToString(), "Wizard", typeof(WizardOffice2007BlueDictionary));
			ThemeManager.Register(CommonThemeName.Office2007Silver.ToString(), "Wizard", typeof(WizardOffice2007SilverDictionary));
			ThemeManager.Register(CommonThemeName.RoyaleNormalColor.ToString(), "Wizard", typeof(WizardClassicDictionary));
		}
	}
	
}
