using System;
using System.Reflection;

namespace QuaneniaSoftware.Windows.Controls.Themes {

	/// <summary>
	/// Provides the user interface theme-specific resources for the LunaNormal theme.
	/// </summary>
	public sealed class PopupButtonLunaNormalColorDictionary : PopupButtonCommonDictionary {
		private static PopupButtonLunaNormalColorDictionary instance;

		/// <summary>
		/// Gets the singleton theme dictionary instance of the <see cref="PopupButtonLunaNormalColorDictionary"/> class.
		/// </summary>
		/// <value>The singleton theme dictionary instance of the <see cref="PopupButtonLunaNormalColorDictionary"/> class.</value>
		public static PopupButtonLunaNormalColorDictionary Instance {
			get {
				// The instance is built on first access. Construction loads and merges the XAML at
				// LocationUri, so that cost is paid once per instance.
				if (instance == null) {
					instance = new PopupButtonLunaNormalColorDictionary();
				}
				return instance;
			}
		}

		/// <summary>
		/// Gets the uniform resource identifier (URI) to a resource dictionary directly or indirectly merged by the resource dictionary instance.
		/// </summary>
		/// <returns>The uniform resource identifier (URI) to a resource dictionary directly or indirectly merged by the resource dictionary instance.</returns>
		public override Uri LocationUri {
			// The base constructor reads this before this class's constructor body runs. It must
			// stay free of instance state, using only the executing assembly and a fixed path.
			get { return QuaneniaSoftware.Windows.Themes.ThemedResourceDictionary.GetLocationUri(Assembly.GetExecutingAssembly(), "Themes/PopupButton/LunaNormalColor.xaml"); }
		}

		/// <summary>
		/// Gets the name of the theme defining the resource dictionary's contents.
		/// </summary>
		/// <returns>
		///		The name of the theme defining the resource dictionary's contents.
		/// </returns>
		public override string Theme {
			// The theme name is the enum member's text, so renaming that member changes the theme
			// this dictionary reports.
			get { return QuaneniaSoftware.Windows.Themes.CommonThemeName.LunaNormalColor.ToString(); }
		}
	}
}
