using System.Windows;
using System.Windows.Media;

namespace QuaneniaSoftware.Windows.Controls
{
	/// <summary>
	/// Provides event data for elements that are being custom drawn.
	/// </summary>
	public class CustomDrawElementCustomDrawEventArgs : CustomDrawEventArgs<CustomDrawElement>
	{
		/// <summary>
		/// Initializes a new instance of the CustomDrawElementCustomDrawEventArgs type.
		/// </summary>
		/// <param name="routedEvent">A 
		/// <see cref="T:System.Windows.RoutedEvent" />
		/// that identifies this routed event.</param>
		/// <param name="element">The element being custom drawn.</param>
		/// <param name="drawingContext">The <see cref="DrawingContext" /> that can be used to draw 
		/// the element.</param>
		public CustomDrawElementCustomDrawEventArgs(RoutedEvent routedEvent, CustomDrawElement element, DrawingContext drawingContext) : base(routedEvent, element, drawingContext)
		{ }
	}
}
