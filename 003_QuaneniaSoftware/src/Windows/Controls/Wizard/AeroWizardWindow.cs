using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System;

namespace QuaneniaSoftware.Windows.Controls.Wizard {

    /// <summary>
    /// Represents an Aero window with a default <see cref="GlassWindow.GlassThicknessProperty"/> that works well for running under Aero.
    /// </summary>
    public class AeroWizardWindow : GlassWindow {

        /// <summary>
        /// Initializes the <see cref="AeroWizardWindow"/> class.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
        static AeroWizardWindow() {
            // Extends the glass 40 units down from the top edge only, leaving the other three
            // edges at zero.
            GlassThicknessProperty.OverrideMetadata(typeof(AeroWizardWindow), new FrameworkPropertyMetadata(new Thickness(0, 40, 0, 0)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AeroWizardWindow"/> class.
        /// </summary>
        public AeroWizardWindow() : base() {
            // On these systems the icon and title are hidden by default; they remain visible
            // elsewhere.
            if (IsWindowsVista) {
                IsIconVisible = false;
                IsTitleVisible = false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the code is running on a Windows Vista operating system.
        /// </summary>
        /// <value>A value indicating whether the code is running on a Windows Vista operating system.</value>
        internal static bool IsWindowsVista {
			// True for any major version of 6 or higher, so later Windows versions are included as
			// well.
			get { return (System.Environment.OSVersion.Version.Major >= 6); }
        }
    }
}
