using QuaneniaSoftware.Windows.Themes;

#if CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
#endif

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Themes {

	/// <summary>
	/// Represents a type that can register assembly themed resource dictionaries with the <see cref="ThemeManager"/>.
	/// </summary>
	public class PropertyGridAssemblyThemedResourceDictionaryRegistrar : AssemblyThemedResourceDictionaryRegistrar {
		
		private static bool isRegistered;

		/// <include file='Global.xml' path='/Global/Methods/Method[@name="Register"]/*' />
		public override void Register() {
			if (isRegistered)
				return;
			isRegistered = true;

			// Register
			ThemeManager.Register(CommonThemeName.Aero.ToString(), "PropertyGrid", typeof(PropertyGridAeroNormalColorDictionary));
			ThemeManager.Register(CommonThemeName.Classic.ToString(), "PropertyGrid", typeof(PropertyGridClassicDictionary));
			ThemeManager.Register(CommonThemeName.Standard.ToString(), "PropertyGrid", typeof(PropertyGridClassicDictionary));
			ThemeManager.Register(CommonThemeName.LunaHomestead.ToString(), "PropertyGrid", typeof(PropertyGridLunaHomesteadDictionary));
			ThemeManager.Register(CommonThemeName.LunaMetallic.ToString(), "PropertyGrid", typeof(PropertyGridLunaMetallicDictionary));
			ThemeManager.Register(CommonThemeName.LunaNormalColor.ToString(), "PropertyGrid", typeof(PropertyGridLunaNormalColorDictionary));
			ThemeManager.Register(CommonThemeName.Office2007Black.ToString(), "PropertyGrid", typeof(PropertyGridOffice2007BlackDictionary));
			ThemeManager.Register(CommonThemeName.Office2007Blue.ToString(), "PropertyGrid", typeof(PropertyGridOffice2007BlueDictionary));
			ThemeManager.Register(CommonThemeName.Office2007Silver.ToString(), "PropertyGrid", typeof(PropertyGridOffice2007SilverDictionary));
			ThemeManager.Register(CommonThemeName.RoyaleNormalColor.ToString(), "PropertyGrid", typeof(PropertyGridRoyaleNormalColorDictionary));
		}
	}
}
