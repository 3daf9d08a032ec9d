using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuaneniaSoftware.Windows.Themes;


namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Themes {
	/// <summary>
	/// Provides a common <see cref="DataTemplate"/> and <see cref="Style"/> dictionary for the <see cref="PropertyGrid"/> control.
	/// </summary>
	public abstract class PropertyGridCommonDictionary : PropertyGridBaseDictionary {

		/// <summary>
		/// Each key is created on first request and then kept, so every caller of a property gets
		/// the same instance. Theme dictionaries and consuming templates must look up through these
		/// properties rather than building their own keys.
		/// </summary>
		private static ResourceKey	backgroundDisabledBrushKey,
									backgroundNormalBrushKey,
									borderBrushKey,
									categoryHeaderBackgroundBrushKey,
									categoryHeaderForegroundBrushKey,
									foregroundDisabledBrushKey,
									foregroundNormalBrushKey,
									marginBackgroundBrushKey,
									selectionActiveForegroundBrushKey,
									selectionActiveInnerBackgroundBrushKey,
									selectionActiveOuterBackgroundBrushKey,
									selectionActiveOuterBorderBrushKey,
									selectionInactiveForegroundBrushKey,
									selectionInactiveInnerBackgroundBrushKey,
									selectionInactiveOuterBackgroundBrushKey,
									selectionInactiveOuterBorderBrushKey,
									summaryBackgroundBrushKey,
									summarySplitterBackgroundBrushKey,
									expansionToggleButtonStyleKey,
									summarySplitterThumbStyleKey,
									nameCellControlTemplateKey;

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the disabled background color.
		/// </summary>
		public static ResourceKey BackgroundDisabledBrushKey {
			// Lazy creation has no locking, so two threads on first access could each build a key.
			// Both keys compare equal because they hold the same type and id, so a lookup still
			// succeeds with either.
			get {
				// The key pairs typeof(PropertyGrid) with the string "BackgroundDisabledBrush". A
				// theme's XAML must declare its brush under this same pair, otherwise lookups fall
				// through to an ancestor dictionary or fail.
				if (backgroundDisabledBrushKey == null) backgroundDisabledBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "BackgroundDisabledBrush");
				return backgroundDisabledBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the normal background color.
		/// </summary>
		public static ResourceKey BackgroundNormalBrushKey {
			get {
				// The id string must match the key declared in each theme's XAML exactly; renaming
				// it here without changing every theme breaks the lookup.
				if (backgroundNormalBrushKey == null) backgroundNormalBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "BackgroundNormalBrush");
				return backgroundNormalBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the border color.
		/// </summary>
		public static ResourceKey BorderBrushKey {
			get {
				if (borderBrushKey == null) borderBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "BorderBrush");
				return borderBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the category header background color.
		/// </summary>
		public static ResourceKey CategoryHeaderBackgroundBrushKey {
			get {
				// Category header keys come as a background and foreground pair, and a theme is
				// expected to define both.
				if (categoryHeaderBackgroundBrushKey == null) categoryHeaderBackgroundBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "CategoryHeaderBackgroundBrush");
				return categoryHeaderBackgroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the category header foreground color.
		/// </summary>
		public static ResourceKey CategoryHeaderForegroundBrushKey {
			get {
				if (categoryHeaderForegroundBrushKey == null) categoryHeaderForegroundBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "CategoryHeaderForegroundBrush");
				return categoryHeaderForegroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the disabled foreground color.
		/// </summary>
		public static ResourceKey ForegroundDisabledBrushKey {
			get {
				if (foregroundDisabledBrushKey == null) foregroundDisabledBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "ForegroundDisabledBrush");
				return foregroundDisabledBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the normal foreground color.
		/// </summary>
		public static ResourceKey ForegroundNormalBrushKey {
			get {
				if (foregroundNormalBrushKey == null) foregroundNormalBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "ForegroundNormalBrush");
				return foregroundNormalBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the margin background color.
		/// </summary>
		public static ResourceKey MarginBackgroundBrushKey {
			get {
				if (marginBackgroundBrushKey == null) marginBackgroundBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "MarginBackgroundBrush");
				return marginBackgroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the active selection foreground color.
		/// </summary>
		public static ResourceKey SelectionActiveForegroundBrushKey {
			get {
				// The selection keys come in an active set and an inactive set, each with a
				// foreground, an inner background, an outer background and an outer border. A
				// theme is expected to define all eight.
				if (selectionActiveForegroundBrushKey == null) selectionActiveForegroundBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "SelectionActiveForegroundBrush");
				return selectionActiveForegroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the active selection inner background color.
		/// </summary>
		public static ResourceKey SelectionActiveInnerBackgroundBrushKey {
			get {
				if (selectionActiveInnerBackgroundBrushKey == null) selectionActiveInnerBackgroundBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "SelectionActiveInnerBackgroundBrush");
				return selectionActiveInnerBackgroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the active selection outer background color.
		/// </summary>
		public static ResourceKey SelectionActiveOuterBackgroundBrushKey {
			get {
				if (selectionActiveOuterBackgroundBrushKey == null) selectionActiveOuterBackgroundBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "SelectionActiveOuterBackgroundBrush");
				return selectionActiveOuterBackgroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the active selection outer border color.
		/// </summary>
		public static ResourceKey SelectionActiveOuterBorderBrushKey {
			get {
				if (selectionActiveOuterBorderBrushKey == null) selectionActiveOuterBorderBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "SelectionActiveOuterBorderBrush");
				return selectionActiveOuterBorderBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the inactive selection foreground color.
		/// </summary>
		public static ResourceKey SelectionInactiveForegroundBrushKey {
			get {
				if (selectionInactiveForegroundBrushKey == null) selectionInactiveForegroundBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "SelectionInactiveForegroundBrush");
				return selectionInactiveForegroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the inactive selection inner background color.
		/// </summary>
		public static ResourceKey SelectionInactiveInnerBackgroundBrushKey {
			get {
				if (selectionInactiveInnerBackgroundBrushKey == null) selectionInactiveInnerBackgroundBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "SelectionInactiveInnerBackgroundBrush");
				return selectionInactiveInnerBackgroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the inactive selection outer background color.
		/// </summary>
		public static ResourceKey SelectionInactiveOuterBackgroundBrushKey {
			get {
				if (selectionInactiveOuterBackgroundBrushKey == null) selectionInactiveOuterBackgroundBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "SelectionInactiveOuterBackgroundBrush");
				return selectionInactiveOuterBackgroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the inactive selection outer border color.
		/// </summary>
		public static ResourceKey SelectionInactiveOuterBorderBrushKey {
			get {
				if (selectionInactiveOuterBorderBrushKey == null) selectionInactiveOuterBorderBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "SelectionInactiveOuterBorderBrush");
				return selectionInactiveOuterBorderBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the summary background color.
		/// </summary>
		public static ResourceKey SummaryBackgroundBrushKey {
			get {
				if (summaryBackgroundBrushKey == null) summaryBackgroundBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "SummaryBackgroundBrush");
				return summaryBackgroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> <see cref="ResourceKey"/> for the summary splitter background color.
		/// </summary>
		public static ResourceKey SummarySplitterBackgroundBrushKey {
			get {
				if (summarySplitterBackgroundBrushKey == null) summarySplitterBackgroundBrushKey = new ComponentResourceKey(typeof(PropertyGrid), "SummarySplitterBackgroundBrush");
				return summarySplitterBackgroundBrushKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Style"/> <see cref="ResourceKey"/> for the expansion toggle button.
		/// </summary>
		public static ResourceKey ExpansionToggleButtonStyleKey {
			get {
				// This key and the two after it identify a Style or a ControlTemplate rather than
				// a Brush. The resource stored under each must be of that type.
				if (expansionToggleButtonStyleKey == null) expansionToggleButtonStyleKey = new ComponentResourceKey(typeof(PropertyGrid), "ExpansionToggleButtonStyle");
				return expansionToggleButtonStyleKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="Style"/> <see cref="ResourceKey"/> for the summary splitter visual.
		/// </summary>
		public static ResourceKey SummarySplitterThumbStyleKey {
			get {
				if (summarySplitterThumbStyleKey == null) summarySplitterThumbStyleKey = new ComponentResourceKey(typeof(PropertyGrid), "SummarySplitterThumbStyle");
				return summarySplitterThumbStyleKey;
			}
		}

		/// <summary>
		/// Gets the <see cref="NameCell"/> control template <see cref="ResourceKey"/>.
		/// </summary>
		public static ResourceKey NameCellControlTemplateKey {
			get {
				// This key names a control template, so the resource a theme stores under it must
				// be a ControlTemplate.
				if (nameCellControlTemplateKey == null) nameCellControlTemplateKey = new ComponentResourceKey(typeof(PropertyGrid), "NameCellControlTemplate");
				return nameCellControlTemplateKey;
			}
		}
	}
}
