using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls.Calendar {
	/// <summary>
	/// Represents the base class used for controls that contain a DateTime property and allow the user to edit it.
	/// </summary>
	public abstract class DateTimeControlBase : Control {

		/// <summary>
		/// Identifies the <see cref="DateTimeChanged"/> routed event.
		/// </summary>
		/// <remarks>
		/// <para>
		/// <b>Routed Event Information</b>
		/// </para>
		/// <list type="bullet">
		/// <item><description><b>Routing Strategy:</b> Bubble</description></item>
		/// <item><description><b>Event Data:</b> <see cref="DateTimePropertyChangedRoutedEventArgs"/></description></item>
		/// </list>
		/// </remarks>
		public static readonly RoutedEvent DateTimeChangedEvent = EventManager.RegisterRoutedEvent("DateTimeChanged", RoutingStrategy.Bubble, typeof(EventHandler<DateTimePropertyChangedRoutedEventArgs>), typeof(DateTimeControlBase));
		
		/// <summary>
		/// Identifies the <see cref="DateTime"/> property.
		/// </summary>
		public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register("DateTime",
		                                                                                         typeof(DateTime),
		                                                                                         typeof(DateTimeControlBase),
		                                                                                         new FrameworkPropertyMetadata(System.DateTime.Now, OnDateTimePropertyValueChanged, CoerceDateTimePropertyValue));

		/// <summary>
		/// Occurs after the <see cref="DateTimeControlBase"/>'s <see cref="DateTime"/> property has changed.
		/// </summary>
		[Description("Occurs after the DateTimeControlBase's DateTime property has changed.")]
		public event EventHandler<DateTimePropertyChangedRoutedEventArgs> DateTimeChanged {
			// Handlers are kept in the routed event store rather than a delegate field, so they
			// also receive events bubbling from child controls.
			add {
				this.AddHandler(DateTimeChangedEvent, value);
			}
			remove {
				this.RemoveHandler(DateTimeChangedEvent, value);
			}
		}

		/// <summary>
		/// Called when the value of the <see cref="DateTime"/> property needs to be coerced.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> on which the value is being coerced.</param>
		/// <param name="value">The value that should be coerced.</param>
		/// <returns>The coerced value.</returns>
		private static object CoerceDateTimePropertyValue(DependencyObject obj, object value) {
			DateTimeControlBase dateTimeControlBase = (DateTimeControlBase)obj;
			// The static callback forwards to the virtual overload so derived classes constrain
			// values without touching metadata. The cast is sound because the property is
			// registered only on DateTimeControlBase and its descendants.
			return dateTimeControlBase.CoerceDateTimePropertyValue((DateTime)value);
		}

		/// <summary>
		/// Called when the <see cref="DateTimeChanged"/> event is raised.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">A <see cref="DateTimePropertyChangedRoutedEventArgs"/> containing the event data.</param>
		private static void OnDateTimeChangedEvent(object sender, DateTimePropertyChangedRoutedEventArgs e) {
			((DateTimeControlBase)sender).OnDateTimeChanged(e);
		}

		/// <summary>
		/// Called when the value of the <see cref="DateTime"/> property is changed.
		/// </summary>
		/// <param name="obj">The <see cref="DependencyObject"/> on which the value was changed.</param>
		/// <param name="e">A <see cref="DependencyPropertyChangedEventArgs"/> containing the event data.</param>
		private static void OnDateTimePropertyValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
			// Runs only when the coerced value differs from the previous effective value, so
			// setting the same value again, or a value coerced back to the current one, raises no
			// event. Old and new values here are the coerced ones.
			DateTimePropertyChangedRoutedEventArgs newEventArgs = new DateTimePropertyChangedRoutedEventArgs(DateTimeControlBase.DateTimeChangedEvent, (DateTime)e.OldValue, (DateTime)e.NewValue);
			((DateTimeControlBase)obj).RaiseEvent(newEventArgs);
		}

#pragma warning disable 1591

		/// <summary>
		/// Initializes the <see cref="DateTimeControlBase"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static DateTimeControlBase() {
			// Class handler registered once per type, so OnDateTimeChanged runs for every
			// DateTimeChanged raised on this control before instance handlers attached with
			// DateTimeChanged, and derived classes need no handler of their own. Because the event
			// bubbles, the handler also fires for changes raised by nested DateTimeControlBase
			// children; sender is the control whose handler list is being walked, while the
			// changed control is in e.Source.
			EventManager.RegisterClassHandler(typeof(DateTimeControlBase), DateTimeControlBase.DateTimeChangedEvent, new EventHandler<DateTimePropertyChangedRoutedEventArgs>(OnDateTimeChangedEvent));
		}

#pragma warning restore 1591

		/// <summary>
		/// Coerces the <see cref="DateTime"/> property value.
		/// </summary>
		/// <param name="value">The value that should be coerced.</param>
		/// <returns>The coerced value.</returns>
		/// <remarks>
		/// Overriden by a derived class to apply constraint logic to the <see cref="DateTime"/> property value.
		/// </remarks>
		protected virtual DateTime CoerceDateTimePropertyValue(DateTime value) {
			// Default performs no constraint. Overrides must return a value; whatever they return
			// becomes the effective value.
			return value;
		}

		/// <summary>
		/// Gets or sets the date and time value of the control.
		/// </summary>
		public DateTime DateTime {
			get {
				return (DateTime)GetValue(DateTimeProperty);
			}
			set {
				// Goes through the dependency property system, so coercion and change notification
				// also apply to bindings, styles and animations, not only this setter.
				SetValue(DateTimeProperty, value);
			}
		}

		/// <summary>
		/// Called when the <see cref="DateTime"/> property is changed.
		/// </summary>
		/// <param name="e">A <see cref="DateTimePropertyChangedRoutedEventArgs"/> containing the event data.</param>
		protected virtual void OnDateTimeChanged(DateTimePropertyChangedRoutedEventArgs e) {
		}
	}
}
