using System.Diagnostics;
using System.Windows;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.Scanner
{
    /// <summary>
    /// Shows the version of the program and the serial number of the connected scanner ("NA" when
    /// none is known).
    /// </summary>
    public partial class AboutWnd : Window
    {
        public AboutWnd(ScannerMgrClass scannerMgr)
        {
            InitializeComponent();

            tbVersion.Text = string.Format("Version {0}", FileVersionInfo.GetVersionInfo(Globals.ExePath).FileVersion);
            tbSerialNumber.Text = string.Format("Scanner serial number: {0}", scannerMgr.SerialNumber);
        }
    }
}
