/*
 * Guides the user through typing a barcode for each available scanner slot, one slot at a time.
 * The slot manager supplies the current slot. The Set button stores the typed text on that slot,
 * moves to the slot the manager reports next and clears the box. A slot-status change from the
 * scanner manager can pick up a slot when none was available. Each slot change refreshes the
 * prompt and the Set button's enabled state through bindings made when the window loads, and the
 * scanner-manager subscription lives from construction until closing.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for InputBarcodeWnd.xaml
    /// </summary>
    public partial class InputBarcodeWnd : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Scanner Manager.
        /// </summary>
        public SystemLib.ScannerMgrClass ScannerMgr { get; set; }
        /// <summary>
        /// Assigned only in UpdatePromptMessage, which also raises the notification the prompt
        /// binding listens to.
        /// </summary>
        public string PromptMsg { get; protected set; }
        /// <summary>
        /// Null when the slot manager has no available slot. Assigning it raises no notification,
        /// so each change is followed by UpdatePromptMessage.
        /// </summary>
        public UtilLib.SlotClass CurSlot { get; protected set; }
        /// <summary>
        /// Derived from CurSlot, so it is announced by hand in UpdatePromptMessage. It drives the
        /// Set button's IsEnabled binding.
        /// </summary>
        public bool HasAvailableSlot
        {
            get
            {
                return CurSlot != null;
            }
        }
        public InputBarcodeWnd(SystemLib.ScannerMgrClass scannerMgr)
        {
            this.ScannerMgr = scannerMgr;
            this.CurSlot = this.ScannerMgr.SlotMgr.GetNextAvailableSlot();

            // Runs before InitializeComponent, while no binding exists yet. The bindings created
            // in Window_Loaded read the value already stored.
            this.UpdatePromptMessage();

            this.InitializeComponent();

            ScannerMgr.PropertyChanged += OnScannerMgrPropertyChanged;

            this.txBarcode.Text = string.Empty;
            // Limits typed input to the slot's slide id length.
            this.txBarcode.MaxLength = UtilLib.SlotClass.MaxSlideIdLength;
        }

        public void OnScannerMgrPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "ErrorState")
            {
            }
            else if (data.PropertyName == "UpdateSlotSlideStatus")
            {
                // A new slot is taken only when the window has none. A slot already being edited
                // is kept, though its prompt is still refreshed.
                if (this.CurSlot == null)
                {
                    // Switch to next available slot
                    this.CurSlot = this.ScannerMgr.SlotMgr.GetNextAvailableSlot();                                    
                }
                this.UpdatePromptMessage();                                     
            }
        }

        protected void UpdatePromptMessage()
        {
            if (this.CurSlot != null)
            {
                string inputMsg = LocalizedUILibMsgResources.GetString("dlgInputBarcodePrompt_Msg");
                this.PromptMsg = string.Format(inputMsg, this.CurSlot.SlotNum);
            }
            else
            {
                this.PromptMsg = LocalizedUILibMsgResources.GetString("dlgInputBarcodeNoSlotAvailable_Msg");
            }

            this.OnPropertyChanged("PromptMsg");
            this.OnPropertyChanged("HasAvailableSlot");
        }

        private void txBarcode_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }

        private void btSet_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurSlot == null)
            {
                return;
            }

            string barcodeStr = this.txBarcode.Text;
            if (barcodeStr == string.Empty)
            {
                string promptMsg = LocalizedUILibMsgResources.GetString("dlgInputBarcodeNoBarcodeErr_Msg");
                MessageBox.Show(string.Format(promptMsg, this.CurSlot.SlotNum));
                return;
            }
            
            // Fetched before the barcode is stored. If the manager still returns the current slot,
            // the entry is refused with the no-slide message and nothing is saved.
            UtilLib.SlotClass slot = this.ScannerMgr.SlotMgr.GetNextAvailableSlot();            
            if (this.CurSlot.Equals(slot))
            {
                string promptMsg = LocalizedUILibMsgResources.GetString("dlgInputBarcodeNoSlideErr_Msg");
                MessageBox.Show(string.Format(promptMsg, this.CurSlot.SlotNum));
                return;
            }

            this.CurSlot.UpdateBarcode(barcodeStr, true);

            // Moves to the slot fetched above. When that is null, the prompt update below disables
            // the Set button.
            this.CurSlot = slot;

            this.txBarcode.Text = string.Empty;

            this.UpdatePromptMessage();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Binding bindPromptMsg = new Binding("PromptMsg");
            bindPromptMsg.Source = this;
            bindPromptMsg.Mode = BindingMode.OneWay;
            // Both bindings are one-way with the window as source, so they follow the
            // notifications raised in UpdatePromptMessage.
            this.txbBarcodeInputPrompt.SetBinding(TextBlock.TextProperty, bindPromptMsg);

            Binding bindEnable = new Binding("HasAvailableSlot");
            bindEnable.Source = this;
            bindEnable.Mode = BindingMode.OneWay;
            this.btSet.SetBinding(Button.IsEnabledProperty, bindEnable);

            this.txBarcode.Focus();

        }
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Unsubscribing stops the scanner manager from holding this window and calling its
            // handler after it closes.
            this.ScannerMgr.PropertyChanged -= this.OnScannerMgrPropertyChanged;
        }
    }
}
