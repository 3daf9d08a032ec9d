/*
 * Runs a wizard that calibrates the glass refraction index. The user picks a protocol, a slot and
 * the real slide thickness, then starts a find-focus run on a background workflow; the thickness
 * it measures gives new index = current index × real / measured. The workflow's exit callback is
 * queued to the UI thread, where OnDoFindFocusFinished computes and shows the result and resets
 * the button, flags and workflow handle. Slot and scan change events are relayed as this control's
 * own property notifications, and a separate collate workflow starts once the slot reports
 * scanned. Saving writes the new index to the live instrument parameters and to the persisted
 * instrument configuration.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Lexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon;






namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for RefractionIndexCtrl.xaml
    /// </summary>

    public partial class RefractionIndexCtrl : CalibWizardBase
    {

        #region Internal Definition

        public delegate void InvokeIt();

        #endregion

        #region Member Declaration

        // Data Binding variables
        protected string m_LaserStatusRed;
        protected string m_LaserStatusGreen;

        /// <summary>
        /// Thickness typed by the user in txThicknessReal; it is the numerator of the index ratio.
        /// </summary>
        protected double m_ThicknessReal;
        /// <summary>
        /// Thickness read from Slot.GlassThickness after find focus. A new index is computed only
        /// when this is greater than zero, which also keeps the division from running on zero.
        /// </summary>
        protected double m_ThicknessMeasured;
        /// <summary>
        /// Index stored in the instrument. It is re-read from SAP.GlassReflectionIndex each time
        /// Step 1 is shown and replaced by the new value after a successful save.
        /// </summary>
        protected double m_RefractionIndexCur;
        /// <summary>
        /// Computed index. IsFlashModified compares it with the stored value, and UpdateFlashFile
        /// writes it.
        /// </summary>
        protected double m_RefractionIndexNew;

        /// <summary>
        /// Phase text exposed through SlotStatusInfo. DoFindFocus sets it on the workflow thread as
        /// it reaches load, find focus and eject; bound controls refresh when a SlotStatusInfo
        /// change is raised, for example from OnSlotScanPropertyChanged.
        /// </summary>
        protected string m_SlotStatus;

        // Instrument object that access the hardware
        Instrument m_Instrument;

        // Whether scanner is in scan mode or not. Applicable only if Scanner object is Scanning.
        bool m_IsInScanning;

        #endregion



        #region Public properties

        /// <summary>
        /// Bound to the protocol combo box's selected item. An empty or null value means no
        /// protocol, which ShowProtocolInfo_Click rejects; StartDoFindFocus throws if the lookup
        /// finds nothing.
        /// </summary>
        public string SelProtocolName { get; set; }

        /// <summary>
        /// Set by DEFAULTS to a per-day folder, which is created if missing.
        /// </summary>
        public string ImageOutputDir { get; set; }

        /// <summary>
        /// One slot object reused for every run; before each find focus its number is reset from
        /// SlideSlotNum.
        /// </summary>
        public SlotClass Slot { get; protected set; }


        /// <summary>
        /// Scan being collated. While it is non-null it takes precedence over Slot for
        /// ImageFileName and ScanStatusInfo.
        /// </summary>
        public ScanClass CurrentScan { get; protected set; }

        // Diag Related Scan protocols
        public int TotalScans { get; protected set; }
        /// <summary>
        /// Reset to 0 on each Start click and incremented once in DoFindFocus, so a run sees 1,
        /// which matches TotalScans.
        /// </summary>
        public int CurScanNumber { get; protected set; }

        /// <summary>
        /// Copy of CurScanNumber taken when collation starts. DoCollate clears CurrentScan only
        /// when this differs from TotalScans.
        /// </summary>
        public int CurCollatingScanNo { get; protected set; }

        /// <summary>
        /// Set when Stop is clicked; cleared when a find-focus run starts and again when it
        /// finishes.
        /// </summary>
        public bool StopFindFocusFlag { get; protected set; }

        // Laser Power Setting.
        protected LaserPowerSettingCtrl LPSettingCtrl { get; set; }
        protected DiagScanTestCtrl ScanTestCtrl { get; set; }
        protected CODepthScanParamsClass COParams { get; set; }

        // The image file path for Analysis Start
        public string ImageFilePath { get; protected set; }



        public bool IsAnalysisOnly { get; set; }
        public bool IsAnalysisIdle { get; set; }

        public bool IsShowResults { get; set; }

        /// <summary>
        /// All three paths must differ from the empty string. A null path compares unequal to ""
        /// and so counts as set.
        /// </summary>
        public bool IsReadyToAnalyse
        {
            get
            {
                // Scan results file must exist
                return (CurScriptFilePath != "" && ImageFilePath != "" && ScriptResultsDir != "");
            }
        }

        /// <summary>
        /// False when no scan is being collated. OnDoCollateFinished raises its change after a
        /// successful collation.
        /// </summary>
        public bool IsCollating
        {
            get
            {
                if (CurrentScan == null)
                {
                    return false;
                }

                return CurrentScan.State == ScanStateType.SCAN_COLLATING;
            }
        }

        public bool IsCollated
        {
            get
            {
                if (CurrentScan == null)
                {
                    return false;
                }

                return CurrentScan.State == ScanStateType.SCAN_COLLATED;
            }
        }

        // if no resynthesis task is doing, this workflow is idle.
        public bool IsIdle
        {
            get { return (!m_IsInScanning); }
        }

        public bool DefCAPDoPMTCallib { get; protected set; }

        public bool IsSkipLoadEjectSlide { get; set; }
        public bool IsSkipPMTCalib { get; set; }
        public int SlideSlotNum { get; set; }
        public bool IsSlidePlaced
        {
            get
            {
                // SlideSlotNum is 1-based, while the cassette takes a 0-based index (slot 1 →
                // index 0). Numbers out of range, such as 0 or above the slot count, report no
                // slide without querying the cassette.
                if (SlideSlotNum < 1 || SlideSlotNum > ScannerMgr.SlotMgr.Slots.TotalSlots)
                {
                    return false;
                }

                return ScannerMgr.Instrument.Cassette.IsSlidePresent(SlideSlotNum - 1);
            }
        }

        /// <summary>
        /// Skipping load and eject bypasses the presence check, because the slide is then placed on
        /// the tray by hand.
        /// </summary>
        public bool IsReadyToScan
        {
            get
            {
                // If Load and Eject both check, not user has to check if the slide is properly place on the scan tray */
                if (IsSkipLoadEjectSlide || IsSlidePlaced)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// OnSkipLoadEjectChecked and the IsInScanning setter raise this property's change, so the
        /// slot combo box enable state follows both.
        /// </summary>
        public bool CanSelectSlot
        {
            get
            {
                //If Load and Eject both check, the slot num won't be changed.
                if (IsIdle && IsSkipLoadEjectSlide == false)
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanSelectProtocol
        {
            get
            {
                // Reads Slot, which the constructor creates before any binding can evaluate this.
                if (IsIdle && (Slot.CurScanType == ScanType.SCANTYPE_NORMAL)) return true;
                else return false;
            }
        }

        // return the resultant image filename.
        public string ImageFileName
        {
            get
            {
                // Return the full file name of the collated file
                if (CurrentScan != null)
                {
                    return CurrentScan.ImageFileName;
                }

                return Slot.ImageFileName;
            }
        }

        public string CollatedFileName { get; protected set; }


        public bool IsInScanning
        {
            get { return (!m_IsInScanning); }

            // Notifications are raised only on an actual change, and they cover the dependent
            // IsIdle, CanSelectSlot and CanSelectProtocol bindings as well.
            protected set
            {
                if (m_IsInScanning != value)
                {
                    m_IsInScanning = value;

                    // Property changes apply to the overall task
                    OnPropertyChanged("IsInScanning");
                    OnPropertyChanged("IsIdle");
                    OnPropertyChanged("CanSelectSlot");
                    OnPropertyChanged("CanSelectProtocol");
                }
            }
        }

        public string SlotStatusInfo { get { return m_SlotStatus; } }

        /// <summary>
        /// Taken from the slot; OnSlotScanPropertyChanged relays the slot's ScanProgress changes.
        /// </summary>
        public uint ScanProgress { get { return Slot.ScanProgress; } }


        /// <summary>
        /// Prefers the collating scan's state text and falls back to the slot's.
        /// </summary>
        public string ScanStatusInfo
        {
            get
            {
                if (CurrentScan != null)
                {
                    return CurrentScan.StateInfo;
                }

                return Slot.ScanStateInfo;
            }
        }

        /// <summary>
        /// Handles of the running workflows; null means that workflow is not running. A null
        /// DoCollateWf is also the guard that lets a new collation start.
        /// </summary>
        public UITaskWorkflow DoScanWf { get; protected set; }
        public UITaskWorkflow DoCollateWf { get; protected set; }

        #endregion

        /// <summary>
        /// The stored index and slot 1 are set up before InitializeComponent, so handlers that run
        /// while the XAML loads already see them.
        /// </summary>
        public RefractionIndexCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            IsAnalysisOnly = false;
            IsShowResults = true;

            LPSettingCtrl = new LaserPowerSettingCtrl(scannerMgr);

            m_Instrument = scannerMgr.Instrument;

            m_RefractionIndexCur = scannerMgr.Instrument.SAP.GlassReflectionIndex;
            m_SlotStatus = "Idle";

            SlideSlotNum = 1;
            Slot = new SlotClass(SlideSlotNum);

            IsInScanning = false;
            StopFindFocusFlag = false;

            IsSkipLoadEjectSlide = false;
            IsSkipPMTCalib = false;

            DoScanWf = null;
            DoCollateWf = null;

            TotalScans = 1;

            SelProtocolName = "";

            CurScanNumber = 0;

            InitializeComponent();

            // WizardCtrl, from the base class, can point at the XAML wizard only after
            // InitializeComponent has created it.
            WizardCtrl = wizard;
            EnablePageButtons(InfoPage, true);
        }


        /// <summary>
        /// Only IsLPSettingBusy is acted on. While laser power setting is busy, Step 1's Next, Back
        /// and Cancel buttons stay disabled.
        /// </summary>
        public void OnLPSettingCtrlPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "IsLPSettingBusy")
            {
                Step1Page.NextButtonEnabled = !LPSettingCtrl.IsLPSettingBusy;
                Step1Page.BackButtonEnabled = !LPSettingCtrl.IsLPSettingBusy;
                Step1Page.CancelButtonEnabled = !LPSettingCtrl.IsLPSettingBusy;
            }
        }

        #region Wizard Control
        /// <summary>
        /// Re-enables the navigation buttons of each page the wizard moves to.
        /// </summary>
        protected void wizard_SelectedPageChanged(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            EnablePageButtons(e.NewSelectedPage, true);
        }

        /// <summary>
        /// Counts as a change only when a value has been computed (the display is not "N/A") and it
        /// differs from the stored index. The double comparison is exact, so any difference counts.
        /// </summary>
        protected override bool IsFlashModified()
        {
            return (ScannerMgr.Instrument.SAP.GlassReflectionIndex != m_RefractionIndexNew) &&
                (txbRefractionIndexNew.Text != "N/A");
        }

        /// <summary>
        /// Updates the live instrument parameter first, then the instrument configuration under a
        /// numeric key, then saves the configuration. If a step throws, the later steps are skipped
        /// and OnSaveResults_Click reports the error.
        /// </summary>
        protected override void UpdateFlashFile()
        {
            ScannerMgr.Instrument.SAP.GlassReflectionIndex = m_RefractionIndexNew;
            ScannerMgr.ConfigMgr.InstrumentConfig.SetDouble(152307266, m_RefractionIndexNew);
            ScannerMgr.ConfigMgr.SaveInstrumentConfig();
        }

        private void wizard_Initialized(object sender, EventArgs e)
        {
            UserControl_Initialized(sender, e);
        }

        private void InfoPage_Initialized(object sender, EventArgs e)
        {

        }

        private void Step1Page_Initialized(object sender, EventArgs e)
        {

        }



        private void ReportPage_Initialized(object sender, EventArgs e)
        {

        }

        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            // going to Report page.
            wizard.GoToPage(ReportPage);
        }

        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            // if 'Close' is clicked on ReportPage, restarting bcause calibration done.
            wizard.GoToPage(InfoPage);
        }

        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ResetWizard()
        {

        }

        #endregion

        #region Step 1 Events

        /// <summary>
        /// Each visit re-reads the stored index and resets the new value to "N/A", so
        /// IsFlashModified stays false until a find focus or recalculation fills it. Save is
        /// enabled from the last depth scan's pass flag.
        /// </summary>
        private void Step1Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            btSaveResults.IsEnabled = ScannerMgr.Instrument.COP.CODepthScanResult.Passed;
            m_RefractionIndexCur = ScannerMgr.Instrument.SAP.GlassReflectionIndex;

            txbRefractionIndexCur.Text =  
                String.Format("{0:F3}", m_RefractionIndexCur); 
            txbRefractionIndexNew.Text = "N/A";

            // update the current refraction index from the connected instrument
            if (ScannerMgr.Instrument.IsConnected)
                txbRefractionIndexCur.Text =
                    String.Format("{0:F3}", ScannerMgr.Instrument.SAP.GlassReflectionIndex); 

        }
        #endregion

        #region Report Page Events

        private void ReportPage_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            // IsCanceled comes from the base class and picks the wording of the report.
            txReportMsg.Text = String.Format("Glass refraction index calibration {0}.",
                IsCanceled ? "canceled" : "completed");
        }

        private void OnSaveResults_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // After a successful save the new value becomes current, so a later find focus
                // scales from it. Recalculate stays disabled until the next find focus enables it.
                UpdateFlashFile();

                // Update current flash value.
                m_RefractionIndexCur = m_RefractionIndexNew;
                txbRefractionIndexCur.Text = txbRefractionIndexNew.Text;
                btReCaculate.IsEnabled = false;
            }
            catch (Exception exp)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to save result: {0}", exp.Message));
            }

        }

        #endregion

        #region Configuration controller


        //Scan protocol
        private void cbScanProtocols_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string curProtocal = SelProtocolName;
        }


        private void ShowProtocolInfo_Click(object sender, RoutedEventArgs e)
        {
            if (SelProtocolName == null || SelProtocolName == "")
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "No scan protocol has been selected yet.");
                return;
            }

            try
            {
                // A missing protocol shows an informational box with an error text rather than
                // throwing.
                ScanProtocolClass ProtocolObj = ScannerMgr.ScanProtocolMgr.GetProtocol(SelProtocolName);
                string msg = "";
                if (ProtocolObj == null)
                {
                    msg = String.Format("Internal Error: Specified ScanProtocol '{0}' doesnot exist",
                                    SelProtocolName);
                }
                else
                {
                    msg = ProtocolObj.ToString();
                }

                ShowMessageBox(MsgBoxType.MsgBoxInfo, msg);
            }
            catch (Exception exp)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to show scan protocol info: {0}", exp.Message));

            }
        }
        #endregion

        /// <summary>
        /// Raises both notifications so the slot combo box enable state follows the checkbox.
        /// </summary>
        private void OnSkipLoadEjectChecked(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("IsSkipLoadEjectSlide");
            OnPropertyChanged("CanSelectSlot");

        }

        /// <summary>
        /// Only sets ScannerMgr.StopImmediateClick and StopFindFocusFlag; it does not wait for the
        /// workflow. The workflow's exit handler re-enables the button and restores its caption.
        /// </summary>
        private bool OnStopScanClicked()
        {
            try
            {
                ScannerMgr.StopImmediateClick = true;
                StopFindFocusFlag = true;

                return true;
            }
            catch (Exception e)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, e.Message);
            }

            return false;
        }

        /// <summary>
        /// The button caption doubles as its state: "Start Findfocus" starts a run and any other
        /// text stops one.
        /// </summary>
        private void OnStartStopFindFocus_Click(object sender, RoutedEventArgs e)
        {
            // Check Start Findfocus button click
            if ((sender as Button).Content.ToString() == "Start Findfocus")
            {
                // Reset so that this run's DoFindFocus raises it to 1.
                CurScanNumber = 0;
                if (OnStartFindFocusClicked())
                {
                    // Find focus started
                    (sender as Button).Content = "Stop Findfocus";

                    // Beginning of task
                    IsInScanning = true;
                }

            }
            // check for the scan stop button click
            else
            {
                if (OnStopScanClicked())
                {
                    // immediate change the startscan icon to create an immediate impression to the user that
                    // the scan is stopped. Although the Scan abortion is still in progress.

                    (sender as Button).IsEnabled = false;
                }

            }

        }

        /// <summary>
        /// Returns false without starting when the slide check fails or setup throws. The caller
        /// changes the caption and IsInScanning only on true.
        /// </summary>
        private bool OnStartFindFocusClicked()
        {
            bool success = false;

            try
            {
                //grabbing necessary info. from the GUI and creating a slot object.

                if (!IsReadyToScan)
                {
                    ShowMessageBox(MsgBoxType.MsgBoxErr, "make sure your test slide has been properly placed in the specified slot.");
                    return success;
                }

                // Reset StopScan flag
                StopFindFocusFlag = false;
                CurrentScan = null;

                // Ready to watch for slot scans
                Slot.PropertyChanged += new PropertyChangedEventHandler(OnSlotScanPropertyChanged);

                // Applied here because the slot combo box may have changed SlideSlotNum since
                // construction.
                Slot.SetSlotNumber(SlideSlotNum);

                // The slot is marked scanning before the workflow starts.
                Slot.CurState = SlotStateType.SLOT_SCANNING;

                //update the barcodes to the slot.The following two barcode fields can be invalid but not null,
                //unless this is the first time this slot got scanned, in which case, the fields will be null.
                Slot.UpdateBarcode(String.Empty, true);
                Slot.UpdateBarcode(String.Empty, false);

                // Exceptions from the protocol lookup or workflow start land in the catch below,
                // which leaves the button in its start state.
                StartDoFindFocus();
                success = true;
            }
            catch (Exception exp)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Exception during DoScan execution: {0}", exp.Message));
            }

            return success;
        }

        private void StartDoFindFocus()
        {
            try
            {
                // Initialize current slot.
                ScanProtocolClass CurProtocol = ScannerMgr.ScanProtocolMgr.GetProtocol(SelProtocolName);
                // A failed lookup becomes an exception, so OnStartFindFocusClicked reports it and
                // the run never starts.
                if (CurProtocol == null)
                {
                    throw new Exception(String.Format("Specified ScanProtocol '{0}' doesnot exist",
                                        SelProtocolName));
                }

                Slot.ScanProtocol = CurProtocol;

                // Starts DoFindFocus on a workflow task with OnDoFindFocusWFExit as its exit
                // callback. The handle is kept until OnDoFindFocusFinished clears it.
                DoScanWf = RunWfTask("DoFindFocus", DoFindFocus, OnDoFindFocusWFExit);
                // Refreshes the bound status fields for the new run.
                OnPropertyChanged("ImageFileName");
                OnPropertyChanged("SlotStatusInfo");
                OnPropertyChanged("ScanStatusInfo");
                OnPropertyChanged("ScanProgress");
            }

            //For some reason whe calibration fail we get exception(s). The exception should be handled here
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs on the workflow task, not the UI thread, so it touches no controls. Steps run
        /// strictly in order: load (unless skipped), find focus, then eject (unless skipped). An
        /// exception in any step skips the rest and leaves this method.
        /// </summary>
        protected Lexicon.Workflow.WorkflowResult.ResultCodes DoFindFocus()
        {
            CurScanNumber++;

            Lexicon.Workflow.WorkflowResult.ResultCodes Result = Lexicon.Workflow.WorkflowResult.ResultCodes.Success;

            try
            {
                // Both flags come from the same checkbox, so load and eject are skipped together
                // or not at all.
                bool IsSkipLoadEject = IsSkipLoadEjectSlide;  //Load and Eject both check, not to Load/Eject Slide.
                bool IsSkipEject = IsSkipLoadEjectSlide;

                List<int> slotIndexs = new List<int>();

                // Wait value passed to the load, eject, collate and submit calls; those Instrument
                // methods define its unit.
                uint waitForgo = 10000;

                if (!IsSkipLoadEject)
                {
                    m_SlotStatus = "Load Slide.";

                    ScannerMgr.Instrument.LoadSlide(slotIndexs, Slot, false, waitForgo);
                }

                m_SlotStatus = "FindFocus.";
                ScannerMgr.Instrument.FindFocus(slotIndexs, Slot);
                
                if (!IsSkipEject)
                {
                    m_SlotStatus = "Eject Slide.";

                    ScannerMgr.Instrument.EjectSlide(slotIndexs, Slot, waitForgo);
                }
            }
            catch
            {
                throw;
            }

            return Result;
        }


        /// <summary>
        /// Runs on its own workflow task once the slot reports scanned. State becomes collating
        /// before the instrument collates and collated before results are submitted, so observers
        /// see collated while submission is still in progress.
        /// </summary>
        protected Lexicon.Workflow.WorkflowResult.ResultCodes DoCollate()
        {
            Lexicon.Workflow.WorkflowResult.ResultCodes Result = Lexicon.Workflow.WorkflowResult.ResultCodes.Success;

            try
            {
                uint waitForgo = 10000;

                // Determine which scan needs to be collated
                CurCollatingScanNo = CurScanNumber;
                CurrentScan = Slot.GetCurrentScanForCollating();
                // Subscribed so this scan's State changes reach OnSlotScanPropertyChanged and
                // refresh ScanStatusInfo.
                CurrentScan.PropertyChanged += new PropertyChangedEventHandler(OnSlotScanPropertyChanged);
                CollatedFileName = CurrentScan.ImageFileName;

                // Mark current scan state and collate scan
                CurrentScan.State = ScanStateType.SCAN_COLLATING;

                ScannerMgr.Instrument.CollateScan(CurrentScan, waitForgo);

                // Mark current scan state and submit scan results BEFORE end of collation task
                CurrentScan.State = ScanStateType.SCAN_COLLATED;

                ScannerMgr.Instrument.SubmitResults(ScannerMgr, CurrentScan, waitForgo);

                // With TotalScans at 1 and one find focus per start, the two are equal, so
                // CurrentScan stays set for the status display.
                if (CurCollatingScanNo != TotalScans)
                {
                    CurrentScan = null;
                }

                OnPropertyChanged("ScanStatusInfo");
                OnPropertyChanged("ImageFileName");
            }
            catch
            {
                throw;
            }

            return Result;
        }

        /// <summary>
        /// Shared by Slot and CurrentScan events, which may come from background threads. It
        /// re-raises this control's notifications and starts collation when the slot reaches
        /// scanned.
        /// </summary>
        public void OnSlotScanPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "CurState" || data.PropertyName == "StateInfo")
            {
                // This will be called by the background thread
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
                     sender == CurrentScan && data.PropertyName == "State")
            {
                // Start collating when Slot is set to Scanned
                if (sender == Slot && Slot.ScanState == ScanStateType.SCAN_SCANNED && DoCollateWf == null)
                {
                    // Launch Collate workflow
                    try
                    {
                        // The null check on DoCollateWf above keeps a second collation from
                        // starting while one runs; OnDoCollateFinished clears the handle again.
                        DoCollateWf = RunWfTask("DoCollate",
                                      DoCollate, OnCollateWFExit);
                    }
                    catch (Exception exp)
                    {
                        ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Exception during DoScan execution: {0}",
                            exp.Message));
                    }

                }

                // This will be called by the background thread
                OnPropertyChanged("ScanStatusInfo");
            }
        }

        /// <summary>
        /// Only protocol additions and removals are handled; every other scanner manager change is
        /// ignored.
        /// </summary>
        public override void OnScannerMgrPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
            if (data.PropertyName == "AddScanProtocol" || data.PropertyName == "RemoveScanProtocol")
            {
                OnScanProtocolNamesUpdated();
            }
        }

        /// <summary>
        /// Rebuilds the combo box on the UI thread. Called from another thread, it re-invokes
        /// itself synchronously through the dispatcher, so the caller waits until the list is
        /// rebuilt.
        /// </summary>
        public void OnScanProtocolNamesUpdated()
        {
            if (CheckAccess())
            {
                LoadScanProtocolNames();
            }
            else
            {
                // This should be called by the background thread    
                Dispatcher.Invoke(new NoArgDelegate(
                    delegate
                    {
                        OnScanProtocolNamesUpdated();
                    }
                ));
            }
        }

        /// <summary>
        /// Runs when the find-focus workflow ends. BeginInvoke queues the finish handler on the UI
        /// thread without blocking the workflow thread.
        /// </summary>
        protected void OnDoFindFocusWFExit(UITaskWorkflow wf)
        {
            // Make sure this runs from the GUI thread
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new NoArgDelegate(OnDoFindFocusFinished));
        }

        /// <summary>
        /// Computes new index = current × real / measured. Example: current 1.500, real 1.00 and
        /// measured 0.98 give 1.5 × 1.0204 = 1.5306. When the measured thickness is not positive,
        /// nothing is computed and the displays keep their previous text.
        /// </summary>
        protected void OnDoFindFocusFinished()
        {
            try
            {
                // Retrieve the real thickness
                if (CheckToDouble(txThicknessReal.Text))
                {
                    m_ThicknessReal = Convert.ToDouble(txThicknessReal.Text);
                }
                else
                {
                    // Thrown so the shared catch shows the message; the cleanup after the try
                    // still runs.
                    throw new Exception("The real thickness is not a valid number.");
                }

                m_ThicknessMeasured= Slot.GlassThickness;

                if (m_ThicknessMeasured > 0)
                {
                    txThicknessMeasured.Text =
                        String.Format("{0:F3}", Slot.GlassThickness);

                    // calibration
                    m_RefractionIndexNew = m_RefractionIndexCur *
                        (m_ThicknessReal / m_ThicknessMeasured); 
                    txbRefractionIndexNew.Text = String.Format("{0:F2}", m_RefractionIndexNew);

                    btSaveResults.IsEnabled = true;
                    btReCaculate.IsEnabled = true;
                }
            }
            catch (Exception exp)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Exception during DoScan execution: {0}",
                    exp.Message));
            }

            // Runs whether or not the calculation succeeded. It restores the PMT calibration
            // setting, resets the button and flags, and releases the workflow handle so a new run
            // can start.
            ScannerMgr.Instrument.CAP.DoPMTCal = DefCAPDoPMTCallib;

            // When the scan job exits
            btStartStopFindFocus.Content = "Start Findfocus";
            btStartStopFindFocus.IsEnabled = true;
            IsInScanning = false;
            StopFindFocusFlag = false;
            DoScanWf = null;
        }

        /// <summary>
        /// Same pattern as OnDoFindFocusWFExit: the finish handler is queued on the UI thread.
        /// </summary>
        protected void OnCollateWFExit(UITaskWorkflow wf)
        {
            // Make sure this runs from the GUI thread
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new NoArgDelegate(OnDoCollateFinished));
        }

        /// <summary>
        /// A failed collation marks the current scan as errored. In every case the handle is
        /// cleared, so the next scanned notification can start a new collation.
        /// </summary>
        protected void OnDoCollateFinished()
        {
            if (DoCollateWf != null)
            {
                if (DoCollateWf.WfResult == Lexicon.Workflow.WorkflowResult.ResultCodes.Success)
                {
                    // Notify background that the current scan is now collated
                    OnPropertyChanged("IsCollating");
                    OnPropertyChanged("IsCollated");
                }
                else if (CurrentScan != null)
                {
                    CurrentScan.State = ScanStateType.SCAN_ERROR;
                }

                DoCollateWf = null;
            }
        }

        #region DiagRerSynthCtrl Management Code

        private void stackConfig_Initialized(object sender, EventArgs e)
        {
            // nothing here
        }

        private void stackConfig_Loaded(object sender, RoutedEventArgs e)
        {
            // nothing here
        }


        /// <summary>
        /// Runs from the wizard's Initialized event. It sets defaults, fills slot choices 1 to 24,
        /// and binds controls to this control's properties by name, so each OnPropertyChanged call
        /// refreshes the matching control.
        /// </summary>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Initialize variables
            IsInScanning = false;

            DEFAULTS();

            // slot number combobox. Normally slot number is selected automatically.
            ArrayList aList = new ArrayList();
            // Fixed list of 24 slots; IsSlidePlaced still rejects numbers beyond the slot
            // manager's count.
            for (int i = 1; i <= 24; ++i)
            {
                aList.Add(i);
            }
            cbSlotNum.ItemsSource = aList;
            cbSlotNum.SelectedIndex = 0;
            
            //Binding
            Binding curBind = new Binding("SelProtocolName");
            curBind.Source = this;
            cbScanProtocols.SetBinding(ComboBox.SelectedItemProperty, curBind);

            curBind = new Binding("IsSkipLoadEjectSlide");
            curBind.Source = this;
            curBind.Mode = BindingMode.TwoWay;
            ckSkipLoadEject.SetBinding(CheckBox.IsCheckedProperty, curBind);

            curBind = new Binding("SlideSlotNum");
            curBind.Source = this;
            // The items are boxed ints, so the selected item maps directly onto SlideSlotNum.
            cbSlotNum.SetBinding(ComboBox.SelectedItemProperty, curBind);

            curBind = new Binding("SlotStatusInfo");
            curBind.Source = this;
            curBind.Mode = BindingMode.OneWay;
            txSlotStatus.SetBinding(TextBlock.TextProperty, curBind);

            curBind = new Binding("CanSelectProtocol");
            curBind.Source = this;
            curBind.Mode = BindingMode.OneWay;
            cbScanProtocols.SetBinding(UIElement.IsEnabledProperty, curBind);

            curBind = new Binding("IsIdle");
            curBind.Source = this;
            curBind.Mode = BindingMode.OneWay;
            ckSkipLoadEject.SetBinding(UIElement.IsEnabledProperty, curBind);

            curBind = new Binding("CanSelectSlot");
            curBind.Source = this;
            curBind.Mode = BindingMode.OneWay;
            cbSlotNum.SetBinding(UIElement.IsEnabledProperty, curBind);

            curBind = new Binding("IsIdle");
            curBind.Source = this;
            curBind.Mode = BindingMode.OneWay;

            // Selects the first protocol when there is one; a null name is then normalised to an
            // empty string.
            LoadScanProtocolNames();
            if (SelProtocolName == null)
            {
                SelProtocolName = "";
            }

            OnPropertyChanged("SelProtocolName");
            OnPropertyChanged("CanSelectProtocol");
            OnPropertyChanged("SlideSlotNum");

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (SelProtocolName == null || SelProtocolName == "")
            {
                OnPropertyChanged("SelProtocolName");
            }
        }


        /// <summary>
        /// Clears the protocol choice and makes sure today's output folder exists, named from the
        /// current date as yyyy-MM-dd. Directory.CreateDirectory can throw on access or path
        /// errors.
        /// </summary>
        public void DEFAULTS()
        {
            SelProtocolName = "";

            // Directory where temporary files for image analsis is stored.
            ImageOutputDir = @"C:\ScanData\" + (DateTime.Now).ToString("yyyy-MM-dd"); 

            // Check if the directory exists. If not, create.
            if (!Directory.Exists(ImageOutputDir))
            {
                Directory.CreateDirectory(ImageOutputDir);
            }
        }

        /// <summary>
        /// Aborts any scan in the line data processor of the instrument captured at construction.
        /// </summary>
        public void CleanUp()
        {
            // Release Scanner lock
            m_Instrument.LineDataProcessor.AbortScan();
        }

        #endregion

        /// <summary>
        /// Clears and refills the items from the protocol manager, so removed protocols disappear
        /// and the first remaining one is selected.
        /// </summary>
        private void LoadScanProtocolNames()
        {
            // Clear existing items first
            cbScanProtocols.Items.Clear();

            foreach (String s in ScannerMgr.ScanProtocolMgr.ProtocolNames)
            {
                cbScanProtocols.Items.Add(s);
            }

            if (cbScanProtocols.Items.Count > 0)
            {
                cbScanProtocols.SelectedItem = (String)cbScanProtocols.Items[0];

            }
            else
            {
                cbScanProtocols.SelectedItem = String.Empty;
            }
        }

        public bool CheckToDouble(String txtDouble)
        {
            bool IsCanParseDouble = true;
            try
            {
                double dParsed = Convert.ToDouble(txtDouble);
            }
            catch (Exception exp)
            {
                string str;
                str = exp.Message;
                IsCanParseDouble = false;
            }
            return IsCanParseDouble;
        }

        /// <summary>
        /// Recomputes from the last measured thickness without a new find focus, for example after
        /// the real thickness is corrected. Without a positive measurement the new value returns to
        /// "N/A", which keeps IsFlashModified false.
        /// </summary>
        private void OnRecalculate_Click(object sender, RoutedEventArgs e)
        {
            // Retrieve the real thickness
            if (CheckToDouble(txThicknessReal.Text))
            {
                m_ThicknessReal = Convert.ToDouble(txThicknessReal.Text);
            }
            else
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "The real thickness is not a valid number.");
                return;
            }

            // calibration
            if (m_ThicknessMeasured > 0)
            {
                m_RefractionIndexNew = m_RefractionIndexCur * 
                    (m_ThicknessReal / m_ThicknessMeasured); 
                // Example: current 1.500, real 1.00 and measured 0.98 give 1.530612, shown as
                // 1.531.
                txbRefractionIndexNew.Text = String.Format("{0:F3}", m_RefractionIndexNew);

                btSaveResults.IsEnabled = true;
            }
            else
            {
                txbRefractionIndexNew.Text = "N/A";
            }


        }
    }



}
