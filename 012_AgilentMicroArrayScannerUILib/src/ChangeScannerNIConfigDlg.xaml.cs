/*
 * A WPF dialog that hosts a ChangeScannerNIConfigCtrl, which is built from the scanner manager in
 * the constructor and added to a frame panel by that frame's Initialized handler. Once the frame
 * loads, the Close and Cancel buttons are bound one-way to the control's IsIdle and IsBusy. Cancel
 * asks the control to stop, and closing is refused while the control is busy. Callers read the
 * control's results through read-only pass-through properties, which fall back to false, an empty
 * string or null when no control exists.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Agilent.MicroArrayScanner.SystemLib;
using System.Net;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for ChangeScannerNIConfigDlg.xaml
    /// </summary>
    public partial class ChangeScannerNIConfigDlg : Window, INotifyPropertyChanged
    {
        #region implementation of INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion implementation of INotifyPropertyChanged interface

        #region Properties
        public ScannerMgrClass ScannerMgr { get; set; }
        public ChangeScannerNIConfigCtrl ChangeScannerNICfgCtrl { get; set; }

        /// <summary>
        /// True only once the control has recorded a LastUpdatedScannerIPInfo. It is false when the
        /// control is missing or nothing has been recorded yet.
        /// </summary>
        public bool IsIPAddrUpdated
        {
            get
            {
                if (ChangeScannerNICfgCtrl == null)
                    return false;
                return (ChangeScannerNICfgCtrl.LastUpdatedScannerIPInfo != null);
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when either the control or its last-updated
        /// info is missing, so callers get a usable string even before IsIPAddrUpdated turns true.
        /// </summary>
        public string LastUpdatedScannerIPAddrInfo
        {
            get
            {
                if ((ChangeScannerNICfgCtrl != null) && (ChangeScannerNICfgCtrl.LastUpdatedScannerIPInfo != null))
                    return ChangeScannerNICfgCtrl.LastUpdatedScannerIPInfo.IpAddress;
                return string.Empty;
            }
        }

        /// <summary>
        /// NewIPAddr, NewGateway and NewSnMask read straight through to the control. Each returns
        /// an empty string when the control is null.
        /// </summary>
        public string NewIPAddr
        {
            get
            {
                if (ChangeScannerNICfgCtrl == null)
                    return string.Empty;
                return ChangeScannerNICfgCtrl.NewIPAddr;
            }
        }

        public string NewGateway
        {
            get
            {
                if (ChangeScannerNICfgCtrl == null)
                    return string.Empty;
                return ChangeScannerNICfgCtrl.NewGateway;
            }
        }

        public string NewSnMask
        {
            get
            {
                if (ChangeScannerNICfgCtrl == null)
                    return string.Empty;
                return ChangeScannerNICfgCtrl.NewSnMask;
            }
        }

        /// <summary>
        /// Unlike the string properties, this one yields null when there is no control.
        /// </summary>
        public IPAddress CurrentHostIPAddress
        {
            get
            {
                if (ChangeScannerNICfgCtrl == null)
                    return null;
                return ChangeScannerNICfgCtrl.CurrentHostIPAddress;
            }
        }

        #endregion Properties

        #region Constructors and Initializer
        /// <summary>
        /// Constructor
        /// </summary>
        public ChangeScannerNIConfigDlg(ScannerMgrClass scannerMgr)
        {
            ScannerMgr = scannerMgr;
            // The control must exist before InitializeComponent runs, because the frame's
            // Initialized handler fires while the XAML loads; if the control were still null, that
            // handler would skip adding it.
            ChangeScannerNICfgCtrl = new ChangeScannerNIConfigCtrl(ScannerMgr);
            InitializeComponent();

            // The instruction text is joined with CRLF breaks and assigned after
            // InitializeComponent, since ChangeNIConfigInfo only exists once the XAML has loaded.
            string instruction = "- Before starting the scanner NI settings update process, make sure the scanner is:\r\n";
            instruction += "     Powered on, connected to the PC, and not doing any task\r\n";
            instruction += "- Don't power off the scanner or disconnect it from the PC during the process\r\n";
            instruction += "- After the process, power-cycle scanner to complete process:\r\n";
            instruction += "  1. Exit this dialog box\r\n";
            instruction += "  2. Turn off the power on the scanner using the power button\r\n";
            instruction += "  3. After 2 seconds, turn the scanner power on\r\n";
            instruction += "  4. Update the PC NI settings to match with the new scanner NI settings\r\n";
            instruction += "  5. When the scanner has initialized, connect to it in DIAG mode to verify the new\r\n";
            instruction += "     configuration.";
            ChangeNIConfigInfo.Text = instruction;
        }
        #endregion Constructors and Initializer

        #region event handler methods
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (ChangeScannerNICfgCtrl == null)
                return;     // nothing to do

            // Only signals the control to stop. The Cancel button is enabled just while the
            // control reports IsBusy.
            ChangeScannerNICfgCtrl.SetStopEvent();
        }
        #endregion event handler methods

        #region property/event handler methods
        private void ChangeScannerNIConfigCtrlFrame_Loaded(object sender, RoutedEventArgs e)
        {
            // *** Note *** - this event will be generated after the Init event, so we can call ChangeScannerNICfgCtrl methods safely
            // when we're here
            Binding binding1 = new Binding("IsIdle");
            // The source is set explicitly to the control instead of relying on DataContext. With
            // OneWay mode the buttons follow the control's state: Close is enabled only when the
            // control is idle, and Cancel only when it is busy.
            binding1.Source = ChangeScannerNICfgCtrl;
            binding1.Mode = BindingMode.OneWay;
            btClose.SetBinding(Button.IsEnabledProperty, binding1);
            Binding binding2 = new Binding("IsBusy");
            binding2.Source = ChangeScannerNICfgCtrl;
            binding2.Mode = BindingMode.OneWay;
            btCancel.SetBinding(Button.IsEnabledProperty, binding2);
        }

        private void ChangeScannerNIConfigCtrlFrame_Initialized(object sender, EventArgs e)
        {
            // dynamically add the change scanner NI config control to the UI - this is needed so that we can bind the properties (e.g. IsIdle/IsBusy) in this dialog
            // to the properties in the control
            if (ChangeScannerNICfgCtrl != null)
                ChangeScannerNICfgCtrlFrame.Children.Add(ChangeScannerNICfgCtrl);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Vetoing here also blocks the title-bar close and Alt+F4, not just the bound Close
            // button, so the dialog cannot go away mid-update.
            if (ChangeScannerNICfgCtrl.IsBusy == true)
            {
                MessageBox.Show(this, "System is busy! Please try later.", "", MessageBoxButton.OK, MessageBoxImage.Stop);
                e.Cancel = true;
                return;
            }
        }
        #endregion property/event handler methods

        #region private methods
        private void OnPropertyChanged(string propertyName)
        {
            // Checks for subscribers first, because invoking an event with no handlers attached
            // would throw.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion private methods
    }
}
