/*
 * A WPF user control runs diagnostic test scans of one cassette slot. The user picks a slot, a
 * scan protocol, an output folder and options, then presses one button to start and stop.
 * OnStartScanClicked checks that the slide is present and settles the protocol. It also overrides
 * PMT calibration and laser power, then StartDoScan runs DoScan as a UI task workflow. When that
 * workflow exits, OnDoScanFinished either starts the next scan (datum finding runs two) or
 * restores the saved settings and resets the button. Collation starts from
 * OnSlotScanPropertyChanged once the slot reports its scan as scanned, and change notifications
 * drive the bindings built in UserControl_Initialized.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for DiagScanTestCtrl.xaml
    /// </summary>
    public partial class DiagScanTestCtrl : UICtrlBase
    {
        #region local types
        public delegate void InvokeIt();
        #endregion

        #region private data
        /// <summary>
        /// Cached from the scanner manager in the constructor; its COP parameter sets supply the
        /// protocol names, default laser powers and high limits per scan type.
        /// </summary>
        Instrument m_Instrument;
        /// <summary>
        /// Backing field for IsInScanning; write through that property so the dependent
        /// notifications are raised.
        /// </summary>
        bool m_IsInScanning;
        /// <summary>
        /// True for every scan type other than SCANTYPE_NORMAL; it hides the default-laser-power
        /// option and locks the protocol combobox.
        /// </summary>
        bool IsPredefinedScan { get; set; }
        #endregion

        #region properties
        public string SelProtocolName { get; set; }
        public string ImageOutputDir { get; set; }
        public SlotClass Slot { get; protected set; }
        public ScanClass CurrentScan { get; protected set; }
        public int TotalScans { get; protected set; }
        public int CurScanNumber { get; protected set; }
        /// <summary>
        /// Snapshot of CurScanNumber taken when collation starts, compared with TotalScans to
        /// decide whether CurrentScan is kept afterwards.
        /// </summary>
        public int CurCollatingScanNo { get; protected set; }
        /// <summary>
        /// Raised by the Stop button and read by OnDoScanFinished before it starts another scan;
        /// cleared at each start and at the end of a run.
        /// </summary>
        public bool StopScanFlag { get; protected set; }
        public bool IsCollating
        {
            // With no current scan this reports false rather than reading a null object.
            get { return (CurrentScan != null ? CurrentScan.State == ScanStateType.SCAN_COLLATING : false); }
        }
        public bool IsCollated
        {
            get { return (CurrentScan != null ? CurrentScan.State == ScanStateType.SCAN_COLLATED : false); }
        }

        public bool IsIdle
        {
            get { return !m_IsInScanning; }
        }
       
        /// <summary>
        /// Holds the instrument's DoPMTCal value from before a run overrode it; every exit path
        /// writes it back.
        /// </summary>
        public bool DefCAPDoPMTCallib { get; protected set; }
        public bool IsSkipLoadEjectSlide { get; set; }
        public bool IsSkipPMTCalib { get; set; }
        /// <summary>
        /// One-based slot number, bound to the SelectedItem of the slot combobox.
        /// </summary>
        public int SlideSlotNum { get; set; }
        public bool IsUseDefaultLP { get; set; }
        public string DefaultLaserPowerInfo { get; set; }
        public bool IsSlidePlaced
        {
            get
            {
                // A slot outside 1..TotalSlots counts as empty; the cassette is queried with a
                // zero-based index, so slot 3 checks index 2.
                if (SlideSlotNum < 1 || SlideSlotNum > ScannerMgr.SlotMgr.Slots.TotalSlots)
                    return false;

                return ScannerMgr.Instrument.Cassette.IsSlidePresent(SlideSlotNum - 1);
            }
        }
        public bool IsReadyToScan
        {
            get
            {
                // When load/eject is skipped the slide is not required to be detected in the
                // cassette.
                if (!IsSkipLoadEjectSlide && !IsSlidePlaced)
                    return false;
                else
                    return true;
            }
        }
        public bool CanSelectSlot
        {
            get
            {
                return IsIdle && !IsSkipLoadEjectSlide;
            }
        }
        public bool CanSelectProtocol
        {
            get
            {
                // Predefined scan types force their protocol at start, so the combobox stays
                // disabled for them even when idle.
                return (IsIdle && !IsPredefinedScan);
            }
        }
        public string ImageFileName
        {
            get
            {
                // Before a collation sets CurrentScan, and after one clears it, the name comes
                // from the slot itself.
                if (CurrentScan != null)
                    return CurrentScan.ImageFileName;
                else
                    return Slot.ImageFileName;
            }
        }

        public string CollatedFileName { get; protected set; }
        public bool IsInScanning
        {
            get
            {
                return m_IsInScanning;
            }
            protected set
            {
                // Notifies only on a real change; IsIdle, CanSelectSlot and CanSelectProtocol
                // derive from this flag, and their bindings refresh only through these events.
                if (m_IsInScanning != value)
                {
                    m_IsInScanning = value;
                    OnPropertyChanged("IsInScanning");
                    OnPropertyChanged("IsIdle");
                    OnPropertyChanged("CanSelectSlot");
                    OnPropertyChanged("CanSelectProtocol");
                }
            }
        }

        /// <summary>
        /// SlotStatusInfo and ScanProgress read from Slot without a null check, so Slot must stay
        /// assigned; the constructor creates it.
        /// </summary>
        public string SlotStatusInfo { get { return Slot.StateInfo; } }

        public uint ScanProgress { get { return Slot.ScanProgress; } }

        public string ScanStatusInfo
        {
            get
            {
                // Shows the collating scan's state while one is current, otherwise the slot's scan
                // state.
                return (CurrentScan != null ? CurrentScan.StateInfo : Slot.ScanStateInfo);
            }
        }
        /// <summary>
        /// Non-null while the scan workflow runs. DoCollateWf being non-null is the guard that
        /// keeps a second collate workflow from starting.
        /// </summary>
        public UITaskWorkflow DoScanWf { get; protected set; }
        public UITaskWorkflow DoCollateWf { get; protected set; }
        #endregion

        #region private
        /// <summary>
        /// Values the format strings treat as mW. cbScanProtocols_SelectionChanged replaces them
        /// from the chosen protocol's parameter set; normal scans get 13 and 20.
        /// </summary>
        double DefaultLaserPowerRed = 13;
        double DefaultLaserPowerGrn = 13;
        double HiLimitLaserPowerRed = 20;
        double HiLimitLaserPowerGrn = 20;

        #endregion

        #region public methods
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="scannerMgr">scanner manager object</param>
        /// <param name="scanType">type of the test scan</param>
        public DiagScanTestCtrl(ScannerMgrClass scannerMgr, ScanType scanType)
            : base(scannerMgr)
        {
            m_Instrument = scannerMgr.Instrument;

            // One SlotClass object is kept for the whole life of the control; each run only
            // updates its slot number, path and state.
            SlideSlotNum = 1;
            Slot = new SlotClass(SlideSlotNum);
            Slot.CurScanType = scanType;
            IsInScanning = false;
            StopScanFlag = false;
            IsSkipLoadEjectSlide = false;
            IsSkipPMTCalib = false;
            IsUseDefaultLP = true;
            DefaultLaserPowerInfo = "unknown";
            // Predefined means any type except SCANTYPE_NORMAL.
            IsPredefinedScan = scanType != ScanType.SCANTYPE_NORMAL && scanType != ScanType.SCANTYPE_NORMAL;

            DoScanWf = null;
            DoCollateWf = null;
            TotalScans = 1;
            // Datum finding is the only type that runs two scans, left protocol then right
            // protocol; every other type runs one.
            if (scanType == ScanType.SCANTYPE_DATUMFINDING)
                TotalScans = 2;
            SelProtocolName = "";
            CurScanNumber = 0;
            InitializeComponent();
            
        }

        /// <summary>
        /// Load the default settings
        /// </summary>
        public void DEFAULTS()
        {
            SelProtocolName = "";
            // One output folder per day, named year-month-day under C:\ScanData, created if it
            // does not exist yet.
            ImageOutputDir = @"C:\ScanData\" + DateTime.Now.ToString("yyyy-MM-dd");
            if (!System.IO.Directory.Exists(ImageOutputDir))
                System.IO.Directory.CreateDirectory(ImageOutputDir);
        }

        public override bool CanClose()
        {
            // The control may close only when neither a scan nor a collation is in progress.
            return IsIdle && !IsCollating;
        }
        #endregion

        #region private methods

        void LoadScanProtocolNames()
        {
            // Cleared before refilling, so the repeated calls after protocols are added or removed
            // do not duplicate entries.
            cbScanProtocols.Items.Clear();
            foreach (string name in ScannerMgr.ScanProtocolMgr.ProtocolNames)
            {
                cbScanProtocols.Items.Add(name);
            }
        }

        void UpdateStatusAndLines()
        {
        }

        private void BrowseNDIBitFile_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void SpecifyImagePath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            // The dialog starts in the current folder only if that folder still exists.
            if (ImageOutputDir != "" && System.IO.Directory.Exists(ImageOutputDir))
                dlg.SelectedPath = ImageOutputDir;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ImageOutputDir = dlg.SelectedPath;
                // ImageOutputDir raises no change notification, so the textbox is set directly as
                // well.
                txImageFileFolder.Text = ImageOutputDir;
            }
        }

        private void LoadBitFile_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private bool OnStopScanClicked()
        {
            // Only flags the stop: the scanner manager sees StopImmediateClick and the local flag
            // keeps OnDoScanFinished from starting another scan. Cleanup still waits for the
            // workflow to exit.
            try
            {
                // stop every thing here
                ScannerMgr.StopImmediateClick = true;
                StopScanFlag = true;
                return true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, ex.Message);
            }
            return false;
        }


        /// <summary>
        /// Start/Stop continuous scan.
        /// </summary>
        private void OnStartStopScan_Click(object sender, RoutedEventArgs e)
        {
            // The button caption is the toggle state, so these strings must match the ones written
            // here and in OnDoScanFinished.
            string sBtContent = ((Button)sender).Content.ToString();
            if (sBtContent == "Start Scan")
            {
                // Reset so that DoScan's increment numbers the first scan 1.
                CurScanNumber = 0;
                if (OnStartScanClicked() == true)
                {
                    ((Button)sender).Content = "Stop Scan";
                    IsInScanning = true;
                }
            }
            else
            {
                // The button stays disabled until OnDoScanFinished re-enables it, so a second stop
                // cannot be sent.
                if (OnStopScanClicked() == true)
                {
                    ((Button)sender).IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// perform continuous scan.
        /// </summary>
        bool OnStartScanClicked()
        {
            bool ret = false;
            bool isPMTCalOverridden = false;
            // Saved so that a refusal or a failure before the scan launches puts the slot back
            // into its earlier state.
            SlotStateType prevSlotState = Slot.CurState;
            try
            {
                // The folder may have been typed in the textbox or removed since DEFAULTS created
                // it, so it is ensured again here.
                if (!System.IO.Directory.Exists(ImageOutputDir))
                    System.IO.Directory.CreateDirectory(ImageOutputDir);

                if (!IsReadyToScan)
                {
                    ShowMessageBox(MsgBoxType.MsgBoxErr, "make sure your test slide has been properly placed in the specified slot.");
                    return false;
                }

                StopScanFlag = false;
                // Predefined types take their protocol from the COP parameters, whatever the
                // combobox shows. DetectionLimit is refused here, and normal scans need a user
                // selection.
                switch (Slot.CurScanType)
                {
                    case ScanType.SCANTYPE_DATUMFINDING:
                        if (SelProtocolName != m_Instrument.COP.CODatumParams.LeftProtocol)
                        {
                            SelProtocolName = m_Instrument.COP.CODatumParams.LeftProtocol;
                            OnPropertyChanged("SelProtocolName");
                        }
                        break;

                    case ScanType.SCANTYPE_DEPTHSCAN:
                        if (SelProtocolName != m_Instrument.COP.CODepthScanParams.Protocol)
                        {
                            SelProtocolName = m_Instrument.COP.CODepthScanParams.Protocol;
                            OnPropertyChanged("SelProtocolName");
                        }
                        break;

                    case ScanType.SCANTYPE_UNIFORMITY:
                        if (SelProtocolName != m_Instrument.COP.COUniformityParams.Protocol)
                        {
                            SelProtocolName = m_Instrument.COP.COUniformityParams.Protocol;
                            OnPropertyChanged("SelProtocolName");
                        }
                        break;

                    case ScanType.SCANTYPE_LINEARITYJITTER:
                        if (SelProtocolName != m_Instrument.COP.COLinearityJitterParams.Protocol)
                        {
                            SelProtocolName = m_Instrument.COP.COLinearityJitterParams.Protocol;
                            OnPropertyChanged("SelProtocolName");
                        }
                        break;

                    case ScanType.SCANTYPE_DETECTIONLIMIT:
                        ShowMessageBox(MsgBoxType.MsgBoxErr, "Please define a ScanProtocol for the DetectionLimit scan");
                        return false;

                    default:
                        if (SelProtocolName == "")
                        {
                            ShowMessageBox(MsgBoxType.MsgBoxErr, "Please select a ScanProtocol for the scan");
                            return false;
                        }
                        break;
                }
                
                // Cleared so that file name and status come from the slot until a collation
                // assigns a scan.
                CurrentScan = null;
                // The handler relays the slot's property changes to this control's bindings and
                // triggers the collate workflow.
                Slot.PropertyChanged += new PropertyChangedEventHandler(OnSlotScanPropertyChanged);
                Slot.SetSlotNumber(SlideSlotNum);
                Slot.OutputPath = ImageOutputDir;
                Slot.CurState = SlotStateType.SLOT_SCANNING;
                // Both barcode entries, flag true and flag false, are emptied first; a typed
                // barcode is then written with the true flag.
                Slot.UpdateBarcode("", true);
                Slot.UpdateBarcode("", false);
                if (txBarcodeInput.Text != string.Empty)
                    Slot.UpdateBarcode(txBarcodeInput.Text, true);
                // Save first, then override; isPMTCalOverridden tells the catch block whether a
                // restore is needed.
                DefCAPDoPMTCallib = ScannerMgr.Instrument.CAP.DoPMTCal;
                ScannerMgr.Instrument.CAP.DoPMTCal = !IsSkipPMTCalib;
                isPMTCalOverridden = true;
                // Default powers are scaled by 0.001 before SetPower, so 13 becomes 0.013.
                if (IsUseDefaultLP && !IsPredefinedScan)
                {
                    ((Lasers)ScannerMgr.Instrument.RedLaser).Enable();
                    ((Lasers)ScannerMgr.Instrument.RedLaser).SetPower(DefaultLaserPowerRed * 0.001);
                    ((Lasers)ScannerMgr.Instrument.GreenLaser).Enable();
                    ((Lasers)ScannerMgr.Instrument.GreenLaser).SetPower(DefaultLaserPowerGrn * 0.001);
                }
                else
                {
                    // check high limit
                    if ((((Lasers)ScannerMgr.Instrument.RedLaser).ExternalPower * 1000) > HiLimitLaserPowerRed || 
                        (((Lasers)ScannerMgr.Instrument.GreenLaser).ExternalPower * 1000) > HiLimitLaserPowerGrn)
                    {
                        // Reached when either laser's ExternalPower times 1000 exceeds its limit;
                        // for example 0.025 gives 25, above 20. The message names both lasers,
                        // only red, or only green.
                        string s = string.Empty;
                        if ((((Lasers)ScannerMgr.Instrument.RedLaser).ExternalPower * 1000) > HiLimitLaserPowerRed && 
                            (((Lasers)ScannerMgr.Instrument.GreenLaser).ExternalPower * 1000) > HiLimitLaserPowerGrn)
                        {
                            s = string.Format("The current power of both lasers are above the highlimits for this scan:\r\n    Red = {0:0.00} mW, Green = {1:0.00} mW [RedHiLimit = {2:0.00} mW, GreenHiLimit = {3:0.00} mW]",
                                ((Lasers)ScannerMgr.Instrument.RedLaser).ExternalPower * 1000, ((Lasers)ScannerMgr.Instrument.GreenLaser).ExternalPower * 1000, HiLimitLaserPowerRed, HiLimitLaserPowerGrn);
                        }
                        else if ((((Lasers)ScannerMgr.Instrument.RedLaser).ExternalPower * 1000) > HiLimitLaserPowerRed)
                        {
                            s = string.Format("The current power of Red laser is above the highlimit for this scan:\r\n    Red = {0:0.00} mW [RedHiLimit = {1:0.00} mW]",
                                ((Lasers)ScannerMgr.Instrument.RedLaser).ExternalPower * 1000, HiLimitLaserPowerRed);
                        }
                        else
                        {
                            s = string.Format("The current power of Green laser is above the highlimit for this scan:\r\n    Green = {0:0.00} mW [GreenHiLimit = {1:0.00} mW]",
                                ((Lasers)ScannerMgr.Instrument.GreenLaser).ExternalPower * 1000, HiLimitLaserPowerGrn);
                        }
                        // Declining restores the PMT flag and slot state and returns before any
                        // scan starts.
                        if (!this.ShowYesNoMessageBox(MsgBoxType.MsgBoxWarn, string.Format("{0} \r\n\r\nAre you sure you still want to continue?", s)))
                        {
                            ScannerMgr.Instrument.CAP.DoPMTCal = DefCAPDoPMTCallib;
                            Slot.CurState = prevSlotState;
                            return false;
                        }
                    }
                }

                // If StartDoScan throws, for example on an unknown protocol, the catch below
                // restores the slot state and the PMT flag.
                StartDoScan();
                ret = true;
            }
            catch (Exception ex)
            {
                Slot.CurState = prevSlotState;
                if (isPMTCalOverridden)
                    ScannerMgr.Instrument.CAP.DoPMTCal = DefCAPDoPMTCallib;
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Exception during DoScan execution: {0}", ex.Message));
            }
            
            return ret;
        }

        private void StartDoScan()
        {
            try
            {
                // An unknown name throws. The exception reaches OnStartScanClicked on the first
                // scan, or the catch in OnDoScanFinished on later ones.
                ScanProtocolClass protocol = ScannerMgr.ScanProtocolMgr.GetProtocol(SelProtocolName);
                if (protocol == null)
                    throw new Exception(string.Format("Specified ScanProtocol '{0}' doesnot exist", SelProtocolName));
                Slot.ScanProtocol = protocol;
                // DoScan runs inside the workflow, and OnDoScanWFExit fires when it ends; the
                // notifications refresh the bound displays for the new scan.
                DoScanWf = RunWfTask("DoScan", new UITaskWorkflow.UITaskDelegate(DoScan), OnDoScanWFExit);
                OnPropertyChanged("ImageFileName");
                OnPropertyChanged("SlotStatusInfo");
                OnPropertyChanged("ScanStatusInfo");
                OnPropertyChanged("ScanProgress");
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// DoScan: do scan 
        ///     This function will be called by the UITaskWorkflow class via delegate
        /// </summary>
        /// <returns></returns>
        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoScan()
        {
            // Counts scans within the run: 1 for the first, 2 for the second datum scan.
            CurScanNumber++;
            Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes result = UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                // Skipping load/eject bypasses both the move-in and the move-out; the datum rule
                // below can bypass one more per scan.
                bool isBypassMoveIn = IsSkipLoadEjectSlide;
                bool isBypassMoveOut = IsSkipLoadEjectSlide;
                if (Slot.CurScanType == ScanType.SCANTYPE_DATUMFINDING && TotalScans == 2)
                {
                    // A datum run is two scans of one slide: the first keeps the slide in (no
                    // move-out) and the second skips the move-in, so the slide is loaded once and
                    // ejected once. A one-scan run whose protocol only names the datum type
                    // loads and ejects as usual.
                    if (CurScanNumber == 1)
                        isBypassMoveOut = true;
                    else if (CurScanNumber == 2)
                        isBypassMoveIn = true;
                }

                // The scanner manager performs the slot scan; its result code becomes the workflow
                // result read by the UI task workflow.
                result = ScannerMgr.DoScanSlotWorkflows(Slot, isBypassMoveIn, isBypassMoveOut, null, null);
            }
            catch
            {
                throw;
            }
            return result;
            
        }

        /// <summary>
        /// DoCollate: do collate after scan 
        ///     This function will be called by the UITaskWorkflow class via delegate
        /// </summary>
        /// <returns></returns>
        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoCollate()
        {
            Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes result = UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                // The same timeout value is passed to both CollateScan and SubmitResults.
                uint TimeOut = 10000;
                CurCollatingScanNo = CurScanNumber;
                // The scan to collate comes from the slot. Subscribing lets its State changes
                // reach OnSlotScanPropertyChanged and refresh the status text.
                CurrentScan = Slot.GetCurrentScanForCollating();
                CurrentScan.PropertyChanged += new PropertyChangedEventHandler(OnSlotScanPropertyChanged);
                CollatedFileName = CurrentScan.ImageFileName;
                // Marked collating before CollateScan and collated after it, so IsCollating and
                // CanClose hold the control open in between.
                CurrentScan.State = ScanStateType.SCAN_COLLATING;

                ((InstrumentBase)ScannerMgr.Instrument).CollateScan(CurrentScan, TimeOut);

                CurrentScan.State = ScanStateType.SCAN_COLLATED;
                ((InstrumentBase)ScannerMgr.Instrument).SubmitResults(ScannerMgr, CurrentScan, TimeOut);
                // In a datum run, scan 1 of 2 drops CurrentScan so the next scan's status shows
                // from the slot. The final scan (2 of 2, or 1 of 1) stays as CurrentScan for
                // display.
                if (CurCollatingScanNo != TotalScans)
                    CurrentScan = null;

                OnPropertyChanged("ScanStatusInfo");
                OnPropertyChanged("ImageFileName");
            }
            catch
            {
                throw;
            }
            return result;
        }

        //##########################################################################################
        public void OnSlotScanPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            // Events arrive both from Slot and from the CurrentScan being collated; each is mapped
            // to the control properties bound to it.
            if (data.PropertyName == "CurState" || data.PropertyName == "StateInfo")
            {
                OnPropertyChanged("SlotStatusInfo");
            }
            else if (data.PropertyName == "ImageFileName")
            {
                OnPropertyChanged("ImageFileName");
            }
            else if (data.PropertyName == "ScanProgress")
            {
                OnPropertyChanged("ScanProgress");
            }
            else if (data.PropertyName == "ScanState" || data.PropertyName == "ScanStateInfo" ||
              (sender == CurrentScan && data.PropertyName == "State"))
            {
                // Collation starts only for a slot event while the slot's scan state is
                // SCAN_SCANNED and no collate workflow is running; later notifications in that
                // state are ignored.
                if (sender == Slot && Slot.ScanState == ScanStateType.SCAN_SCANNED && DoCollateWf == null)
                {
                    try
                    {
                        DoCollateWf = RunWfTask("DoCollate", new UITaskWorkflow.UITaskDelegate(DoCollate), OnCollateWFExit);
                    }
                    catch (Exception ex)
                    {
                        ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Exception during DoScan execution: {0}", ex.Message));
                    }
                }
                OnPropertyChanged("ScanStatusInfo");
            }
        }

        public override void OnScannerMgrPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            // Only protocol additions and removals matter here; they trigger a reload of the
            // protocol list.
            if (data.PropertyName == "AddScanProtocol" || data.PropertyName == "RemoveScanProtocol")
            {
                OnScanProtocolNamesUpdated();
            }
        }


        /// <summary>
        /// utility functions which can take care of cross-thread issue
        /// </summary>
        public void OnScanProtocolNamesUpdated()
        {
            // The combobox may only be touched on the UI thread; other callers are redirected.
            if (Dispatcher.CheckAccess())
            {
                // we are in the context of main UI thread
                LoadScanProtocolNames();
            }
            else
            {
                // Invoke blocks until the UI thread has rerun this method, which then takes the
                // CheckAccess branch.
                this.Dispatcher.Invoke(new NoArgDelegate(OnScanProtocolNamesUpdated));
            }
        }

        protected void OnDoScanWFExit(UITaskWorkflow wf)
        {
            // The workflow exit may arrive off the UI thread, so finishing is queued on the
            // application dispatcher.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new UICtrlBase.NoArgDelegate(OnDoScanFinished));
        }

        protected void OnDoScanFinished()
        {
            // A datum run after scan 1 gives 1 < 2: it switches to the right protocol and scans
            // again. After scan 2, or after a single scan (1 < 1 fails), it cleans up; a stop
            // request also cleans up.
            if (CurScanNumber < TotalScans && !StopScanFlag)
            {
                try
                {
                    if (CurScanNumber == 1 && Slot.CurScanType == ScanType.SCANTYPE_DATUMFINDING)
                    {
                        SelProtocolName = m_Instrument.COP.CODatumParams.RightProtocol;
                        OnPropertyChanged("SelProtocolName");
                    }
                    StartDoScan();
                    // Returns before cleanup, so the PMT override and the Stop caption remain
                    // until the last scan finishes.
                    return;
                }
                catch (Exception ex)
                {
                    // If the next scan fails to start, control falls through to the cleanup below.
                    ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Exception during DoScan execution: {0}", ex.Message));
                }
            }

            // Restores the calibration setting saved at start and returns the button and flags to
            // the idle state.
            ScannerMgr.Instrument.CAP.DoPMTCal = DefCAPDoPMTCallib;
            btStartStopScan.Content = "Start Scan";
            btStartStopScan.IsEnabled = true;
            IsInScanning = false;
            StopScanFlag = false;
            DoScanWf = null;
        }

        protected void OnCollateWFExit(UITaskWorkflow wf)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new UICtrlBase.NoArgDelegate(OnDoCollateFinished));
        }

        protected void OnDoCollateFinished()
        {
            // Guarded because only a collation started through OnSlotScanPropertyChanged leaves a
            // workflow reference here.
            if (DoCollateWf != null)
            {
                if (DoCollateWf.WfResult == UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes.Success)
                {
                    OnPropertyChanged("IsCollating");
                    OnPropertyChanged("IsCollated");
                }
                else
                {
                    // On failure the current scan, if any, is marked SCAN_ERROR, and that state
                    // change refreshes the status text through the subscribed handler.
                    if (CurrentScan != null)
                        CurrentScan.State = ScanStateType.SCAN_ERROR;
                }
                // Clearing the reference allows the next SCAN_SCANNED notification to start a new
                // collation.
                DoCollateWf = null;
            }
        }

        private void stackConfig_Initialized(object sender, EventArgs e)
        {
           
        }

        private void stackConfig_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        // initialize control related data when this user control is initialized
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Sets the idle state and creates the dated output folder before the bindings read
            // these values.
            IsInScanning = false;
            DEFAULTS();

            //====  fill the slide slot number in combobox control
            ArrayList SlotNos = new ArrayList();

            // The combobox lists slots 1 to 24 as integers, so the bound SlideSlotNum receives an
            // int; IsSlidePlaced still checks it against TotalSlots.
            for (int SlotIndex = 0; SlotIndex < 24; SlotIndex++)
                SlotNos.Add(SlotIndex + 1);

            cbSlotNum.ItemsSource = SlotNos;
            cbSlotNum.SelectedIndex = 0;

            // bind the control and data 
            Binding binding = new Binding("SelProtocolName");
            binding.Source = this;
            // The protocol combobox binds to SelProtocolName with the default mode for
            // SelectedItem, so programmatic protocol changes show up through OnPropertyChanged.
            cbScanProtocols.SetBinding(ComboBox.SelectedItemProperty, binding);

            binding = new Binding("ImageOutputDir");
            binding.Source = this;
            txImageFileFolder.SetBinding(TextBox.TextProperty, binding);

            binding = new Binding("ImageFileName");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            // OneWay because the file name is computed from the scan or slot and cannot be edited.
            txImageFileName.SetBinding(TextBlock.TextProperty, binding);

            binding = new Binding("IsSkipLoadEjectSlide");
            binding.Source = this;
            binding.Mode = BindingMode.TwoWay;
            // TwoWay, so ticking the box writes IsSkipLoadEjectSlide, and OnSkipLoadEjectChecked
            // then refreshes the dependent bindings.
            ckSkipLoadEject.SetBinding(CheckBox.IsCheckedProperty, binding);


            binding = new Binding("IsSkipPMTCalib");
            binding.Source = this;
            ckSkipPMTCalib.SetBinding(CheckBox.IsCheckedProperty, binding);

            // Predefined scans hide the default-power option and turn it off, so
            // OnStartScanClicked takes the high-limit check path.
            if (IsPredefinedScan)
            {
                ckUseDefaultLP.Visibility = Visibility.Hidden;
                lbDefaultLP.Visibility = Visibility.Hidden;
                IsUseDefaultLP = false;
            }
            else
            {
                binding = new Binding("IsUseDefaultLP");
                binding.Source = this;
                binding.Mode = BindingMode.TwoWay;
                ckUseDefaultLP.SetBinding(CheckBox.IsCheckedProperty, binding);

                binding = new Binding("DefaultLaserPowerInfo");
                binding.Source = this;
                binding.Mode = BindingMode.OneWay;
                lbDefaultLP.SetBinding(Label.ContentProperty, binding);
            }

            binding = new Binding("SlideSlotNum");
            binding.Source = this;
            cbSlotNum.SetBinding(ComboBox.SelectedItemProperty, binding);

            binding = new Binding("SlotStatusInfo");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            txSlotStatus.SetBinding(TextBlock.TextProperty, binding);

            binding = new Binding("ScanStatusInfo");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            txScanStatus.SetBinding(TextBlock.TextProperty, binding);

            binding = new Binding("ScanProgress");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            pgbProgress.SetBinding(ProgressBar.ValueProperty, binding);

            // enable/disable some contorls
            binding = new Binding("CanSelectProtocol");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            cbScanProtocols.SetBinding(ComboBox.IsEnabledProperty, binding);

            binding = new Binding("IsIdle");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            // While a scan runs, the skip-load/eject box, output folder, browse button and barcode
            // field are disabled through IsIdle.
            ckSkipLoadEject.SetBinding(ComboBox.IsEnabledProperty, binding);

            binding = new Binding("IsIdle");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            txImageFileFolder.SetBinding(ComboBox.IsEnabledProperty, binding);

            binding = new Binding("IsIdle");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            btSpecifyImagePath.SetBinding(ComboBox.IsEnabledProperty, binding);

            binding = new Binding("CanSelectSlot");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            cbSlotNum.SetBinding(ComboBox.IsEnabledProperty, binding);

            binding = new Binding("IsIdle");
            binding.Source = this;
            binding.Mode = BindingMode.OneWay;
            txBarcodeInput.SetBinding(ComboBox.IsEnabledProperty, binding);

            // The list is filled before the protocol is chosen, because the normal case picks the
            // first item.
            LoadScanProtocolNames();
            switch (Slot.CurScanType)
            {
                case ScanType.SCANTYPE_DEPTHSCAN:
                    SelProtocolName = m_Instrument.COP.CODepthScanParams.Protocol;
                    break;

                case ScanType.SCANTYPE_DATUMFINDING:
                    SelProtocolName = m_Instrument.COP.CODatumParams.LeftProtocol;
                    break;

                case ScanType.SCANTYPE_UNIFORMITY:
                    SelProtocolName = m_Instrument.COP.COUniformityParams.Protocol;
                    break;

                case ScanType.SCANTYPE_LINEARITYJITTER:
                    SelProtocolName = m_Instrument.COP.COLinearityJitterParams.Protocol;
                    break;

                case ScanType.SCANTYPE_DETECTIONLIMIT:
                    // select nothing
                    break;

                // A normal scan preselects the first protocol, if there is one.
                default:
                    if (cbScanProtocols.Items.Count > 0)
                        SelProtocolName = (string)cbScanProtocols.Items[0];
                    break;
            }
            // A COP parameter may yield null; it is normalised to empty so the empty-name checks
            // at start and in ShowProtocolInfo_Click still apply.
            if (SelProtocolName == null)
                SelProtocolName = "";
            OnPropertyChanged("SelProtocolName");
            OnPropertyChanged("CanSelectProtocol");
            OnPropertyChanged("SlideSlotNum");
            OnPropertyChanged("IsUseDefaultLP");
            OnPropertyChanged("DefaultLaserPowerInfo");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded may fire more than once; the protocol is refilled only when empty. Datum
            // finding picks left before or at scan 1 and right at scan 2.
            if (SelProtocolName == null || SelProtocolName == "")
            {
                switch (Slot.CurScanType)
                {
                    case ScanType.SCANTYPE_DEPTHSCAN:
                        SelProtocolName = m_Instrument.COP.CODepthScanParams.Protocol;
                        break;

                    case ScanType.SCANTYPE_DATUMFINDING:
                        if (CurScanNumber == 0 || CurScanNumber == 1)
                            SelProtocolName = m_Instrument.COP.CODatumParams.LeftProtocol;
                        else if (CurScanNumber == 2)
                            SelProtocolName = m_Instrument.COP.CODatumParams.RightProtocol;
                        break;

                    case ScanType.SCANTYPE_UNIFORMITY:
                        SelProtocolName = m_Instrument.COP.COUniformityParams.Protocol;
                        break;

                    case ScanType.SCANTYPE_LINEARITYJITTER:
                        SelProtocolName = m_Instrument.COP.COLinearityJitterParams.Protocol;
                        break;
                }
                OnPropertyChanged("SelProtocolName");
            }
        }
        private void ShowProtocolInfo_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection there is nothing to look up, so the user is told and nothing
            // else happens.
            if (SelProtocolName == null || SelProtocolName == "")
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "No scan protocol has been selected yet.");
                return;
            }
            try
            {
                ScanProtocolClass protocol = ScannerMgr.ScanProtocolMgr.GetProtocol(SelProtocolName);
                string txt;
                // A name missing from the protocol manager is reported in the message box, not
                // thrown.
                if (protocol == null)
                    txt = string.Format("Internal Error: Specified ScanProtocol '{0}' doesnot exist", SelProtocolName);
                else
                    txt = protocol.ToString();
                ShowMessageBox(MsgBoxType.MsgBoxInfo, txt);
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to show scan protocol info: {0}", ex.Message));
            }
        }

        private void cbScanProtocols_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected name decides the scan type and laser settings by matching each COP
            // parameter set in turn; datum matches on either protocol, and the first match wins.
            if (SelProtocolName == m_Instrument.COP.CODatumParams.LeftProtocol ||
                SelProtocolName == m_Instrument.COP.CODatumParams.RightProtocol)
            {
                Slot.CurScanType = ScanType.SCANTYPE_DATUMFINDING;
                DefaultLaserPowerRed = m_Instrument.COP.CODatumParams.RedLaser.Default;
                DefaultLaserPowerGrn = m_Instrument.COP.CODatumParams.GreenLaser.Default;
                HiLimitLaserPowerRed = m_Instrument.COP.CODatumParams.RedLaser.HighLimit;
                HiLimitLaserPowerGrn = m_Instrument.COP.CODatumParams.GreenLaser.HighLimit;
            }
            else if (SelProtocolName == m_Instrument.COP.CODepthScanParams.Protocol)
            {
                Slot.CurScanType = ScanType.SCANTYPE_DEPTHSCAN;
                DefaultLaserPowerRed = m_Instrument.COP.CODepthScanParams.RedLaser.Default;
                DefaultLaserPowerGrn = m_Instrument.COP.CODepthScanParams.GreenLaser.Default;
                HiLimitLaserPowerRed = m_Instrument.COP.CODepthScanParams.RedLaser.HighLimit;
                HiLimitLaserPowerGrn = m_Instrument.COP.CODepthScanParams.GreenLaser.HighLimit;
            }
            else if (SelProtocolName == m_Instrument.COP.COUniformityParams.Protocol)
            {
                Slot.CurScanType = ScanType.SCANTYPE_UNIFORMITY;
                DefaultLaserPowerRed = m_Instrument.COP.COUniformityParams.RedLaser.Default;
                DefaultLaserPowerGrn = m_Instrument.COP.COUniformityParams.GreenLaser.Default;
                HiLimitLaserPowerRed = m_Instrument.COP.COUniformityParams.RedLaser.HighLimit;
                HiLimitLaserPowerGrn = m_Instrument.COP.COUniformityParams.GreenLaser.HighLimit;
            }
            else if (SelProtocolName == m_Instrument.COP.COLinearityJitterParams.Protocol)
            {
                Slot.CurScanType = ScanType.SCANTYPE_LINEARITYJITTER;
                DefaultLaserPowerRed = m_Instrument.COP.COLinearityJitterParams.RedLaser.Default;
                DefaultLaserPowerGrn = m_Instrument.COP.COLinearityJitterParams.GreenLaser.Default;
                HiLimitLaserPowerRed = m_Instrument.COP.COLinearityJitterParams.RedLaser.HighLimit;
                HiLimitLaserPowerGrn = m_Instrument.COP.COLinearityJitterParams.GreenLaser.HighLimit;
            }
            else if (SelProtocolName == m_Instrument.COP.CODetLimParams.Protocol)
            {
                Slot.CurScanType = ScanType.SCANTYPE_DETECTIONLIMIT;
                DefaultLaserPowerRed = m_Instrument.COP.CODetLimParams.RedLaser.Default;
                DefaultLaserPowerGrn = m_Instrument.COP.CODetLimParams.GreenLaser.Default;
                HiLimitLaserPowerRed = m_Instrument.COP.CODetLimParams.RedLaser.HighLimit;
                HiLimitLaserPowerGrn = m_Instrument.COP.CODetLimParams.GreenLaser.HighLimit;
            }
            else
            {
                // Any other protocol is a normal scan with the built-in defaults of 13 and limits
                // of 20.
                Slot.CurScanType = ScanType.SCANTYPE_NORMAL;
                DefaultLaserPowerRed = 13;
                DefaultLaserPowerGrn = 13;
                HiLimitLaserPowerRed = 20;
                HiLimitLaserPowerGrn = 20;
            }
            // With the defaults this reads "[ Red: 13.00 mW, Green: 13.00 mW ]".
            DefaultLaserPowerInfo = string.Format("[ Red: {0:F2} mW, Green: {1:F2} mW ]", DefaultLaserPowerRed, DefaultLaserPowerGrn);
            OnPropertyChanged("DefaultLaserPowerInfo");
        }

        private void OnSkipLoadEjectChecked(object sender, RoutedEventArgs e)
        {
            // IsSkipLoadEjectSlide raises no notification of its own, so both it and
            // CanSelectSlot, which depends on it, are notified here.
            OnPropertyChanged("IsSkipLoadEjectSlide");
            OnPropertyChanged("CanSelectSlot");
        }
        #endregion
    }
}
