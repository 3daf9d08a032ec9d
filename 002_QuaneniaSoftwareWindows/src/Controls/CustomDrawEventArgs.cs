using System.Windows;
using System.Windows.Media;

namespace QuaneniaSoftware.Windows.Controls
{
	/// <summary>
	/// Provides event data for custom drawing events.
	/// </summary>
	public class CustomDrawEventArgs<T> : RoutedEventArgs
	{
		/// <summary>
		/// Both values are set only in the constructor and have no setters, so handlers cannot
		/// replace them.
		/// </summary>
		private DrawingContext drawingContext;
		private T element;

		/// <summary>
		/// Initializes a new instance of the CustomDrawEventArgs{T} type.
		/// </summary>
		/// <param name="routedEvent">A 
		/// <see cref="T:System.Windows.RoutedEvent" />
		/// that identifies this routed event.</param>
		/// <param name="element">The element being custom drawn.</param>
		/// <param name="drawingContext">The <see cref="DrawingContext" /> that can be used to draw 
		/// the element.</param>
		public CustomDrawEventArgs(RoutedEvent routedEvent, T element, DrawingContext drawingContext) : base(routedEvent)
		{
			// No null checks are done, so Element and DrawingContext hold exactly what the raiser
			// passed, null included.
			this.element = element;
			this.drawingContext = drawingContext;
		}

		/// <summary>
		/// Gets a <see cref="DrawingContext" /> that can be used to draw the element.
		/// </summary>
		public DrawingContext DrawingContext
		{
			get { return this.drawingContext; }
		}

		/// <summary>
		/// Gets the element being drawn.
		/// </summary>
		public T Element
		{
			get { return this.element; }
		}
	}
}
