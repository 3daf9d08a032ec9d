using System;
using System.Globalization;
using System.Reflection;
using QuaneniaSoftware.Windows.Themes;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Themes {

	/// <summary>
	/// Represents a collection of shared tree list view resources for the Luna Metallic theme.
	/// </summary>
	/// <preliminary />
	/// <threadsafety static="true" instance="false" />
	public sealed class TreeListViewLunaMetallicDictionary : TreeListViewCommonDictionary {

		private static TreeListViewLunaMetallicDictionary instance;

		/// <summary>
		/// Gets the singleton instance of the resource dictionary.
		/// </summary>
		/// <value>The singleton instance of the resource dictionary.</value>
		public static TreeListViewLunaMetallicDictionary Instance {
			get {
				// The dictionary is created on first access and reused after that.
				if (instance == null)
					instance = new TreeListViewLunaMetallicDictionary();			
				return instance;
			}
		}

		/// <summary>
		/// Gets the location of the resource dictionary.
		/// </summary>
		/// <value>The location of the resource dictionary.</value>
		public override Uri LocationUri {
			// InvariantCulture keeps the formatted path independent of the current culture. The
			// assembly part comes from Assembly.ToString(), and a new Uri is built on every
			// access.
			get { return new Uri(String.Format(CultureInfo.InvariantCulture, "/{0};component/Themes/TreeListView/LunaMetallic.xaml", Assembly.GetExecutingAssembly()), UriKind.Relative); }
		}

		/// <summary>
		/// Gets the theme for the resource dictionary.
		/// </summary>
		/// <value>The theme for the resource dictionary.</value>
		public override string Theme {
			// The theme is the name of the enum member as a string.
			get { return CommonThemeName.LunaMetallic.ToString(); }
		}

	}

}
