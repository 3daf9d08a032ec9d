namespace QuaneniaSoftware.Products.Wizard {

	/// <summary>
	/// Provides runtime-related information for this assembly.
	/// </summary>
	public sealed class AssemblyInfo : QuaneniaSoftware.Products.AssemblyInfo {

		private static AssemblyInfo instance;
		private AssemblyInfo() {}
		
		/// <summary>
		/// Gets an AssemblyInfo instance for this assembly.
		/// </summary>
		public static AssemblyInfo Instance {
			get {
				if (instance == null)
					instance = new AssemblyInfo();
				return instance;
			}
		}
		
		/// <summary>
		/// Gets the type of license that applies to this assembly.
		/// </summary>
		public override AssemblyLicenseType LicenseType {
			get { return AssemblyLicenseType.Trial; }
		}
		
		/// <summary>
		/// Gets the platform for which this assembly was built.
		/// </summary>
		public override AssemblyPlatform Platform {
			get { return AssemblyPlatform.Wpf30; }
		}
		
		/// <summary>
		/// Gets the product code that applies to this assembly.
		/// </summary>
		public sealed override string ProductCode {
			get { return "WIZ"; }
		}
		
		/// <summary>
		/// Gets the product ID that applies to this assembly.
		/// </summary>
		public sealed override int ProductId {
			get { return 1; }
		}
	}
}
