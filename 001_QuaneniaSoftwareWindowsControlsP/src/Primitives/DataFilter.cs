using System;
using System.ComponentModel;
using System.Windows;

namespace QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives
{
	/// <summary>
	/// Provides a base class for data filter implementations.
	/// </summary>
	public abstract class DataFilter : FrameworkElement, IDataFilter, ILogicalParent
	{
		/// <summary>
		/// Identifies the <see cref="FilterChanged"/> routed event.
		/// </summary>
		public static readonly RoutedEvent FilterChangedEvent = EventManager.RegisterRoutedEvent("FilterChanged", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventArgs>), typeof(DataFilter));

		/// <summary>
		/// Initializes static members of the <see cref="DataFilter"/> class.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline")]
		static DataFilter()
		{
			// Hook into IsEnabled property to force OnFilterChanged
			IsEnabledProperty.OverrideMetadata(typeof(DataFilter), new FrameworkPropertyMetadata(true, OnIsEnabledPropertyValueChanged));
		}

		/// <summary>
		/// Adds the specified logical child object.
		/// </summary>
		/// <param name="child">The child object.</param>
		void ILogicalParent.AddLogicalChild(object child)
		{
			// These forward to the protected FrameworkElement methods so that callers holding only
			// the interface can attach logical children.
			this.AddLogicalChild(child);
		}

		/// <summary>
		/// Removes the specified logical child object.
		/// </summary>
		/// <param name="child">The child object.</param>
		void ILogicalParent.RemoveLogicalChild(object child)
		{
			this.RemoveLogicalChild(child);
		}

		/// <summary>
		/// Gets whether the parent filter has the <see cref="DataFilter.IsFilterChangedEventSuppressed"/>
		/// property set to <c>true</c>.
		/// </summary>
		/// <value>
		/// <c>true</c> if the parent filter should not allow a <see cref="DataFilter.FilterChanged"/> event; otherwise, <c>false</c>.
		/// </value>
		private bool IsParentFilterChangedEventSuppressed
		{
			get
			{
				// Only a DataFilter parent counts. With any other parent, or none, nothing is
				// suppressed. Because the parent's check recurses, suppression anywhere up the
				// chain applies here.
				DataFilter parentFilter = this.Parent as DataFilter;
				if (null != parentFilter)
					return parentFilter.IsFilterChangedEventSuppressed;

				return false;
			}
		}

		/// <summary>
		/// Occurs when a <see cref="DataFilter"/> has changed and it should be reapplied.
		/// </summary>
		[Description("Occurs when a DataFilter has changed and it should be reapplied.")]
		public event EventHandler<RoutedEventArgs> FilterChanged
		{
			add => AddHandler(FilterChangedEvent, value);
			remove => RemoveHandler(FilterChangedEvent, value);
		}

		/// <summary>
		/// Filters the specified item.
		/// </summary>
		/// <param name="dataAccessor">The data accessor.</param>
		/// <returns>
		/// <c>true</c> if the item should be selected; otherwise, <c>false</c>.
		/// </returns>
		public abstract bool Filter(IDataAccessor dataAccessor);

		/// <summary>
		/// Occurs when the <see cref="UIElement.IsEnabled"/> property has changed.
		/// </summary>
		/// <param name="d">The <see cref="DependencyObject"/> on which the property's value has changed.</param>
		/// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> the instance containing the event data.</param>
		private static void OnIsEnabledPropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var filter = (DataFilter)d;
			// Force is needed because a filter that was just disabled reports itself as
			// suppressed, so without force disabling it would never raise FilterChanged. A
			// suppressed parent still blocks the event.
			if (!filter.IsParentFilterChangedEventSuppressed)
				filter.OnFilterChanged(true);
		}

		/// <summary>
		/// Gets whether the <see cref="DataFilter.FilterChangedEvent"/> event should not be raised when properties
		/// change.  This is useful when many changes must be made at once.
		/// </summary>
		/// <value>
		/// Whether the <see cref="DataFilter.FilterChangedEvent"/> event should not be raised when properties change.
		/// The default value is <c>false</c>.
		/// </value>
		protected virtual bool IsFilterChangedEventSuppressed
		{
			get
			{
				// A disabled filter suppresses its own events and, through the parent check, those
				// of every nested filter beneath it.
				if (!this.IsEnabled)
					return true;

				return this.IsParentFilterChangedEventSuppressed;
			}
		}

		/// <summary>
		/// Called when a filter should be reapplied.
		/// </summary>
		protected void OnFilterChanged()
		{
			this.OnFilterChanged(false);
		}

		/// <summary>
		/// Called when a filter should be reapplied.
		/// </summary>
		/// <param name="force">Whether to force a filter change.</param>
		protected virtual void OnFilterChanged(bool force)
		{
			// Force bypasses every suppression, including this filter's own disabled state.
			if ((force) || (!this.IsFilterChangedEventSuppressed))
				this.RaiseEvent(new RoutedEventArgs(FilterChangedEvent, this));
		}
	}
}
