namespace QuaneniaSoftware.Windows.Controls {
	using System.Windows;

	/// <summary>
	/// Provides data for routed events which reference an item.
	/// </summary>
	/// <typeparam name="T">The type of the item.</typeparam>
	public class ItemRoutedEventArgs<T> : RoutedEventArgs {

		private T item;

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemRoutedEventArgs{T}"/> class.
		/// </summary>
		/// <param name="item">The item referenced by the event.</param>
		public ItemRoutedEventArgs(T item) {
			this.item = item;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemRoutedEventArgs{T}"/> class.
		/// </summary>
		/// <param name="item">The item referenced by the event.</param>
		/// <param name="routedEvent">The routed event identifier for this instance.</param>
		public ItemRoutedEventArgs(T item, RoutedEvent routedEvent) : base(routedEvent) {
			this.item = item;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemRoutedEventArgs{T}"/> class.
		/// </summary>
		/// <param name="item">The item referenced by the event.</param>
		/// <param name="routedEvent">The routed event identifier for this instance.</param>
		/// <param name="source">An alternate source that will be reported when the event is handled.</param>
		public ItemRoutedEventArgs(T item, RoutedEvent routedEvent, object source) : base(routedEvent, source) {
			this.item = item;
		}

		/// <summary>
		/// Gets the item referenced by the event.
		/// </summary>
		public T Item {
			get { return this.item; }
		}
	}
}
