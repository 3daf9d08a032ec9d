using System.Windows;

namespace QuaneniaSoftware.Windows {
	/// <summary>
	/// Provides data for a routed event whose action can be cancelled by a handler.
	/// </summary>
	public class CancelRoutedEventArgs : RoutedEventArgs {

		/// <summary>
		/// Initializes a new instance of the <see cref="CancelRoutedEventArgs"/> class.
		/// </summary>
		public CancelRoutedEventArgs() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="CancelRoutedEventArgs"/> class.
		/// </summary>
		/// <param name="routedEvent">The routed event identifier for this instance.</param>
		public CancelRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="CancelRoutedEventArgs"/> class.
		/// </summary>
		/// <param name="routedEvent">The routed event identifier for this instance.</param>
		/// <param name="source">An alternate source that will be reported when the event is handled.</param>
		public CancelRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) {}

		/// <summary>
		/// Gets or sets a value indicating whether the action that raised the event should be cancelled.
		/// </summary>
		public bool Cancel { get; set; }
	}
}
