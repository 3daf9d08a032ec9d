using System.Collections;
using System.Windows;

namespace QuaneniaSoftware.Windows {
	/// <summary>
	/// Provides data for a routed event raised when a property holding a sequence of values has changed.
	/// </summary>
	public class IEnumerablePropertyChangedRoutedEventArgs : RoutedEventArgs {

		private IEnumerable oldValue;
		private IEnumerable newValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="IEnumerablePropertyChangedRoutedEventArgs"/> class.
		/// </summary>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
		/// <param name="routedEvent">The routed event identifier for this instance.</param>
		public IEnumerablePropertyChangedRoutedEventArgs(IEnumerable oldValue, IEnumerable newValue, RoutedEvent routedEvent) : base(routedEvent) {
			this.oldValue = oldValue;
			this.newValue = newValue;
		}

		/// <summary>
		/// Gets the new value of the property.
		/// </summary>
		public IEnumerable NewValue {
			get { return this.newValue; }
		}

		/// <summary>
		/// Gets the old value of the property.
		/// </summary>
		public IEnumerable OldValue {
			get { return this.oldValue; }
		}
	}
}
