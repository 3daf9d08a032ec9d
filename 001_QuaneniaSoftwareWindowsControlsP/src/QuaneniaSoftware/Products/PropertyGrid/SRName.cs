using System.Diagnostics.CodeAnalysis;

/// <summary>Points to the localizable resources in this product.</summary>
namespace QuaneniaSoftware.Products.PropertyGrid {

	/// <summary>
	/// Represents a resource string.
	/// </summary>
	public enum SRName {
		/// <summary>Gets the localized resource for the Text of the Reset Value menu item.</summary>
		UIPropertyGridContextMenuResetPropertyValueText,		
		/// <summary>Gets the localized resource for the Text of the Toggle Summary menu item.</summary>
		UIPropertyGridContextMenuToggleSummaryVisibilityText,		
		/// <summary>Gets the localized resource for the display text when no property description is available.</summary>
		UIPropertyGridSummaryNoDescriptionText,		
		/// <summary>Gets the localized resource for the display text when no property name is available.</summary>
		UIPropertyGridSummaryNoDisplayNameText,
	}
}
