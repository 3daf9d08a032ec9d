namespace QuaneniaSoftware.Windows.Controls {
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;

	/// <summary>
	/// Provides data for routed events which reference a <see cref="ContextMenu"/>.
	/// </summary>
	public class ContextMenuItemRoutedEventArgs : ItemRoutedEventArgs<ContextMenu> {

		/// <summary>
		/// Initializes a new instance of the <see cref="ContextMenuItemRoutedEventArgs"/> class.
		/// </summary>
		/// <param name="item">The item referenced by the event.</param>
		public ContextMenuItemRoutedEventArgs(ContextMenu item) : base(item) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ContextMenuItemRoutedEventArgs"/> class.
		/// </summary>
		/// <param name="item">The item referenced by the event.</param>
		/// <param name="routedEvent">The routed event identifier for this instance.</param>
		public ContextMenuItemRoutedEventArgs(ContextMenu item, RoutedEvent routedEvent) : base(item, routedEvent) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ContextMenuItemRoutedEventArgs"/> class.
		/// </summary>
		/// <param name="item">The item referenced by the event.</param>
		/// <param name="routedEvent">The routed event identifier for this instance.</param>
		/// <param name="source">An alternate source that will be reported when the event is handled.</param>
		public ContextMenuItemRoutedEventArgs(ContextMenu item, RoutedEvent routedEvent, object source) : base(item, routedEvent, source) {
		}
	}
}
