namespace QuaneniaSoftware.Windows.Themes {
	/// <summary>
	/// Represents the base class that serves as the baseclass for a class that registers <see cref="ThemedResourceDictionary"/> instances at runtime.
	/// </summary>
	/// <remarks>
	/// One of these single-instance classes will reside in an assembly, and will be called upon to register its
	/// dictionaries with the lookless controls.
	/// </remarks>
	public abstract class AssemblyThemedResourceDictionaryRegistrar {

		// Methods

		/// <summary>
		/// Registers <see cref="ThemedResourceDictionary"/> instances at runtime.
		/// </summary>
		public abstract void Register();
	}
}
