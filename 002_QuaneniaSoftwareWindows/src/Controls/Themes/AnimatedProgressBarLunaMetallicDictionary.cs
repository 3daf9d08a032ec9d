namespace QuaneniaSoftware.Windows.Controls.Themes {
	using System;
	using System.Reflection;
	using System.Windows;
	using QuaneniaSoftware.Windows.Themes;

	/// <summary>
	/// Represents a resource dictionary for <see cref="T:QuaneniaSoftware.Windows.Controls.AnimatedProgressBar"/> controls using the LunaMetallic theme.
	/// </summary>
	public sealed class AnimatedProgressBarLunaMetallicDictionary : AnimatedProgressBarCommonDictionary {

		/// <summary>
		/// Created on first use and kept for the life of the process.
		/// </summary>
		private static AnimatedProgressBarLunaMetallicDictionary instance;

		/// <summary>
		/// Initializes a new instance of the <see cref="AnimatedProgressBarLunaMetallicDictionary"/> class.
		/// </summary>
		public AnimatedProgressBarLunaMetallicDictionary() : base() {
		}

		/// <summary>
		/// Gets the static instance.
		/// </summary>
		/// <value>The static instance.</value>
		public static new AnimatedProgressBarLunaMetallicDictionary Instance {
			// Hides the base Instance, so access through this type returns the LunaMetallic
			// dictionary.
			get {
				if (instance == null) {
					instance = new AnimatedProgressBarLunaMetallicDictionary();
				}
				return instance;
			}
		}

		/// <summary>
		/// Gets the location of the resources within the assembly.
		/// </summary>
		/// <value>The location of the resources.</value>
		public override Uri LocationUri {
			get {
				// The path is relative to the assembly that holds this class.
				return ThemedResourceDictionary.GetLocationUri(Assembly.GetExecutingAssembly(), "Themes/AnimatedProgressBar/LunaMetallic.xaml");
			}
		}

		/// <summary>
		/// Gets the name of the theme.
		/// </summary>
		/// <value>The name of the theme.</value>
		public override string Theme {
			get {
				// The theme name is the enum member's name as text.
				return CommonThemeName.LunaMetallic.ToString();
			}
		}
	}
}
