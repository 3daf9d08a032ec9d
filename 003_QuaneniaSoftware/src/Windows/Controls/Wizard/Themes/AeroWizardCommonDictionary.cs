using QuaneniaSoftware.Windows.Controls.Wizard;
using QuaneniaSoftware.Windows;
using QuaneniaSoftware.Windows.Themes;
using System.Windows;
using System.Windows.Automation.Peers;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Themes {
	/// <summary>
	/// Base for the Aero wizard theme dictionaries. Every key below is created with AeroWizard as
	/// its owner type, so XAML must use that same type and the exact id string for lookups to
	/// match.
	/// </summary>
	public abstract class AeroWizardCommonDictionary : AeroWizardBaseDictionary {

		// Keys
		private static ComponentResourceKey buttonContainerBackgroundBrushKey = null;
		/// <summary>
		/// Each field stays null until its property is first read, and the property caches it
		/// there.
		/// </summary>
		private static ComponentResourceKey buttonContainerBorderBrushKey = null;
		private static ComponentResourceKey commandButtonArrowForegroundBrushKey = null;
		private static ComponentResourceKey commandButtonBackgroundHoverBrushKey = null;
		private static ComponentResourceKey commandButtonBackgroundPressedBrushKey = null;
		private static ComponentResourceKey commandButtonBorderFocusedBrushKey = null;
		private static ComponentResourceKey commandButtonBorderHoverBrushKey = null;
		private static ComponentResourceKey commandButtonBorderPressedBrushKey = null;
		private static ComponentResourceKey commandButtonForegroundHoverBrushKey = null;
		private static ComponentResourceKey commandButtonForegroundNormalBrushKey = null;
		private static ComponentResourceKey navigationArrowForegroundBrushKey = null;
		private static ComponentResourceKey navigationArrowBackgroundBrushKey = null;
		private static ComponentResourceKey navigationButtonBackgroundDisabledBrushKey = null;
		private static ComponentResourceKey navigationButtonBackgroundHoverBrushKey = null;
		private static ComponentResourceKey navigationButtonBackgroundNormalBrushKey = null;
		private static ComponentResourceKey navigationButtonBackgroundPressedBrushKey = null;
		private static ComponentResourceKey navigationButtonForegroundDisabledBrushKey = null;
		private static ComponentResourceKey navigationButtonForegroundNormalBrushKey = null;
		private static ComponentResourceKey navigationButtonShadowBrushKey = null;
		private static ComponentResourceKey pageInteriorBackgroundBrushKey = null;
		private static ComponentResourceKey pageInteriorHeaderBackgroundBrushKey = null;
		private static ComponentResourceKey pageInteriorHeaderForegroundBrushKey = null;
		private static ComponentResourceKey pageStyleKey = null;

		/// <summary>Gets the key for the <see cref="Wizard"/> button container background brush.</summary>
		public static ResourceKey ButtonContainerBackgroundBrushKey {
			get {
				// Created on first read and then reused, so later reads return the same key
				// object.
				if (buttonContainerBackgroundBrushKey == null) buttonContainerBackgroundBrushKey = new ComponentResourceKey(typeof(AeroWizard), "ButtonContainerBackground");
				return buttonContainerBackgroundBrushKey;
			}
		}

		/// <summary>Gets the key for the <see cref="Wizard"/> button container border brush.</summary>
		public static ResourceKey ButtonContainerBorderBrushKey {
			get {
				// The id string is what a resource in XAML must declare to be found by this key.
				if (buttonContainerBorderBrushKey == null) buttonContainerBorderBrushKey = new ComponentResourceKey(typeof(AeroWizard), "ButtonContainerBorder");
				return buttonContainerBorderBrushKey;
			}
		}
		
		/// <summary>Gets the key for the command button arrow foreground brush.</summary>
		public static ResourceKey CommandButtonArrowForegroundBrushKey {
			get {
				// Key ids are plain strings, and a typo on either the code or XAML side fails
				// silently: the brush simply is not found.
				if (commandButtonArrowForegroundBrushKey == null) commandButtonArrowForegroundBrushKey = new ComponentResourceKey(typeof(AeroWizard), "CommandButtonArrowForeground");
				return commandButtonArrowForegroundBrushKey;
			}
		}
		
		/// <summary>Gets the key for the command button background hover brush.</summary>
		public static ResourceKey CommandButtonBackgroundHoverBrushKey {
			get {
				// Hover, pressed and focused variants use separate keys so that each visual state
				// can map to its own brush.
				if (commandButtonBackgroundHoverBrushKey == null) commandButtonBackgroundHoverBrushKey = new ComponentResourceKey(typeof(AeroWizard), "CommandButtonBackgroundHover");
				return commandButtonBackgroundHoverBrushKey;
			}
		}
		
		/// <summary>Gets the key for the command button background pressed brush.</summary>
		public static ResourceKey CommandButtonBackgroundPressedBrushKey {
			get {
				// The id follows the pattern of the property name minus the "BrushKey" suffix.
				if (commandButtonBackgroundPressedBrushKey == null) commandButtonBackgroundPressedBrushKey = new ComponentResourceKey(typeof(AeroWizard), "CommandButtonBackgroundPressed");
				return commandButtonBackgroundPressedBrushKey;
			}
		}
		
		/// <summary>Gets the key for the command button border focused brush.</summary>
		public static ResourceKey CommandButtonBorderFocusedBrushKey {
			get {
				if (commandButtonBorderFocusedBrushKey == null) commandButtonBorderFocusedBrushKey = new ComponentResourceKey(typeof(AeroWizard), "CommandButtonBorderFocused");
				return commandButtonBorderFocusedBrushKey;
			}
		}
		
		/// <summary>Gets the key for the command button border hover brush.</summary>
		public static ResourceKey CommandButtonBorderHoverBrushKey {
			get {
				if (commandButtonBorderHoverBrushKey == null) commandButtonBorderHoverBrushKey = new ComponentResourceKey(typeof(AeroWizard), "CommandButtonBorderHover");
				return commandButtonBorderHoverBrushKey;
			}
		}
		
		/// <summary>Gets the key for the command button border pressed brush.</summary>
		public static ResourceKey CommandButtonBorderPressedBrushKey {
			get {
				// Renaming any of these id strings breaks every XAML resource that was declared
				// under the old id.
				if (commandButtonBorderPressedBrushKey == null) commandButtonBorderPressedBrushKey = new ComponentResourceKey(typeof(AeroWizard), "CommandButtonBorderPressed");
				return commandButtonBorderPressedBrushKey;
			}
		}
		
		/// <summary>Gets the key for the command button foreground hover brush.</summary>
		public static ResourceKey CommandButtonForegroundHoverBrushKey {
			get {
				if (commandButtonForegroundHoverBrushKey == null) commandButtonForegroundHoverBrushKey = new ComponentResourceKey(typeof(AeroWizard), "CommandButtonForegroundHover");
				return commandButtonForegroundHoverBrushKey;
			}
		}
		
		/// <summary>Gets the key for the command button foreground normal brush.</summary>
		public static ResourceKey CommandButtonForegroundNormalBrushKey {
			get {
				if (commandButtonForegroundNormalBrushKey == null) commandButtonForegroundNormalBrushKey = new ComponentResourceKey(typeof(AeroWizard), "CommandButtonForegroundNormal");
				return commandButtonForegroundNormalBrushKey;
			}
		}
		
		/// <summary>Gets the key for the navigation arrow foreground brush.</summary>
		public static ResourceKey NavigationArrowForegroundBrushKey {
			get {
				// Foreground and background of the navigation arrow are separate keys, so the
				// arrow glyph and its fill can differ.
				if (navigationArrowForegroundBrushKey == null) navigationArrowForegroundBrushKey = new ComponentResourceKey(typeof(AeroWizard), "NavigationArrowForeground");
				return navigationArrowForegroundBrushKey;
			}
		}
		
		/// <summary>Gets the key for the navigation arrow background brush.</summary>
		public static ResourceKey NavigationArrowBackgroundBrushKey {
			get {
				if (navigationArrowBackgroundBrushKey == null) navigationArrowBackgroundBrushKey = new ComponentResourceKey(typeof(AeroWizard), "NavigationArrowBackground");
				return navigationArrowBackgroundBrushKey;
			}
		}
		
		/// <summary>Gets the key for the navigation button background disabled brush.</summary>
		public static ResourceKey NavigationButtonBackgroundDisabledBrushKey {
			get {
				if (navigationButtonBackgroundDisabledBrushKey == null) navigationButtonBackgroundDisabledBrushKey = new ComponentResourceKey(typeof(AeroWizard), "NavigationButtonBackgroundDisabled");
				return navigationButtonBackgroundDisabledBrushKey;
			}
		}
		
		/// <summary>Gets the key for the navigation button background hover brush.</summary>
		public static ResourceKey NavigationButtonBackgroundHoverBrushKey {
			get {
				if (navigationButtonBackgroundHoverBrushKey == null) navigationButtonBackgroundHoverBrushKey = new ComponentResourceKey(typeof(AeroWizard), "NavigationButtonBackgroundHover");
				return navigationButtonBackgroundHoverBrushKey;
			}
		}
		
		/// <summary>Gets the key for the navigation button background normal brush.</summary>
		public static ResourceKey NavigationButtonBackgroundNormalBrushKey {
			get {
				if (navigationButtonBackgroundNormalBrushKey == null) navigationButtonBackgroundNormalBrushKey = new ComponentResourceKey(typeof(AeroWizard), "NavigationButtonBackgroundNormal");
				return navigationButtonBackgroundNormalBrushKey;
			}
		}
		
		/// <summary>Gets the key for the navigation button background pressed brush.</summary>
		public static ResourceKey NavigationButtonBackgroundPressedBrushKey {
			get {
				if (navigationButtonBackgroundPressedBrushKey == null) navigationButtonBackgroundPressedBrushKey = new ComponentResourceKey(typeof(AeroWizard), "NavigationButtonBackgroundPressed");
				return navigationButtonBackgroundPressedBrushKey;
			}
		}
		
		/// <summary>Gets the key for the navigation button foreground disabled brush.</summary>
		public static ResourceKey NavigationButtonForegroundDisabledBrushKey {
			get {
				// The id here is "NavigationButtonDisabledForeground", which does not follow the
				// property name's word order. XAML must use this string, not the property name.
				if (navigationButtonForegroundDisabledBrushKey == null) navigationButtonForegroundDisabledBrushKey = new ComponentResourceKey(typeof(AeroWizard), "NavigationButtonDisabledForeground");
				return navigationButtonForegroundDisabledBrushKey;
			}
		}
		
		/// <summary>Gets the key for the navigation button foreground normal brush.</summary>
		public static ResourceKey NavigationButtonForegroundNormalBrushKey {
			get {
				// As with the disabled key, the id puts "Normal" before "Foreground", not after
				// it.
				if (navigationButtonForegroundNormalBrushKey == null) navigationButtonForegroundNormalBrushKey = new ComponentResourceKey(typeof(AeroWizard), "NavigationButtonNormalForeground");
				return navigationButtonForegroundNormalBrushKey;
			}
		}
		
		/// <summary>Gets the key for the navigation button shadow brush.</summary>
		public static ResourceKey NavigationButtonShadowBrushKey {
			get {
				// Unlike the other keys, this id keeps the "BrushKey" suffix, so XAML must declare
				// it as "NavigationButtonShadowBrushKey".
				if (navigationButtonShadowBrushKey == null) navigationButtonShadowBrushKey = new ComponentResourceKey(typeof(AeroWizard), "NavigationButtonShadowBrushKey");
				return navigationButtonShadowBrushKey;
			}
		}
		
		/// <summary>Gets the key for the page interior background brush.</summary>
		public static ResourceKey PageInteriorBackgroundBrushKey {
			get {
				// Keys for the page interior area, kept apart from the keys for the header band
				// above it.
				if (pageInteriorBackgroundBrushKey == null) pageInteriorBackgroundBrushKey = new ComponentResourceKey(typeof(AeroWizard), "PageInteriorBackground");
				return pageInteriorBackgroundBrushKey;
			}
		}
		
		/// <summary>Gets the key for the page interior header background brush.</summary>
		public static ResourceKey PageInteriorHeaderBackgroundBrushKey {
			get {
				if (pageInteriorHeaderBackgroundBrushKey == null) pageInteriorHeaderBackgroundBrushKey = new ComponentResourceKey(typeof(AeroWizard), "PageInteriorHeaderBackground");
				return pageInteriorHeaderBackgroundBrushKey;
			}
		}
		
		/// <summary>Gets the key for the page interior header foreground brush.</summary>
		public static ResourceKey PageInteriorHeaderForegroundBrushKey {
			get {
				if (pageInteriorHeaderForegroundBrushKey == null) pageInteriorHeaderForegroundBrushKey = new ComponentResourceKey(typeof(AeroWizard), "PageInteriorHeaderForeground");
				return pageInteriorHeaderForegroundBrushKey;
			}
		}

		/// <summary>Gets the key for the <see cref="WizardPage"/> <see cref="Style"/>.</summary>
		public static ResourceKey PageStyleKey {
			get {
				// This key names a Style for WizardPage, not a brush, so the resource under it
				// must be a Style.
				if (pageStyleKey == null) pageStyleKey = new ComponentResourceKey(typeof(AeroWizard), "PageStyle");
				return pageStyleKey;
			}
		}
	}
}
