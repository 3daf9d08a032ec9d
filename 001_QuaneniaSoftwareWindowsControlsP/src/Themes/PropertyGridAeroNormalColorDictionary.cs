using System;
using System.Reflection;
using QuaneniaSoftware.Windows.Themes;


namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Themes {
	/// <summary>
	/// Provides a common <see cref="DataTemplate"/> and <see cref="Style"/> dictionary for the <see cref="PropertyGrid"/> control using the <see cref="CommonThemeName.AeroNormalColor"/> theme.
	/// </summary>
	public sealed class PropertyGridAeroNormalColorDictionary : PropertyGridCommonDictionary {

		/// <summary>
		/// Created on first access to Instance and then reused, so every consumer shares one
		/// dictionary object.
		/// </summary>
		static PropertyGridAeroNormalColorDictionary instance;

		/// <summary>
		/// Gets the singleton instance of the <see cref="PropertyGridAeroNormalColorDictionary"/> class.
		/// </summary>
		public static PropertyGridAeroNormalColorDictionary Instance {
			// There is no lock, so concurrent first access may build more than one instance. Only
			// the last one assigned is kept.
			get {
				if (instance == null)
					instance = new PropertyGridAeroNormalColorDictionary();
				return instance;
			}
		}

		/// <summary>
		/// Gets the location of this dictionary.
		/// </summary>
		public override Uri LocationUri {
			// The path is resolved against the assembly running this getter. The XAML file must
			// therefore ship in that assembly at this relative path.
			get { return ThemedResourceDictionary.GetLocationUri(Assembly.GetExecutingAssembly(), @"Themes/PropertyGrid/AeroNormalColor.xaml"); }
		}

		/// <summary>
		/// Gets the supported theme.
		/// </summary>
		public override string Theme {
			// The theme name comes from the enum member's name, so renaming that member changes
			// the string matched here.
			get { return CommonThemeName.AeroNormalColor.ToString(); }
		}
	}
}
