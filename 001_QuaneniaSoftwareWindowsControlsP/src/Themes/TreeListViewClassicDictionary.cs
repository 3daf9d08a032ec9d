using System;
using System.Globalization;
using System.Reflection;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Themes {
	/// <summary>Represents an object that is used to construct <see cref="PropertyGrid"/> theme dictionary instances.</summary>
	public sealed class TreeListViewClassicDictionary : TreeListViewCommonDictionary
	{
		// Fields
		private static TreeListViewClassicDictionary instance;

		/// <summary>Gets a value that indicates the singleton instance for the class.</summary>
		/// <value>The singleton instance for the class.</value>
		public static TreeListViewClassicDictionary Instance {
			get {
                // Created on first access and reused afterwards; this check has no locking.
                if (instance == null) {
					instance = new TreeListViewClassicDictionary();
				}
				return instance;
			}
		}

		/// <summary>Gets the XAML location as a <see cref="Uri"/>.</summary>
		/// <value>The XAML location as a <see cref="Uri"/>.</value>
		public override Uri LocationUri {
            // The pack path is built from the executing assembly's full name, so the XAML is
            // loaded from the assembly that holds this class.
            get { return new Uri(string.Format(CultureInfo.InvariantCulture, "/{0};component/Themes/TreeListView/Classic.xaml", Assembly.GetExecutingAssembly()), UriKind.Relative); }
		}

		/// <summary>Gets the theme.</summary>
		/// <value>The theme.</value>
		public override string Theme {
            // The theme name comes from the enum member name, so it has to match the names that
            // theme lookup uses.
            get { return Windows.Themes.CommonThemeName.Classic.ToString(); }
		}

	}

}
