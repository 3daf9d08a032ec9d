using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Windows;

namespace QuaneniaSoftware.Windows.Themes {
	/// <summary>
	/// Represents the base class that serves as the baseclass for a themed resource dictionary that is loaded at runtime.
	/// </summary>
	public abstract class ThemedResourceDictionary : ResourceDictionary {
		/// <summary>
		/// This guard keeps the source dictionary from being merged twice.
		/// </summary>
		private bool initialized;

		/// <summary>
		/// Gets the name of the resource group in which the themed resource dictionary belongs.
		/// </summary>
		/// <returns>The name of the resource group in which the themed resource dictionary belongs.</returns>
		public abstract string Group { get; }

		/// <summary>
		/// Gets the URI identifier specifying the location of the themed resource dictionary.
		/// </summary>
		/// <returns>The URI identifier specifying the location of the themed resource dictionary.</returns>
		public abstract Uri LocationUri { get; }

		/// <summary>
		/// Gets the name of the theme defining the resource dictionary's contents.
		/// </summary>
		/// <returns>The name of the theme defining the resource dictionary's contents.</returns>
		public abstract string Theme { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ThemedResourceDictionary"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		protected ThemedResourceDictionary() {
			// This calls the abstract LocationUri from the constructor. Overrides therefore run
			// before derived constructors and must not depend on derived instance fields.
			this.InitializeComponent();
		}

		/// <summary>
		/// Contains the resources of the <see cref="ThemedResourceDictionary"/>.
		/// </summary>
		private void InitializeComponent() {
			// Only do this once
			if (!this.initialized) {
				this.initialized = true;

				// Load the source resource dictionary
				if (this.LocationUri != null) {
					ResourceDictionary dictionary = new ResourceDictionary();
					dictionary.Source = this.LocationUri;
					if ((dictionary != null) && (dictionary.Count + dictionary.MergedDictionaries.Count > 0))
						this.MergedDictionaries.Add(dictionary);
				}
			}
		}
		
		#region Static Methods

		/// <summary>
		/// Returns a <see cref="Uri"/> to the specified resource path embedded in the specified assembly.
		/// </summary>
		/// <param name="assembly">The <see cref="Assembly"/> in which the resource resides.</param>
		/// <param name="relativeLocation">The relative location (using '/' as delimiter) of the resource, minus the root namespace.</param>
		/// <returns>A <see cref="Uri"/> to the specified resource path embedded in the specified assembly.</returns>
		/// <remarks>
		/// The URI is pack based, so it can only be used by components designed to work with pack URIs.  The assembly
		/// need not be configured to use resources.
		/// </remarks>
		public static Uri GetLocationUri(Assembly assembly, string relativeLocation) {
			// Validate parameters
			if (assembly == null) throw new ArgumentNullException("assembly");
			if (relativeLocation == null) throw new ArgumentNullException("relativeLocation");
			// A leading slash would produce a double slash after "component/" in the pack URI.
			if (relativeLocation.StartsWith("/", StringComparison.OrdinalIgnoreCase))
				throw new ArgumentException("The 'relativeLocation' parameter may not start with a '/' character.");

			// Create a string that remembers only the AssemblyName and Version attributes
			string fullName = assembly.FullName ?? string.Empty;
			// Only the name and the first attribute after it are used. Culture and key token are
			// dropped.
			string[] splitFullName = fullName.Split(',');
			// Split always returns at least one element, so an empty full name yields an empty
			// assembly name rather than an exception.
			string assemblyName = splitFullName[0].Trim();
			string assemblyVersion = string.Empty;
			if (splitFullName.Length > 1) {
				assemblyVersion = splitFullName[1].Trim();
				int equalIndex = assemblyVersion.IndexOf('=');
				// The text after '=' becomes ";v" plus that value, which pins the URI to that
				// assembly version. If there is no '=', no version part is added.
				assemblyVersion = (equalIndex != -1 ? ";v" + assemblyVersion.Substring(equalIndex + 1) : string.Empty);
			}

			// Build a URI String using the component name and version and wrap it in a pack URI
			return new Uri(string.Format(CultureInfo.InvariantCulture, "pack://application:,,,/{0}{1};component/{2}", assemblyName, assemblyVersion, relativeLocation), UriKind.RelativeOrAbsolute);
		}
		
		/// <summary>
		/// Loads a new instance of the <see cref="ResourceDictionary"/> class from the specified location and assembly.
		/// </summary>
		/// <param name="assembly">The <see cref="Assembly"/> in which the resource resides.</param>
		/// <param name="relativeLocation">The relative location (using '/' as delimiter) of the resource, minus the root namespace.</param>
		/// <returns>A new instance of the <see cref="ResourceDictionary"/> class from the specified location and assembly.</returns>
		public static ResourceDictionary LoadResourceDictionary(Assembly assembly, string relativeLocation) {
			// Setting Source loads the XAML at once, so a wrong path throws here, not on later
			// lookups.
			return new ResourceDictionary() { Source = GetLocationUri(assembly, relativeLocation) };
		}
		#endregion
	}
}
