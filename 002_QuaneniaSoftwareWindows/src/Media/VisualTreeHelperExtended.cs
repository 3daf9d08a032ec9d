using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace QuaneniaSoftware.Windows.Media {
	/// <summary>
	/// Provides helper methods for walking up the visual tree.
	/// </summary>
	public static class VisualTreeHelperExtended {

		/// <summary>
		/// Returns the nearest ancestor of the specified element that is an instance of the specified type.
		/// </summary>
		/// <param name="element">The element to start from; it is not itself tested.</param>
		/// <param name="type">The type (class or interface) to look for.</param>
		/// <returns>The ancestor found, or <c>null</c> if there is none.</returns>
		public static DependencyObject GetAncestor(DependencyObject element, Type type) {
			if (element == null) throw new ArgumentNullException("element");
			return GetCurrentOrAncestor(GetParent(element), type);
		}

		/// <summary>
		/// Returns the specified element if it is an instance of the specified type, or else its nearest ancestor that is.
		/// </summary>
		/// <param name="element">The element to start from.</param>
		/// <param name="type">The type (class or interface) to look for.</param>
		/// <returns>The element or ancestor found, or <c>null</c> if there is none.</returns>
		public static DependencyObject GetCurrentOrAncestor(DependencyObject element, Type type) {
			if (type == null) throw new ArgumentNullException("type");
			while ((element != null) && (!type.IsInstanceOfType(element)))
				element = GetParent(element);
			return element;
		}

		/// <summary>
		/// Visuals go up the visual tree; content elements, which have no visual parent, go up the logical tree.
		/// </summary>
		private static DependencyObject GetParent(DependencyObject element) {
			if ((element is Visual) || (element is Visual3D))
				return VisualTreeHelper.GetParent(element);
			ContentElement contentElement = element as ContentElement;
			if (contentElement != null)
				return ContentOperations.GetParent(contentElement) ?? LogicalTreeHelper.GetParent(contentElement);
			return null;
		}
	}
}
