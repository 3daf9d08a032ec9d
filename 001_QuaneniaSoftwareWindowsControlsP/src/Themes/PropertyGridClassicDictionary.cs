using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Themes
{
	/// <summary>Contains Classic theme resources.</summary>
	public sealed class PropertyGridClassicDictionary : PropertyGridCommonDictionary
	{

		/// <summary>
		/// Created on first read of Instance and reused after that, so all callers share one
		/// dictionary.
		/// </summary>
		private static PropertyGridClassicDictionary instance;

		/// <summary>
		/// Gets the singleton <c>PropertyGridClassicDictionary</c> instance.
		/// </summary>
		/// <value>The singleton <c>PropertyGridClassicDictionary</c> instance.</value>
		public static PropertyGridClassicDictionary Instance {
			get {
				if (instance == null) {
					// Lazy instance creation
					instance = new PropertyGridClassicDictionary();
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
				// The XAML is resolved against the assembly holding this class, so it must be
				// built into that assembly at this path.
				return GetLocationUri(System.Reflection.Assembly.GetExecutingAssembly(), "Themes/PropertyGrid/Classic.xaml");
			}
		}

		/// <summary>
		/// Gets the key used for the theme name.
		/// </summary>
		/// <value>The key used for the theme name.</value>
		public override string Theme { 
			get {
				// The theme key is the enum member's name, so renaming the member changes the key.
				return QuaneniaSoftware.Windows.Themes.CommonThemeName.Classic.ToString();
			}
		}

	}
}
