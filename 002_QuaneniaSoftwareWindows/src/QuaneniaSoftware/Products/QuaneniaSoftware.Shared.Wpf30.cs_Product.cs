using System;
using System.ComponentModel;


namespace QuaneniaSoftware.Products
{
	/// <summary>
	/// Represents a data item that holds information related to a product.
	/// </summary>
	public class ProductData
	{
		/// <summary>
		/// Fields start at their defaults: null strings and image, false flags, and the enum's zero
		/// value, until a setter runs.
		/// </summary>
		AlgorithmFLicenseProductCodes productCode;
		string description;
		System.Windows.Media.ImageSource imageSource;
		bool isLicensed;
		string name;
		bool useEmphasis;

		/// <summary>
		/// Internal, so code outside this assembly can neither read nor set the product code.
		/// </summary>
		internal AlgorithmFLicenseProductCodes ProductCode
		{
			get
			{
				return productCode;
			}
			set
			{
				// Setters store any value as given, with no validation, so null strings or images
				// are kept.
				productCode = value;
			}
		}

		/// <summary>
		/// Gets or sets the description of the product.
		/// </summary>
		/// <value>A string containing the product description.</value>
		public string Description
		{
			get
			{
				return description;
			}
			// No change notification is raised, so data bindings read values only when they first
			// bind; set properties before display.
			set
			{
				description = value;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="ImageSource"/> of the icon for the product.
		/// </summary>
		/// <value>An <i>ImageSource</i> containing the icon for the product.</value>
		public System.Windows.Media.ImageSource ImageSource
		{
			get
			{
				return imageSource;
			}
			set
			{
				imageSource = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the product is licensed.
		/// </summary>
		/// <value>A Boolean indicating whether the product is licensed.</value>
		public bool IsLicensed
		{
			get
			{
				return isLicensed;
			}
			set
			{
				isLicensed = value;
			}
		}

		/// <summary>
		/// Gets or sets the marketing name of the product.
		/// </summary>
		/// <value>A string representing the marketing name of the product.</value>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the product's name should be shown with emphasis.
		/// </summary>
		/// <value>A Boolean indicating whether the product's name should be shown with emphasis.</value>
		public bool UseEmphasis
		{
			get
			{
				return useEmphasis;
			}
			set
			{
				useEmphasis = value;
			}
		}
	}
}
