/*
 * Shows installed versus available firmware details for three components (scan server, FPGA, DSP)
 * and records which of three buttons the user pressed. The caller passes one comma-separated
 * string to the constructor, and GetFileInfo splits it into fields when the window initializes.
 * Those fields fill the read-only properties. Each button handler sets UpgradeOption and then
 * closes the window, so the caller reads UpgradeOption or DoUpgrade after the window has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Agilent.MicroArrayScanner.UILib {
    /// <summary>
    /// Interaction logic for FirmwareUpgradeDialog.xaml
    /// </summary>

    public partial class FirmwareUpgradeDialog : Window {
        /// <summary>
        /// No is 0, so it is also default(UpgradeOptionType), which is what UpgradeOption holds
        /// when the string-taking constructor leaves it unset.
        /// </summary>
        public enum UpgradeOptionType {
            No=0,
            Ignore,
            DoUpgrade
        }
        private string FileInfo;
        /// <summary>
        /// Holds the split fields of FileInfo; it is set for any non-empty input, even when the
        /// count is not 24 and no property gets filled.
        /// </summary>
        public string[] ParamList;
        public UpgradeOptionType UpgradeOption { get; private set; }
        public string ScanServerInstallName { get; private set; }
        public string ScanServerInstallDate { get; private set; }
        public string ScanServerInstallSize { get; private set; }
        public string ScanServerInstallCrc { get; private set; }
        public string ScanServerAvailName { get; private set; }
        public string ScanServerAvailDate { get; private set; }
        public string ScanServerAvailSize { get; private set; }
        public string ScanServerAvailCrc { get; private set; }
        // FPGA
        public string FpgaInstallName { get; private set; }
        public string FpgaInstallDate { get; private set; }
        public string FpgaInstallSize { get; private set; }
        public string FpgaInstallCrc { get; private set; }
        public string FpgaAvailName { get; private set; }
        public string FpgaAvailDate { get; private set; }
        public string FpgaAvailSize { get; private set; }
        public string FpgaAvailCrc { get; private set; }
        // DSP
        public string DspInstallName { get; private set; }
        public string DspInstallDate { get; private set; }
        public string DspInstallSize { get; private set; }
        public string DspInstallCrc { get; private set; }
        public string DspAvailName { get; private set; }
        public string DspAvailDate { get; private set; }
        public string DspAvailSize { get; private set; }
        public string DspAvailCrc { get; private set; }

        /// <summary>
        /// True only after the Upgrade button closed the window; Ignore and Cancel both leave it
        /// false.
        /// </summary>
        public bool DoUpgrade {
            get {
                return (UpgradeOption == UpgradeOptionType.DoUpgrade);
            }
        }
        public FirmwareUpgradeDialog() {
            UpgradeOption = UpgradeOptionType.No;
            InitializeComponent();
        }
        /// <summary>
        /// Stores fileInfo before InitializeComponent, so it is already in place when GetFileInfo
        /// runs on initialization.
        /// </summary>
        public FirmwareUpgradeDialog(string fileInfo) {
            FileInfo = fileInfo;
            InitializeComponent();
        }

        private void IgnoreBtnClick(object sender, RoutedEventArgs e) {
            UpgradeOption = UpgradeOptionType.Ignore;
            Close();
        }

        private void UpgradeBtnClick(object sender, RoutedEventArgs e) {
            UpgradeOption = UpgradeOptionType.DoUpgrade;
            Close();
        }

        private void CancelBtnClick(object sender, RoutedEventArgs e) {
            UpgradeOption = UpgradeOptionType.No;
            Close();
        }

        private void Window_Initialized(object sender, EventArgs e) {
            GetFileInfo();
        }

        /// <summary>
        /// Fields 0–11 are the installed set and fields 12–23 the available set, each ordered scan
        /// server, FPGA, DSP, with name, date, size and CRC for each. Example: index 17 = nBase + 5
        /// is the FPGA available date. Null, empty or any count other than 24 leaves every property
        /// null.
        /// </summary>
        private void GetFileInfo() {
            if (!(FileInfo == null || FileInfo.Length == 0)) {
                int nBase = 12;
                ParamList = FileInfo.Split(',');
                if (ParamList.Length == 24) {
                    ScanServerInstallName = ParamList[0];
                    ScanServerInstallDate = ParamList[1];
                    ScanServerInstallSize = ParamList[2];
                    ScanServerInstallCrc = ParamList[3];
                    ScanServerAvailName = ParamList[nBase];
                    ScanServerAvailDate = ParamList[nBase + 1];
                    ScanServerAvailSize = ParamList[nBase + 2];
                    ScanServerAvailCrc = ParamList[nBase + 3];

                    FpgaInstallName = ParamList[4];
                    FpgaInstallDate = ParamList[5];
                    FpgaInstallSize = ParamList[6];
                    FpgaInstallCrc = ParamList[7];
                    FpgaAvailName = ParamList[nBase + 4];
                    FpgaAvailDate = ParamList[nBase + 5];
                    FpgaAvailSize = ParamList[nBase + 6];
                    FpgaAvailCrc = ParamList[nBase + 7];

                    DspInstallName = ParamList[8];
                    DspInstallDate = ParamList[9];
                    DspInstallSize = ParamList[10];
                    DspInstallCrc = ParamList[11];
                    DspAvailName = ParamList[nBase + 8];
                    DspAvailDate = ParamList[nBase + 9];
                    DspAvailSize = ParamList[nBase + 10];
                    DspAvailCrc = ParamList[nBase + 11];
                }
            }
        }
    }
}
