/*
 * Shows a dialog that hosts a JTAG player control, built from the scanner manager, beside fixed
 * upgrade instructions. The constructor creates the control, the frame's Initialized handler
 * places it in the panel, and the Loaded handler ties the Close button's enabled state to the
 * control's IsJTagExecIdle flag. While that flag is false, closing the window is refused with an
 * error message, so the dialog stays open while a JTAG run is in progress.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Agilent.MicroArrayScanner.UtilLib;
using System.ComponentModel;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.JTag;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// JTAGPlayerDlg.xaml 的交互逻辑
    /// </summary>
    public partial class JTAGPlayerDlg : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ScannerMgrClass ScannerMgr { get; set; }
        public JTagPlayerCtrl JTagPlayingCtrl { get; set; }
        protected JTagDevice m_TargetJTagDevice = JTagDevice.DevNone;

        public JTAGPlayerDlg(ScannerMgrClass scannerMgr)
            : base()
        {
  
            ScannerMgr = scannerMgr;
            // Created before InitializeComponent so that the frame's Initialized handler, which
            // skips a null control, already has something to add if it runs during initialization.
            JTagPlayingCtrl = new JTagPlayerCtrl(scannerMgr);
            InitializeComponent();

            string strInfo = "- Idle scanner before starting upgrade process\r\n"
                    + "- After loading CPLDS, power-cycle scanner to complete upgrading:\r\n"
                    + "  1. Exit this dialog box and click 'Disconnect' button\r\n"
                    + "  2. Turn off the power on the scanner using the power button\r\n"
                    + "  3. After 2 seconds, turn the scanner power on\r\n"
                    + "  4. When scanner ready, click the 'Connect' button\r\n"
                    + "  5. Confirm “Firmware rev” number for upgraded devices in the status area\r\n"
                    + "- Mutiple CPLDs can be loaded before power-cycling scanner to complete upgrading";
                                
            this.JTAGPlayerInfo.Text = strInfo;
             
        }
        
        private void JTagPlayerCtrFrame_Loaded(object sender, RoutedEventArgs e)
        {
            // A one-way binding from the control, so the Close button is disabled whenever
            // IsJTagExecIdle is false and re-enabled when it turns true again.
            System.Windows.Data.Binding tempBinding = new System.Windows.Data.Binding("IsJTagExecIdle");
            tempBinding.Source = JTagPlayingCtrl;
            tempBinding.Mode = System.Windows.Data.BindingMode.OneWay;
            this.btClose.SetBinding(Control.IsEnabledProperty, tempBinding);

        }

        private void JTagPlayerCtrFrame_Initialized(object sender, EventArgs e)
        {
            if (JTagPlayingCtrl != null)
                JTagPlayerCtrFrame.Children.Add(JTagPlayingCtrl);

        }


        protected override void OnClosing(CancelEventArgs e)
        {
            // Also covers closes that bypass the disabled button, such as the window's own close
            // box.
            if (!JTagPlayingCtrl.IsJTagExecIdle)
            {

                MessageBox.Show(this, "System is busy! Please try later.", "", MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Raises PropertyChanged for the given name, and does nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        
    }
}
