using System.Windows;
using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.Windows.Controls.Wizard {

	/// <summary>
	/// Represents a wizard using the Microsoft(R) Windows Vista(TM) Aero(TM)-style "wizard97" appearance.
	/// </summary>
	/// <remarks><b>AeroWizard</b> is intended for use in Windows Vista(TM) applications only.</remarks>
	public class AeroWizard : Wizard {

		/// <summary>
		/// Identifies the <see cref="Icon"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IconProperty;

		/// <summary>
		/// Initializes the <see cref="AeroWizard"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static AeroWizard() {
			// Registered with no default value and no change callback, so Icon stays null until it
			// is set and changing it triggers no code here.
			IconProperty = DependencyProperty.Register("Icon", typeof(ImageSource), typeof(AeroWizard),
				new FrameworkPropertyMetadata((PropertyChangedCallback)null));
			// Without this override AeroWizard would inherit the base Wizard style instead of its
			// own Aero template.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AeroWizard), new FrameworkPropertyMetadata(typeof(AeroWizard)));
		}

		/// <summary>
		/// Gets or sets the icon of the wizard window.
		/// </summary>
		public ImageSource Icon {
			get { return (ImageSource)GetValue(IconProperty); }
			set { SetValue(IconProperty, value); }
		}

	}
}
