namespace QuaneniaSoftware.Products.Wizard {
	/// <summary>
	/// Represents a logo for this product.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public partial class WizardLogo : System.Windows.Controls.Canvas {

		/// <summary>
		/// Initializes a new instance of the <see cref="WizardLogo"/> class.
		/// </summary>
		public WizardLogo() {
			// Loads the named paths declared in the XAML markup; the paths are null until this
			// call returns.
			InitializeComponent();
		}
	}
}
