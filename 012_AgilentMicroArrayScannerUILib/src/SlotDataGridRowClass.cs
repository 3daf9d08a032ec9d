/*
 * Wraps one slot record as a WPF data-grid row that exposes selectability and an LED brush for
 * bindings. Changes to the slot's state properties are marshalled onto the row's dispatcher
 * thread, where they may clear the selection and then notify bindings. Once loaded, the row binds
 * its own hit-testing to IsSelectable. A blink timer calls OnBlinkTimerTick to alternate the
 * stored LED brush.
 */
namespace Agilent.MicroArrayScanner.UILib
{
	using System;
	using System.ComponentModel;
    using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Media;
	using System.Windows.Input;


    using Agilent.MicroArrayScanner.UtilLib;

    public class SlotDataGridRowClass : DataGridRow, INotifyPropertyChanged
    {
        #region CLASS-SPECIFIC DELEGATES
        
        /// <summary>
        /// Signature of OnSlotPropertyChanged, used to re-invoke it on the dispatcher thread.
        /// </summary>
        public delegate void OnSlotPropertyChangedDelegate(Object sender, PropertyChangedEventArgs data);

        #endregion Delegates

        #region EVENTS

        /// <summary>
        /// Raised together with PropertyChanged, with the same property name, by OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler SlotPropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

		#region PROPERTIES

        public bool HeaderBlinkOff { get; set; }

        /// <summary>
        /// Reference to the underlying Data for the row
        /// </summary>
        public SlotClass Slot { get { return Item as SlotClass; } }
		/// <summary>
		/// False when no slot is attached; also drives IsHitTestVisible through the binding set in
		/// OnRowLoaded.
		/// </summary>
		public bool IsSelectable
		{
			get { return (Slot != null) && Slot.IsUIConfigurable; }
		}

        public SolidColorBrush LedBrush
        {
            // The blink brush is shown only while the slot is in blink state; otherwise the slot's
            // own state brush wins, so OnBlinkTimerTick has no visible effect on a row that is not
            // blinking.
            get 
            {
                if (((SlotClass) Item).IsInBlinkState)
                {
                    return m_LEDColorBrush;
                }
                return ((SlotClass) Item).StateBrush;
            }
            set 
            { 
                // Raising LedBrush makes bound elements re-read the getter, which may still return
                // StateBrush instead of this value.
                m_LEDColorBrush = value;
                OnPropertyChanged("LedBrush");
            }
        }
		
		public Color LedColor
		{
			get
			{
				// A row with no item yet shows gray.
				if (Item == null)
					return Brushes.Gray.Color;

				return (Item as SlotClass).StateBrush.Color;
			}
		}	

		#endregion Properties

		/// <summary>
		/// Holds the brush last set by OnBlinkTimerTick; starts gray until the first tick.
		/// </summary>
		protected SolidColorBrush m_LEDColorBrush = Brushes.Gray;

        #region METHODS

            #region PUBLIC

        /// <summary>
        /// A true flag blanks the LED with a transparent brush; false restores the slot's state
        /// brush, so alternating flags makes the LED blink.
        /// </summary>
        public void OnBlinkTimerTick(bool blinkFlag)
        {
            if (blinkFlag == true)
            {
                LedBrush = Brushes.Transparent;
            }
            else 
            {
                LedBrush = (Item as SlotClass).StateBrush;
            }
        }

        public void OnSlotPropertyChanged(Object sender, PropertyChangedEventArgs data)
        {
            // Invoke is synchronous, so the slot's thread waits until the row has handled the
            // change on its own thread.
            if (Dispatcher.CheckAccess() == false)
            {
                Dispatcher.Invoke(new OnSlotPropertyChangedDelegate(OnSlotPropertyChanged), new object[] { sender, data });
                return;
            }

			if (data.PropertyName == "CurState" || data.PropertyName == "StateInfo" || data.PropertyName == "StateBrush")
			{
				// A row whose slot stops being UI-configurable must not stay selected, so it is
				// deselected before bindings are told.
				if (IsSelected == true && IsSelectable == false)
				{
					IsSelected = false;
				}

				// IsSelectable has no setter, so these notifications are the only way bound
				// elements learn its new value.
				OnPropertyChanged("IsSelectable");
				OnPropertyChanged("LedBrush");
			}
        }

            #endregion Public

            #region PROTECTED

        protected override void OnInitialized(EventArgs e)
        {
            // The hit-test binding is set once the row is loaded.
            Loaded += OnRowLoaded;
            
            base.OnInitialized(e);
        }

        protected void OnRowLoaded(Object sender, RoutedEventArgs e)
        {
            Binding xisHitTestable = new Binding("IsSelectable");
            xisHitTestable.Source = this;
            xisHitTestable.Mode = BindingMode.OneWay;
            // SetBinding replaces any earlier binding on the property, so a repeated Loaded event
            // leaves just one binding.
            SetBinding(UIElement.IsHitTestVisibleProperty, xisHitTestable);
        }

        protected override void OnItemChanged(Object oldItem, Object newItem)
        {
            SlotClass second = newItem as SlotClass;

            // Item is expected to hold the new slot here, so the row starts listening to that
            // slot's property changes.
            if (second != null)
            {
                (Item as SlotClass).PropertyChanged += OnSlotPropertyChanged;
            }
            base.OnItemChanged(oldItem, newItem);
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
        }

        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
        }

		/// <summary>
		/// Property changes go to both PropertyChanged and SlotPropertyChanged listeners.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

			if (this.SlotPropertyChanged != null)
				this.SlotPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

            #endregion Protected

        #endregion Methods

	}
}
