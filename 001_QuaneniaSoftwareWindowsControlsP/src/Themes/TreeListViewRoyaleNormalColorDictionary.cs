using System;
using System.Globalization;
using System.Reflection;
using QuaneniaSoftware.Windows.Themes;

#if CODE_ANALYSIS
using System.Diagnostics.CodeAnalysis;
#endif

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Themes {
	/// <summary>
	/// Provides a theme dictionary with the colors in the Royale Normal themed color scheme.
	/// </summary>
	/// <remarks>
	/// This is a generated class.
	/// </remarks>
	public sealed class TreeListViewRoyaleNormalColorDictionary : TreeListViewCommonDictionary {

		private static TreeListViewRoyaleNormalColorDictionary instance;

		/// <summary>
		/// Gets the singleton instance.
		/// </summary>
		public static TreeListViewRoyaleNormalColorDictionary Instance {
			get {
				if (instance == null)
					instance = new TreeListViewRoyaleNormalColorDictionary();
				return instance;
			}
		}

		/// <summary>
		/// Gets the URI for the theme dictionary location.
		/// </summary>
		/// <value>The URI for the theme dictionary location.</value>
		public override Uri LocationUri {
			get {
				return new Uri(String.Format(CultureInfo.InvariantCulture, "/{0};component/Themes/TreeListView/RoyaleNormalColor.xaml", Assembly.GetExecutingAssembly()), UriKind.Relative);
			}
		}
		
		/// <summary>
		/// Gets the theme for which this dictionary is associated.
		/// </summary>
		/// <value>The theme for which this dictionary is associated.</value>
	    public override String Theme {
	        get {
	            return CommonThemeName.RoyaleNormalColor.ToString();
	        }
	    }
	}
}
