namespace QuaneniaSoftware.Products.Shared {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;
	using System.ComponentModel;

	/// <summary>
	/// Represents an InfoLogo instance.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public partial class InfoLogo : Canvas {

		/// <summary>
		/// Initializes a new instance of the <see cref="InfoLogo"/> class.
		/// </summary>
		public InfoLogo() {

			// Builds the canvas from its XAML, so the named paths exist only after this call.
			InitializeComponent();

		}
	}
}
