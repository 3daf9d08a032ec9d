/*
 * Drives a step-by-step calibration wizard for the cassette, loader arm and slow stage motors. It
 * offers homing, setting the loader zero, finding the cassette high limit and the slow stage low
 * limit, centring slot 1 between two hand-marked positions, and calibrating cassette tab
 * positions. Button handlers store any target in a field, then pass one of the Do... worker
 * methods to RunWfTask. Each worker takes the subsystem lock, acts, releases the lock in finally,
 * and returns a WorkflowResult code. Where an exit callback is given, a Done... method posts the
 * finished workflow to the dispatcher. There an On... handler updates the result text, saves the
 * config and re-enables the step's buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;

using QuaneniaSoftware.Windows.Controls.Wizard;
using SlowStagePositions = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage.Positions;

namespace Agilent.MicroArrayScanner.UILib
{
    public partial class CassetteTabSensorCtrl : CalibWizardBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Signature used with Dispatcher.BeginInvoke to hand the finished UITaskWorkflow to the
        /// On...Finished handlers.
        /// </summary>
        private delegate void OneWFArgDelegate(UITaskWorkflow arg);

        #region Private Fields 

        /// <summary>
        /// Cassette, loader and slow stage subsystems, taken from the scanner manager's instrument
        /// in the second constructor; they stay null when the parameterless constructor is used.
        /// </summary>
        private CassetteClass m_cas = null;
        private LoaderClass m_ldr = null;
        private SlowStageClass m_ss = null;

        /// <summary>
        /// Target cassette position written by btnSlide1_Click and btnSlide24_Click just before
        /// RunWfTask, and read by DoCassetteMove; it must be set before the task starts.
        /// </summary>
        private double m_casPos = 0;
        /// <summary>
        /// Target slow stage position written by the load buttons before RunWfTask, and read by
        /// DoSlowStageMove.
        /// </summary>
        private double m_ssPos = 0;
        /// <summary>
        /// Midpoint between the forward and backward marks, computed in btnSetPosition_Click and
        /// also shown in its error message.
        /// </summary>
        private double m_slot1Pos = 0;
        /// <summary>
        /// Cassette position captured by the mark-forward button; zero means not yet marked, which
        /// btnSetPosition_Click checks.
        /// </summary>
        private double m_slot1Fwd = 0;
        /// <summary>
        /// Cassette position captured by the mark-backward button; like the forward mark, zero
        /// counts as unmarked.
        /// </summary>
        private double m_slot1Bkwd = 0;

        #endregion Private Fields 
        
        /*********************************************************************
        *                                                                    *
        *                         Constructor                                *
        *                                                                    *
        *********************************************************************/
        #region Constructors

        public CassetteTabSensorCtrl()
        {
            // Only builds the XAML tree; WizardCtrl and the three subsystem fields are left unset.
            InitializeComponent();
        }

        public CassetteTabSensorCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            // XAML must be loaded first so that the named controls such as wizard and InfoPage
            // exist for the lines below.
            InitializeComponent();

            // Gives the base class the wizard control it works through, for example when
            // EnablePageButtons is called.
            this.WizardCtrl = this.wizard;
            m_cas = scannerMgr.Instrument.Cassette;
            m_ldr = scannerMgr.Instrument.Loader;
            m_ss = scannerMgr.Instrument.SlowStage;

            // Turns on the first page's navigation buttons; later pages get theirs through
            // wizard_SelectedPageChanged.
            this.EnablePageButtons(this.InfoPage, true);

            // InitializeParameters has an empty body, so nothing else is set up here.
            InitializeParameters();
        }

        void InitializeParameters()
        {
        }
        #endregion Constructors

        /*********************************************************************
        *                                                                    *
        *                         Events                                     *
        *                                                                    *
        *********************************************************************/
        #region Events

        protected void wizard_SelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // Every page change re-enables the new page's buttons, even those a running task had
            // turned off on an earlier visit.
            EnablePageButtons(e.NewSelectedPage, true);
        }

       
        private void InfoPage_Initialized(object sender, EventArgs e)
        {
            
        }

        private void CalibWizardBase_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void wizard_Initialized(object sender, EventArgs e)
        {
            
        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {
            
        }

        private void wizard_Cancel(object sender, RoutedEventArgs e) 
        {
            // Cancel does not close the wizard; it jumps to ReportPage, whose Selected handler
            // reports the cancel through IsCanceled.
            wizard.GoToPage(ReportPage);
        }

        private void wizard_Finish(object sender, RoutedEventArgs e) 
        {
            // Finish returns to the first page, so the wizard can be run again in the same
            // control.
            wizard.GoToPage(InfoPage);
        }

        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
        private void ResetWizard() 
        {
        }

        private void ReportPage_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // IsCanceled comes from the base class and picks the word, giving e.g. "Cassette tab
            // sensor calibration canceled."
            txReportMsg.Text = string.Format("Cassette tab sensor calibration {0}.",
                                            IsCanceled ? "canceled" : "completed");
        }

        private void OnApplyResultsClick(object sender, RoutedEventArgs e)
        {
        }

        private void OnSaveResultsClick(object sender, RoutedEventArgs e)
        {
            
        }
        
        private void Step1Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
        }

        private void Step2Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            WizardPageSelectionFlags flags = e.SelectionFlags;
        }

        private void Step3Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            WizardPageSelectionFlags flags = e.SelectionFlags;
        }

        private void Step4Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // txtCalibrateResult is shared by several steps, so it is cleared on entry to stop an
            // earlier step's status from showing here.
            txtCalibrateResult.Text = "";

            WizardPageSelectionFlags flags = e.SelectionFlags;
        }

        private void Step5Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            txtCalibrateResult.Text = "";

            WizardPageSelectionFlags flags = e.SelectionFlags;
        }
        private void Step6Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            txtCalibrateResult.Text = "";

            WizardPageSelectionFlags flags = e.SelectionFlags;
        }


        private void btnLdrHome_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The workflow name is the loader's brief display name plus ".LoaderHome".
                // DoLDRHome catches its own exceptions, so this catch only sees errors thrown
                // while building the name or starting the task.
                RunWfTask(m_ldr.GetBriefDisplayName() + ".LoaderHome", DoLDRHome);
            }
            catch (Exception ex2)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "Loader Home failed.\r\n\r\n" + ex2.Message);
            }
        }

        private void btnCasHome_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern as the loader home: the name is built from the cassette display
                // name, and DoCassHome reports failures through its result code.
                RunWfTask(m_cas.GetBriefDisplayName() + ".CassetteHome", DoCassHome);
            }
            catch (Exception ex2)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "Cassette Home failed.\r\n\r\n" + ex2.Message);
            }
        }

        private void btnSSHome_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Homes the slow stage through DoSSHome; no exit callback is given, so no page
                // text changes when it ends.
                RunWfTask(m_ss.GetBriefDisplayName() + ".SlowStageHome", DoSSHome);
            }
            catch (Exception ex2)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "Slow Stage Home failed.\r\n\r\n" + ex2.Message);
            }
        }

        private void btnAdjustLdrZeroPos_Click(object sender, RoutedEventArgs e)
        {
            // Status text is set before the task starts, so it shows while the adjustment runs.
            txtCalibrateResult.Text = "Adjusting loader zero position.";
            try
            {
                // DoAdjustLdrZeroWF does the work under the loader lock, and DoneLdrZeroAdjust
                // receives the finished workflow for dispatch to the UI thread.
                RunWfTask("InstrumentActivity.LoaderArmSetZero",
                          new UITaskWorkflow.UITaskDelegate(DoAdjustLdrZeroWF),
                          new UITaskWorkflow.WfExitCallbackEx(DoneLdrZeroAdjust));
            }
            catch (System.Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, ex.Message);
                Logger.Instance.LogException(ex.Message);
            }
        }

        private void btnSaveLdrZeroPos_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Saves the temporary loader zero. The loader is uninitialized, the offset is
                // subtracted from HomeFlagPosition and pushed to the controller, then written into
                // the instrument config and saved. For example, 10.0 with an offset of 0.3 becomes
                // 9.7.
                m_ldr.Uninitialize();
                m_ldr.GeneralParams.HomeFlagPosition -= m_ldr.TemporaryZeroOffset;
                m_ldr.SetGeneralParams();
                m_ldr.UpdateConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
                ScannerMgr.ConfigMgr.SaveInstrumentConfig();
                // The offset is cleared only after the config has been saved, so a second save
                // does not subtract it again; if an earlier step throws, the offset is kept.
                m_ldr.TemporaryZeroOffset = 0;

                // Re-homes the loader so the new home flag position takes effect straight away.
                RunWfTask(m_ldr.GetBriefDisplayName() + ".LoaderHome", DoLDRHome);
            }
            catch (ScannerException ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr,
                        "Save loader zero position failed.\r\n\r\n" + ex.Message);
                Logger.Instance.LogException(ex.Message);
            }
            catch (System.Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr,
                        "Save loader zero position failed.\r\n\r\n" + ex.Message);
                Logger.Instance.LogException(ex.Message);
            }

        }

        private void btnSSLoad_Click(object sender, RoutedEventArgs e)
        {
            // The CassetteLoad position is read into m_ssPos first, because DoSlowStageMove reads
            // that field when the task runs.
            m_ssPos = m_ss.Position((int)SlowStagePositions.CassetteLoad);
            try
            {
                RunWfTask(m_ss.GetBriefDisplayName() + ".MoveSSToLoad", DoSlowStageMove);
            }
            catch (Exception ex2)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "Move SlowStage to Load failed.\r\n\r\n" + ex2.Message);
            }
        }

        private void btnCasHiLimit_Click(object sender, RoutedEventArgs e)
        {
            txtCalibrateResult.Text = "Adjusting cassette limits.";
            try
            {
                // Step 1 navigation is locked while the high-limit search runs;
                // OnCassHighLimitFinished turns these buttons back on.
                Step1Page.NextButtonEnabled = false;
                Step1Page.BackButtonEnabled = false;
                Step1Page.CancelButtonEnabled = false;

                // DoAdjustCassetteLimitWF runs the search, and DoneCassetteHighAdjust routes the
                // result to OnCassHighLimitFinished on the dispatcher.
                RunWfTask("InstrumentActivity.CassetteHighLimit",
                          new UITaskWorkflow.UITaskDelegate(DoAdjustCassetteLimitWF),
                          new UITaskWorkflow.WfExitCallbackEx(DoneCassetteHighAdjust));
            }
            catch (System.Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, ex.Message);
                Logger.Instance.LogException(ex.Message);
            }
        }

        private void btnSSToLoad_Click(object sender, RoutedEventArgs e)
        {
            // Same target as btnSSLoad_Click, but this version locks Step 6 navigation and passes
            // DoneSlowStageToLoad as the exit callback.
            m_ssPos = m_ss.Position((int)SlowStagePositions.CassetteLoad);
            try
            {
                // These stay disabled until OnSSToLoadFinished re-enables them, whatever the
                // result.
                Step6Page.NextButtonEnabled = false;
                Step6Page.BackButtonEnabled = false;
                Step6Page.CancelButtonEnabled = false;
                
                RunWfTask(m_ss.GetBriefDisplayName() + ".MoveSSToLoad", DoSlowStageMove, DoneSlowStageToLoad);
            }
            catch (Exception ex2)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "Move SlowStage to Load failed.\r\n\r\n" + ex2.Message);
            }
        }

        private void btnSSLowLimit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // No exit callback is passed; the new limits are saved inside
                // DoAdjustSlowStageLimitWF itself.
                RunWfTask("InstrumentActivity.SlowStageLowLImit",
                          new UITaskWorkflow.UITaskDelegate(DoAdjustSlowStageLimitWF));
            }
            catch (System.Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, ex.Message);
                Logger.Instance.LogException(ex.Message);
            }
        }

        private void btnSlide1_Click(object sender, RoutedEventArgs e)
        {
            // Slot index 0 is the first slot; btnSlide24_Click uses index 23 for the
            // twenty-fourth.
            m_casPos = m_cas.SlotPosition(0);
            try
            {
                RunWfTask(m_ss.GetBriefDisplayName() + ".MoveCassetteToSlot1", DoCassetteMove);
            }
            catch (Exception ex2)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "Move Cassette to Slot1 failed.\r\n\r\n" + ex2.Message);
                Logger.Instance.LogException(ex2.Message);
            }
        }

        private void btnMarkFwdPosition_Click(object sender, RoutedEventArgs e)
        {
            // Records wherever the cassette currently sits as the forward mark; the user is
            // expected to have stepped it there with the forward and backward buttons.
            m_slot1Fwd = m_cas.CurrentPosition;
        }

        private void btnMarkBkPosition_Click(object sender, RoutedEventArgs e)
        {
            // Records the backward mark the same way; both marks are needed before
            // btnSetPosition_Click will act.
            m_slot1Bkwd = m_cas.CurrentPosition;
        }

        private void btnSetPosition_Click(object sender, RoutedEventArgs e)
        {
            // Both marks must be nonzero, so a mark taken at exactly 0 counts as unset and the
            // button does nothing.
            if (m_slot1Bkwd != 0 && m_slot1Fwd != 0)
            {
                try
                {
                    // Midpoint of the two marks: forward 10.40 and backward 10.60 give 10.40 +
                    // 0.20 / 2 = 10.50.
                    m_slot1Pos = m_slot1Fwd + (m_slot1Bkwd - m_slot1Fwd) / 2.0;
                    // The cassette moves to 0.002 below the midpoint, waits 100 ms, then steps
                    // +0.002, so the last approach to the midpoint is always in the positive
                    // direction. These calls run directly on the UI thread, without RunWfTask or
                    // SetLock.
                    m_cas.Move(m_slot1Pos - 0.002);
                    System.Threading.Thread.Sleep(100);
                    m_cas.MoveRelative(0.002);
                }
                catch (Exception ex2)
                {
                    ShowMessageBox(MsgBoxType.MsgBoxErr, "Move Cassette to " + m_slot1Pos.ToString() + " failed.\r\n\r\n" + ex2.Message);
                    Logger.Instance.LogException(ex2.Message);
                }
            }
        }

        private void btnCasBackward_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // DoMoveRelBack steps the cassette by +CalibrationIncrement; btnCasForward_Click
                // uses the negative step.
                RunWfTask(m_cas.GetBriefDisplayName() + ".MoveRelBack", DoMoveRelBack);
            }
            catch (Exception ex2)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "Move relative failed.\r\n\r\n" + ex2.Message);
                Logger.Instance.LogException(ex2.Message);
            }
        }

        private void btnCasForward_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RunWfTask(m_cas.GetBriefDisplayName() + ".MoveRelFront", DoMoveRelFront);
            }
            catch (Exception ex2)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "Move relative failed.\r\n\r\n" + ex2.Message);
                Logger.Instance.LogException(ex2.Message);
            }
        }

        private void btnSlide24_Click(object sender, RoutedEventArgs e)
        {
            // Index 23 is slot 24; DoCassetteMove reads m_casPos when the task runs.
            m_casPos = m_cas.SlotPosition(23);
            try
            {
                RunWfTask(m_ss.GetBriefDisplayName() + ".MoveCassetteToSlot24", DoCassetteMove);
            }
            catch (Exception ex2)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "Move Cassette to Slot24 failed.\r\n\r\n" + ex2.Message);
                Logger.Instance.LogException(ex2.Message);
            }
        }
        #endregion Events

        /*********************************************************************
        *                                                                    *
        *                      Public Functions                              *
        *                                                                    *
        *********************************************************************/
        #region Public Functions
        #endregion Public Functions

        /*********************************************************************
        *                                                                    *
        *                      Private Functions                             *
        *                                                                    *
        *********************************************************************/
        #region private Functions
        protected WorkflowResult.ResultCodes DoAdjustSlowStageLimitWF()
        {
            // Sets the slow stage low limit from where the stage now sits. It locks the stage and
            // uninitializes it. The new limit, the CassetteLoad position and the shifted Datum are
            // written, then pushed to the controller and saved in the instrument config.
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;

            if (!m_ss.SetLock())
            {
                // Lock failure returns before the try, so ReleaseLock is not called for a lock
                // that was never taken.
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            try
            {
                m_ss.Uninitialize();

                double lowLimitPos = m_ss.GeneralParams.LowMotionLimit;
                double currentPos = m_ss.CurrentPosition;
                double diffPosition = currentPos - lowLimitPos;
                // The Datum position is shifted by the same amount the low limit moves. For
                // example, with an old low limit of 1.000, a current position of 1.250 and Datum
                // at 5.000, the difference is 0.250, so Datum becomes 5.250.
                double tipLedPos = m_ss.Position((int)SlowStagePositions.Datum) + diffPosition;

                // The new limit sits just past the current position. For example, 1.250 gives
                // 1.2501, and the following line puts CassetteLoad at 1.251.
                m_ss.GeneralParams.LowMotionLimit = (currentPos + 0.0001);

                m_ss.SetPosition((int)SlowStagePositions.CassetteLoad, (currentPos + 0.001));
                m_ss.SetPosition((int)SlowStagePositions.Datum, tipLedPos);
                m_ss.SetGeneralParams();

                m_ss.UpdateSSPositionParams(ScannerMgr.ConfigMgr.InstrumentConfig);
                ScannerMgr.ConfigMgr.SaveInstrumentConfig();
            }
            catch (System.Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                // Unlike the cassette high-limit worker, this path does not put back the old
                // in-memory values; whatever was set before the exception stays.
                rslt = WorkflowResult.ResultCodes.WorkflowFailed;
            }
            finally
            {
                m_ss.ReleaseLock();
            }
            return rslt;
        }

        private void DoneSlowStageToLoad(UITaskWorkflow wf)
        {
            // Posts OnSSToLoadFinished to the application dispatcher so that it runs on the
            // dispatcher thread, whichever thread calls this callback.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new OneWFArgDelegate(OnSSToLoadFinished), wf);
        }

        protected void OnSSToLoadFinished(UITaskWorkflow wf)
        {
            if (wf.WfResult == WorkflowResult.ResultCodes.Success)
            {
                try
                {
                    // After a successful move the stage is put into open loop under its lock. Any
                    // exception is swallowed so the button re-enabling below still runs.
                    m_ss.SetLock();
                    m_ss.OpenLoop();
                }
                catch
                { }
                finally
                {
                    m_ss.ReleaseLock();

                }
            }

            // These buttons are re-enabled whatever the result, which undoes the lock placed on
            // Step 6 navigation in btnSSToLoad_Click.
            Step6Page.NextButtonEnabled = true;
            Step6Page.BackButtonEnabled = true;
            Step6Page.CancelButtonEnabled = true;
        }

        protected WorkflowResult.ResultCodes DoAdjustCassetteLimitWF()
        {
            // Finds the cassette high motion limit. The current limit is kept, the default
            // read/write config limit is loaded when available, and CassetteFindHighLimit is run
            // under the cassette lock.
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;
            ActivityResult.ResultCodes activityRslt = ActivityResult.ResultCodes.Success;

            if (!m_cas.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            // The limit is saved only after the lock is held, so the catch below can restore it.
            double origHighMotionLimit = m_cas.GeneralParams.HighMotionLimit;
            try
            {
                Config config = ScannerMgr.ConfigMgr.GetInstrReadWriteDefaultConfig();
                // If no default config is returned, the search starts from the current high limit.
                if (config != null)
                {
                    m_cas.GeneralParams.HighMotionLimit = config.GetDouble((int)Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette.GeneralParams.HighMotionLimit);
                }

                List<int> instrumentStatus = new List<int>();
                activityRslt = ScannerMgr.Instrument.CassetteFindHighLimit(instrumentStatus);

                if (activityRslt != ActivityResult.ResultCodes.Success)
                {
                    // A non-success activity code is turned into an exception, so the catch below
                    // handles all failures in one place.
                    throw new ScannerException("Cassette High Motion Adjustment Failure: "
                             + activityRslt.ToString());
                }
            }
            catch (System.Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                rslt = WorkflowResult.ResultCodes.WorkflowFailed;
                // Restores the limit saved before the search, so a failed run leaves the in-memory
                // parameter as it was.
                m_cas.GeneralParams.HighMotionLimit = origHighMotionLimit;
            }
            finally
            {
                m_cas.ReleaseLock();
            }

            return rslt;
        }

        private void DoneCassetteHighAdjust(UITaskWorkflow wf)
        {
            // Posts OnCassHighLimitFinished to the dispatcher with the finished workflow.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new OneWFArgDelegate(OnCassHighLimitFinished), wf);
        }

        protected void OnCassHighLimitFinished(UITaskWorkflow wf)
        {
            if ( wf.WfResult == WorkflowResult.ResultCodes.Success)
            {
                // The motion parameters are written to the config file only on success; a failed
                // search leaves the saved config untouched.
                m_cas.UpdateConfigMotionParams(ScannerMgr.ConfigMgr.InstrumentConfig);
                ScannerMgr.ConfigMgr.SaveInstrumentConfig();
            }

            // Re-enables the Step 1 buttons that btnCasHiLimit_Click turned off, whatever the
            // result.
            Step1Page.NextButtonEnabled = true;
            Step1Page.BackButtonEnabled = true;
            Step1Page.CancelButtonEnabled = true;
        }

        private void btnCalCassetteTabPos_Click(object sender, RoutedEventArgs e)
        {
            // Shown while DoCalibrateCassPosWF runs; OnCassCalibrationFinished replaces it with
            // the outcome.
            txtCalibrateResult.Text = "Running cassette check.";
            try
            {
                RunWfTask("InstrumentActivity.CalibrateCassettePositions",
                           new UITaskWorkflow.UITaskDelegate(DoCalibrateCassPosWF),
                           new UITaskWorkflow.WfExitCallbackEx(DoneCassCalibration));
            }
            catch (System.Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, ex.Message);
            }
        }

        private void DoneCassCalibration(UITaskWorkflow wf)
        {
            // Posts OnCassCalibrationFinished to the dispatcher with the finished workflow.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new OneWFArgDelegate(OnCassCalibrationFinished), wf);
        }

        protected void OnCassCalibrationFinished(UITaskWorkflow wf)
        {
            string msg = "";
            // On success, a separate ValidateCassettePositions check decides between "Success" and
            // the tab-sensor message. On failure, the workflow's last error text is shown instead.
            if ( wf.WfResult == WorkflowResult.ResultCodes.Success)
            {
                List<int> instrumentStatus = new List<int>();
                if (ScannerMgr.Instrument.ValidateCassettePositions(instrumentStatus) == ActivityResult.ResultCodes.Success)
                {
                    msg = "Success";
                }
                else
                {
                    msg = "Tab sensors not properly set.";
                }
            }
            else
            {
                msg = wf.LastErrorMsg;
            }

            txtCalibrateResult.Text = msg;
        }

        private void btnRestoreCassetteTabPos_Click(object sender, RoutedEventArgs e)
        {
            // Calls RestoreSlotPositions on the cassette; nothing is written to the config file
            // here, unlike btnSaveCassetteTabPos_Click.
            m_cas.RestoreSlotPositions();
        }

        private void btnSaveCassetteTabPos_Click(object sender, RoutedEventArgs e)
        {
            // Copies the cassette calibration parameters into the instrument config, then saves
            // that config.
            m_cas.UpdateConfigCalParams(ScannerMgr.ConfigMgr.InstrumentConfig);
            ScannerMgr.ConfigMgr.SaveInstrumentConfig();
        }

        private void DoneLdrZeroAdjust(UITaskWorkflow wf)
        {
            // Posts OnLdrZeroFinished to the dispatcher with the finished workflow.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new OneWFArgDelegate(OnLdrZeroFinished), wf);
        }

        protected void OnLdrZeroFinished(UITaskWorkflow wf)
        {
            if (wf.WfResult == WorkflowResult.ResultCodes.Success)
            {

            }
            else
            {
                string msg = wf.LastErrorMsg;
            }
        }

        private void btnVerifyLdrZeroPos_Click(object sender, RoutedEventArgs e)
        {
            // DoVerifyLoaderWF runs without an exit callback, so this text stays until another
            // step replaces it.
            txtCalibrateResult.Text = "Verify loader zero position.";
            try
            {
                RunWfTask("Verify loader zero position", new UITaskWorkflow.UITaskDelegate(DoVerifyLoaderWF));
            }
            catch (System.Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, ex.Message);
                Logger.Instance.LogException(ex.Message);
            }
        }

        protected WorkflowResult.ResultCodes DoAdjustLdrZeroWF()
        {
            // Runs LoaderArmSetZero under the loader lock. A non-success code is thrown, logged
            // and returned as WorkflowFailed, and the lock is released in finally.
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;
            ActivityResult.ResultCodes activityRslt = ActivityResult.ResultCodes.Success;

            if (!m_ldr.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            try
            {
                List<int> instrumentStatus = new List<int>();
                activityRslt = ScannerMgr.Instrument.LoaderArmSetZero(instrumentStatus);

                if (activityRslt != ActivityResult.ResultCodes.Success)
                {
                    throw new ScannerException("Loader Zero Position Adjustment Failure: "
                             + activityRslt.ToString());
                }
            }
            catch (System.Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                rslt = WorkflowResult.ResultCodes.WorkflowFailed;
            }
            finally
            {
                m_ldr.ReleaseLock();
            }

            return rslt;
        }

        protected WorkflowResult.ResultCodes DoVerifyLoaderWF()
        {
            // The lock is taken before any state changes; on failure the method returns without
            // touching the loader.
            if (!m_ldr.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;

            try
            {
                m_ldr.Uninitialize();

                // Applies the temporary offset to the controller only; the config file is not
                // saved here.
                m_ldr.GeneralParams.HomeFlagPosition -= m_ldr.TemporaryZeroOffset;
                m_ldr.SetGeneralParams();

                // Homes with the adjusted flag, holds, then moves to 0 so the new zero can be
                // checked by eye.
                m_ldr.Home();
                m_ldr.Hold();
                m_ldr.Move(0);

                // With the offset cleared, a later save subtracts 0 but still writes the already
                // adjusted value. For example, 10.0 with 0.3 becomes 9.7 here, and the save writes
                // 9.7.
                m_ldr.TemporaryZeroOffset = 0;
            }
            catch (System.Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                rslt = WorkflowResult.ResultCodes.WorkflowFailed;
            }
            finally
            {
                m_ldr.ReleaseLock();
            }

            return rslt;

        }

        protected WorkflowResult.ResultCodes DoCalibrateCassPosWF()
        {
            // Runs CalibrateCassettePositions without taking the cassette lock.
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;
            ActivityResult.ResultCodes activityRslt = ActivityResult.ResultCodes.Success;

            try
            {
                List<int> instrumentStatus = new List<int>();
                activityRslt = ScannerMgr.Instrument.CalibrateCassettePositions(instrumentStatus);

                if (activityRslt != ActivityResult.ResultCodes.Success)
                {
                    throw new ScannerException("Cassette Position Calibration Failure: "
                             + activityRslt.ToString());
                }
            }
            catch (System.Exception ex)
            {
                // Failure shows a message box and is logged, but rslt is not changed, so
                // OnCassCalibrationFinished still goes on to validation.
                ShowMessageBox(MsgBoxType.MsgBoxErr,
                            "Save loader zero position failed.\r\n\r\n" + ex.Message);
                Logger.Instance.LogException(ex.Message);
            }

            return rslt;
        }

        protected WorkflowResult.ResultCodes DoCassHome()
        {
            // Homing pattern shared by the three home workers: lock or return
            // WorkflowFailedToLockResources, then Home and Hold. Exceptions are logged and
            // returned as WorkflowFailed, and the lock is released in finally.
            if (!m_cas.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;

            try
            {
                m_cas.Home();
                m_cas.Hold();
            }
            catch (System.Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                rslt = WorkflowResult.ResultCodes.WorkflowFailed;
            }
            finally
            {
                m_cas.ReleaseLock();
            }

            return rslt;
        }

        protected WorkflowResult.ResultCodes DoLDRHome()
        {
            // Same lock, Home, Hold pattern for the loader arm.
            if (!m_ldr.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;

            try
            {
                m_ldr.Home();
                m_ldr.Hold();
            }
            catch (System.Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                rslt = WorkflowResult.ResultCodes.WorkflowFailed;
            }
            finally
            {
                m_ldr.ReleaseLock();
            }

            return rslt;
        }

        protected WorkflowResult.ResultCodes DoSSHome()
        {
            // Same lock, Home, Hold pattern for the slow stage.
            if (!m_ss.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;

            try
            {
                m_ss.Home();
                m_ss.Hold();
            }
            catch (System.Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                rslt = WorkflowResult.ResultCodes.WorkflowFailed;
            }
            finally
            {
                m_ss.ReleaseLock();
            }

            return rslt;
        }

        protected WorkflowResult.ResultCodes DoCassetteMove()
        {
            if (!m_cas.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;
            try
            {
                // Moves to the m_casPos value stored by the slot button before the task was
                // started.
                m_cas.Move(m_casPos);
            }
            catch (System.Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                rslt = WorkflowResult.ResultCodes.WorkflowFailed;
            }
            finally
            {
                m_cas.ReleaseLock();
            }

            return rslt;
        }

        protected WorkflowResult.ResultCodes DoSlowStageMove()
        {
            if (!m_ss.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;
            try
            {
                // Moves to the m_ssPos value set by the load buttons before the task was started.
                m_ss.Move(m_ssPos);
            }
            catch (System.Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                rslt = WorkflowResult.ResultCodes.WorkflowFailed;
            }
            finally
            {
                m_ss.ReleaseLock();
            }

            return rslt;
        }
        protected WorkflowResult.ResultCodes DoMoveRelBack()
        {
            if (!m_cas.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;

            try
            {
                // Steps the cassette one CalibrationIncrement in the positive direction;
                // DoMoveRelFront uses the same size with the opposite sign.
                m_cas.MoveRelative(m_cas.CalibrationIncrement);
            }
            catch (System.Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                rslt = WorkflowResult.ResultCodes.WorkflowFailed;
            }
            finally
            {
                m_cas.ReleaseLock();
            }

            return rslt;
        }

        protected WorkflowResult.ResultCodes DoMoveRelFront()
        {
            if (!m_cas.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rslt = WorkflowResult.ResultCodes.Success;

            try
            {
                // Steps the cassette by minus CalibrationIncrement, for the forward button used
                // while looking for the slot edges.
                m_cas.MoveRelative(-1.0 * m_cas.CalibrationIncrement);
            }
            catch (System.Exception ex)
            {
                Logger.Instance.LogException(ex.Message);
                rslt = WorkflowResult.ResultCodes.WorkflowFailed;
            }
            finally
            {
                m_cas.ReleaseLock();
            }

            return rslt;
        }
        #endregion Private Functions

    }
}
