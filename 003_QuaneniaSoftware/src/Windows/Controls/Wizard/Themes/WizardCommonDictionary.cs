/*
 * Supplies shared resource keys for Wizard themes: eleven static properties each return a
 * ComponentResourceKey owned by the Wizard type with a fixed string id, so theme XAML and code can
 * name the same brushes. Each key is created on the first read of its property and kept in a
 * matching private static field, and later reads return that same object. The keys are static, so
 * every derived theme dictionary shares one set. Derived types such as the Classic dictionary
 * supply the location and theme, while the group comes from the Wizard base dictionary.
 */
using QuaneniaSoftware.Windows.Themes;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.Wizard.Themes {

    /// <summary>
    /// Represents a common resource dictionary for Wizard themes.
    /// </summary>
    public abstract class WizardCommonDictionary : WizardBaseDictionary {

        /// <summary>
        /// Backing caches for the key properties below; each stays null until its property is first
        /// read and is not reset afterwards.
        /// </summary>
        private static ComponentResourceKey backgroundBrushKey;
        private static ComponentResourceKey buttonContainerBackgroundBrushKey;
        private static ComponentResourceKey buttonContainerBorderBrushKey;
        private static ComponentResourceKey pageBlankBackgroundBrushKey;
        private static ComponentResourceKey pageBlankHeaderBackgroundBrushKey;
        private static ComponentResourceKey pageExteriorBackgroundBrushKey;
        private static ComponentResourceKey pageExteriorBorderBrushKey;
        private static ComponentResourceKey pageExteriorHeaderBackgroundBrushKey;
        private static ComponentResourceKey pageInteriorBackgroundBrushKey;
        private static ComponentResourceKey pageInteriorBorderBrushKey;
        private static ComponentResourceKey pageInteriorHeaderBackgroundBrushKey;

        /// <summary>
        /// Gets the backgroundBrushKey.
        /// </summary>
        /// <value>The backgroundBrushKey.</value>
        public static ResourceKey BackgroundBrushKey {
            // The null check means the key is built only on the first call; every later call
            // returns the cached instance, so repeated reads of this property yield the same
            // reference.
            get {
                if (backgroundBrushKey == null)
                    backgroundBrushKey = new ComponentResourceKey(typeof(Wizard), "Background");
                // Resource lookup matches ComponentResourceKey values by owner type and id, so a
                // key declared in XAML with typeof(Wizard) and the same id string refers to this
                // resource.
                return backgroundBrushKey;
            }
        }

        /// <summary>
        /// Gets the buttonContainerBackgroundBrushKey.
        /// </summary>
        /// <value>The buttonContainerBackgroundBrushKey.</value>
        public static ResourceKey ButtonContainerBackgroundBrushKey {
            // Same lazy pattern as BackgroundBrushKey; the id passed here, not the property name,
            // is what a theme file must use to define this brush.
            get {
                if (buttonContainerBackgroundBrushKey == null)
                    buttonContainerBackgroundBrushKey = new ComponentResourceKey(typeof(Wizard), "ButtonContainerBackground");
                return buttonContainerBackgroundBrushKey;
            }
        }

        /// <summary>
        /// Gets the buttonContainerBorderBrushKey.
        /// </summary>
        /// <value>The buttonContainerBorderBrushKey.</value>
        public static ResourceKey ButtonContainerBorderBrushKey {
            // Built once on first read, like the other keys; the id string is the only thing that
            // distinguishes this key from its siblings, since all share the Wizard owner type.
            get {
                if (buttonContainerBorderBrushKey == null)
                    buttonContainerBorderBrushKey = new ComponentResourceKey(typeof(Wizard), "ButtonContainerBorder");
                return buttonContainerBorderBrushKey;
            }
        }

        /// <summary>
        /// Gets the pageBlankBackgroundBrushKey.
        /// </summary>
        /// <value>The pageBlankBackgroundBrushKey.</value>
        public static ResourceKey PageBlankBackgroundBrushKey {
            // Lazily created and cached in pageBlankBackgroundBrushKey; a null field is the only
            // signal that the key has not yet been built.
            get {
                if (pageBlankBackgroundBrushKey == null)
                    pageBlankBackgroundBrushKey = new ComponentResourceKey(typeof(Wizard), "PageBlankBackground");
                return pageBlankBackgroundBrushKey;
            }
        }

        /// <summary>
        /// Gets the pageBlankHeaderBackgroundBrushKey.
        /// </summary>
        /// <value>The pageBlankHeaderBackgroundBrushKey.</value>
        public static ResourceKey PageBlankHeaderBackgroundBrushKey {
            get {
                if (pageBlankHeaderBackgroundBrushKey == null)
                    pageBlankHeaderBackgroundBrushKey = new ComponentResourceKey(typeof(Wizard), "PageBlankHeaderBackground");
                return pageBlankHeaderBackgroundBrushKey;
            }
        }

        /// <summary>
        /// Gets the pageExteriorBackgroundBrushKey.
        /// </summary>
        /// <value>The pageExteriorBackgroundBrushKey.</value>
        public static ResourceKey PageExteriorBackgroundBrushKey {
            // Same first-read creation as the other keys, with its own id under the Wizard owner
            // type.
            get {
                if (pageExteriorBackgroundBrushKey == null)
                    pageExteriorBackgroundBrushKey = new ComponentResourceKey(typeof(Wizard), "PageExteriorBackground");
                return pageExteriorBackgroundBrushKey;
            }
        }

        /// <summary>
        /// Gets the pageExteriorBorderBrushKey.
        /// </summary>
        /// <value>The pageExteriorBorderBrushKey.</value>
        public static ResourceKey PageExteriorBorderBrushKey {
            get {
                if (pageExteriorBorderBrushKey == null)
                    pageExteriorBorderBrushKey = new ComponentResourceKey(typeof(Wizard), "PageExteriorBorder");
                return pageExteriorBorderBrushKey;
            }
        }

        /// <summary>
        /// Gets the pageExteriorHeaderBackgroundBrushKey.
        /// </summary>
        /// <value>The pageExteriorHeaderBackgroundBrushKey.</value>
        public static ResourceKey PageExteriorHeaderBackgroundBrushKey {
            // Cached after the first read, so callers comparing this key by reference against an
            // earlier read get a match.
            get {
                if (pageExteriorHeaderBackgroundBrushKey == null)
                    pageExteriorHeaderBackgroundBrushKey = new ComponentResourceKey(typeof(Wizard), "PageExteriorHeaderBackground");
                return pageExteriorHeaderBackgroundBrushKey;
            }
        }

        /// <summary>
        /// Gets the pageInteriorBackgroundBrushKey.
        /// </summary>
        /// <value>The pageInteriorBackgroundBrushKey.</value>
        public static ResourceKey PageInteriorBackgroundBrushKey {
            get {
                if (pageInteriorBackgroundBrushKey == null)
                    pageInteriorBackgroundBrushKey = new ComponentResourceKey(typeof(Wizard), "PageInteriorBackground");
                return pageInteriorBackgroundBrushKey;
            }
        }

        /// <summary>
        /// Gets the pageInteriorBorderBrushKey.
        /// </summary>
        /// <value>The pageInteriorBorderBrushKey.</value>
        public static ResourceKey PageInteriorBorderBrushKey {
            // The id given here is what theme XAML must match character for character, not the
            // property name, because lookup compares id strings.
            get {
                if (pageInteriorBorderBrushKey == null)
                    pageInteriorBorderBrushKey = new ComponentResourceKey(typeof(Wizard), "PageInterionBorder");
                return pageInteriorBorderBrushKey;
            }
        }

        /// <summary>
        /// Gets the pageInteriorHeaderBackgroundBrushKey.
        /// </summary>
        /// <value>The pageInteriorHeaderBackgroundBrushKey.</value>
        public static ResourceKey PageInteriorHeaderBackgroundBrushKey {
            // Last of the lazily built keys; like the others it is created on first access and
            // then returned unchanged for every later call.
            get {
                if (pageInteriorHeaderBackgroundBrushKey == null)
                    pageInteriorHeaderBackgroundBrushKey = new ComponentResourceKey(typeof(Wizard), "PageInteriorHeaderBackground");
                return pageInteriorHeaderBackgroundBrushKey;
            }
        }
    }
}
