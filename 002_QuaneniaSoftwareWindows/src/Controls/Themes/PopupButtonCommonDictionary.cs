using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.Themes {
	/// <summary>
	/// Provides the base for PopupButton-related user interface theme-specific resources.
	/// </summary>
	public abstract class PopupButtonCommonDictionary : PopupButtonBaseDictionary {
		/// <summary>
		/// Keys are created on first access and then cached, so each property returns the same key
		/// instance every time after that.
		/// </summary>
		private static ComponentResourceKey backgroundBrushKey;
		private static ComponentResourceKey borderBrushKey;
		private static ComponentResourceKey foregroundDisabledBrushKey;
		private static ComponentResourceKey foregroundNormalBrushKey;
		private static ComponentResourceKey themeColorKey;

		/// <summary>
		/// Gets the key to the background brush.
		/// </summary>
		/// <value>
		/// The key to the background brush.
		/// </value>
		public static ResourceKey BackgroundBrushKey {
			get {
				// A key matches only XAML resources declared with the same owner type,
				// PopupButton, and the same name string.
				if (backgroundBrushKey == null) backgroundBrushKey = new ComponentResourceKey(typeof(PopupButton), "Background");
				return backgroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the key to the border brush.
		/// </summary>
		/// <value>
		/// The key to the border brush.
		/// </value>
		public static ResourceKey BorderBrushKey {
			get {
				if (borderBrushKey == null) borderBrushKey = new ComponentResourceKey(typeof(PopupButton), "Border");
				return borderBrushKey;
			}
		}

		/// <summary>
		/// Gets the key to the disabled foreground brush.
		/// </summary>
		/// <value>
		/// The key to the disabled foreground brush.
		/// </value>
		public static ResourceKey ForegroundDisabledBrushKey {
			get {
				// Each key needs its own name string. Two properties sharing a name would resolve
				// to the same resource.
				if (foregroundDisabledBrushKey == null) foregroundDisabledBrushKey = new ComponentResourceKey(typeof(PopupButton), "ForegroundDisabled");
				return foregroundDisabledBrushKey;
			}
		}

		/// <summary>
		/// Gets the key to the normal foreground brush.
		/// </summary>
		/// <value>
		/// The key to the normal foreground brush.
		/// </value>
		public static ResourceKey ForegroundNormalBrushKey {
			get {
				if (foregroundNormalBrushKey == null) foregroundNormalBrushKey = new ComponentResourceKey(typeof(PopupButton), "ForegroundNormal");
				return foregroundNormalBrushKey;
			}
		}

		/// <summary>
		/// Gets the key to the theme color brush.
		/// </summary>
		/// <value>
		/// The key to the theme color brush.
		/// </value>
		public static ResourceKey ThemeColorKey {
			get {
				// Renaming any of these strings breaks lookups from theme XAML that still uses the
				// old name.
				if (themeColorKey == null) themeColorKey = new ComponentResourceKey(typeof(PopupButton), "ThemeColor");
				return themeColorKey;
			}
		}
	}
}
