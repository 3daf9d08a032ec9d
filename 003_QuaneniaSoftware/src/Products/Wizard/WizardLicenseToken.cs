namespace QuaneniaSoftware.Products.Wizard {

	/// <summary>
	/// Implements a license token for the assembly.
	/// </summary>
	/// <remarks>Do not use this class directly from your code.</remarks>
	public sealed class WizardLicenseToken : QuaneniaLicenseToken {

		/// <summary>
		/// Initializes a new instance of the <see cref="WizardLicenseToken"/> class.
		/// </summary>
		public WizardLicenseToken() : this(null) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="WizardLicenseToken"/> class.
		/// </summary>
		/// <param name="owner">The object that constructed this token.</param>
		public WizardLicenseToken(object owner) : base(owner) {}
	}
}
