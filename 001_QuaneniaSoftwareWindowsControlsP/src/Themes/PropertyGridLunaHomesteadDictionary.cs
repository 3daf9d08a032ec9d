using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Themes
{
	/// <summary>Contains Luna Homestead theme resources.</summary>
	public sealed class PropertyGridLunaHomesteadDictionary : PropertyGridCommonDictionary
	{

		/// <summary>
		/// Created on first read of Instance and reused after that, so every caller shares one
		/// dictionary object.
		/// </summary>
		private static PropertyGridLunaHomesteadDictionary instance;

		/// <summary>
		/// Gets the singleton <c>PropertyGridLunaHomesteadDictionary</c> instance.
		/// </summary>
		/// <value>The singleton <c>PropertyGridLunaHomesteadDictionary</c> instance.</value>
		public static PropertyGridLunaHomesteadDictionary Instance {
			get {
				if (instance == null) {
					// Lazy instance creation
					instance = new PropertyGridLunaHomesteadDictionary();
				}
				return instance;
			}
		}

		/// <summary>
		/// Gets the location <see cref="System.Uri"/> of this <see cref="I:ThemedResourceDictionary"/>.
		/// </summary>
		/// <value>The location <see cref="System.Uri"/> of this <see cref="I:ThemedResourceDictionary"/>.</value>
		public override Uri LocationUri { 
			get {
				// The executing assembly is the one holding this class, so the XAML must be built
				// into that assembly at this relative path.
				return GetLocationUri(System.Reflection.Assembly.GetExecutingAssembly(), "Themes/PropertyGrid/LunaHomestead.xaml");
			}
		}

		/// <summary>
		/// Gets the key used for the theme name.
		/// </summary>
		/// <value>The key used for the theme name.</value>
		public override string Theme { 
			get {
				// The theme key is the enum member's name, so renaming that member changes the
				// key.
				return QuaneniaSoftware.Windows.Themes.CommonThemeName.LunaHomestead.ToString();
			}
		}

	}
}
