/*
 * Runs a calibration wizard that aligns the scanner's optical axis by moving the fast and slow
 * stages and storing their positions as the field-of-view (FOV) center. Buttons and arrow keys on
 * the two step pages start workflows through RunWfTask. Each Do...WF method does its stage work
 * while holding a subsystem lock. The matching ...WFExit callback queues a ...Finished handler on
 * the UI dispatcher, and that handler sets IsPageIdle back to true. IsPageIdle gates the wizard
 * and step buttons while work runs, and a captured FOV center lets the save button persist stage
 * parameters to the instrument configuration.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using QuaneniaSoftware.Windows.Controls.Wizard;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib
{
    public partial class OpticalAxisAlignmentCtrl :CalibWizardBase
    {
        /// <summary>
        /// Channel identifiers passed to Position and SetPosition to read or write the stored FOV
        /// center of each stage; measuring, moving and capturing all use the same pair.
        /// </summary>
        private const int FStageFOVCenterChannel = 33623367;
        private const int SStageFOVCenterChannel = 33688901;

        /// <summary>
        /// The most recently started workflow, or null before the first one. Cancel and the
        /// arrow-key handler check its IsBusy flag so they do not act while it runs.
        /// </summary>
        private UITaskWorkflow m_CurrentWF;
        protected FastStageClass FStage { get; set; }
        protected SlowStageClass SStage { get; set; }
        /// <summary>
        /// Hand-off from wizard_PreviewKeyUp to DoMoveStageWF: the key handler sets the stage and
        /// signed distance before starting the workflow, which reads them.
        /// </summary>
        protected MotionStage CurrentMoveStage { get; set; }
        protected double CurrentMoveDistance { get; set; }

        /// <summary>
        /// Stored FOV centers read in wizard_Loaded, only when the instrument is connected.
        /// </summary>
        protected double OldFStageFOVCenter { get; set; }
        protected double OldSStageFOVCenter { get; set; }

        /// <summary>
        /// Captured FOV centers in millimetres, set by UpdateFOVCenterPos and shown on Step 2 only
        /// when HasNewFOVCenter is true.
        /// </summary>
        protected double NewFStageFOVCenter { get; set; }
        protected double NewSStageFOVCenter { get; set; }
        /// <summary>
        /// Last measured distance in metres between the stored FOV center and the current stage
        /// position; -1 means not measured yet, which makes Step 2 show "n/a".
        /// </summary>
        protected double CurFOVLaserDistance { get; set; }

        /// <summary>
        /// Step sizes in metres for arrow-key moves; Step 1 uses the mechanical step and Step 2
        /// uses the optical step.
        /// </summary>
        protected double MoveStepMechanical { get; set; }
        protected double MoveStepOptical { get; set; }

        protected bool m_IsFineStepMechanical = false;
        public bool IsFineStepMechanical
        {
            get
            {
                return m_IsFineStepMechanical;
            }

            set
            {
                m_IsFineStepMechanical = value;
                // Fine steps are 10 µm and coarse steps are 100 µm, so on Step 1 with fine
                // selected, Down gives a move of 0.00001 × -1 = -0.00001 m.
                MoveStepMechanical = (m_IsFineStepMechanical == true) ?
                    0.00001 : 0.0001;   // meter
                OnPropertyChanged("IsFineStepMechanical");
            }
        }

        protected bool m_IsFineStepOptical = false;
        public bool IsFineStepOptical
        {
            get
            {
                return m_IsFineStepOptical;
            }

            set
            {
                m_IsFineStepOptical = value;
                MoveStepOptical = (m_IsFineStepOptical == true) ?
                    0.00001 : 0.0001;   // meter
                OnPropertyChanged("IsFineStepOptical");
            }
        }

        public bool HasNewFOVCenter { get; protected set; }
        public string NewFStageFOVCenterInfo { get; protected set; }
        public string NewSStageFOVCenterInfo { get; protected set; }
        public string FOVLaserDistanceInfo { get; protected set; }

        protected bool m_IsPageIdle;
        public bool IsPageIdle
        {
            get
            {
                return m_IsPageIdle;
            }

            protected set
            {
                // Setting this false while a workflow runs also disables Back, Next and Cancel on
                // the current wizard page, so the user cannot leave mid-move; the null checks
                // cover the case where no wizard or page is set yet.
                m_IsPageIdle = value;
                if (WizardCtrl != null
                    && WizardCtrl.SelectedPage != null)
                {
                    WizardCtrl.SelectedPage.BackButtonEnabled = m_IsPageIdle;
                    WizardCtrl.SelectedPage.NextButtonEnabled = m_IsPageIdle;
                    WizardCtrl.SelectedPage.CancelButtonEnabled = m_IsPageIdle;
                }
                OnPropertyChanged("IsPageIdle");
                // CanSaveNewFOVCenter depends on IsPageIdle, so its binding is refreshed here as
                // well. This is also how the save button turns on after a capture, because
                // HasNewFOVCenter raises no change notification of its own.
                OnPropertyChanged("CanSaveNewFOVCenter");
            }
        }

        public bool CanSaveNewFOVCenter
        {
            get
            {
                // Saving is allowed only after a capture and while no workflow is running.
                return ((HasNewFOVCenter == true) && (IsPageIdle == true));
            }
        }

        public OpticalAxisAlignmentCtrl(ScannerMgrClass scannerMgr)
            :base(scannerMgr)
        {
            FStage = scannerMgr.Instrument.FastStage;
            SStage = scannerMgr.Instrument.SlowStage;

            // Both step sizes start fine (10 µm) through the setters, so MoveStepMechanical and
            // MoveStepOptical are valid before any radio button binds.
            IsFineStepMechanical = true;
            IsFineStepOptical = true;
            
            NewFStageFOVCenterInfo = "n/a";
            NewSStageFOVCenterInfo = "n/a";
            FOVLaserDistanceInfo = "n/a";
            // -1 marks "no measurement yet"; Step2Page_Selected checks for a negative value.
            CurFOVLaserDistance = -1;

            IsPageIdle = true;
            
            InitializeComponent();

            // The wizard named in the XAML exists only after InitializeComponent, so WizardCtrl is
            // assigned here and IsPageIdle can manage its buttons from then on.
            WizardCtrl = wizard;
            EnablePageButtons(InfoPage, true);
        }

        protected void wizard_SelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
        {
            EnablePageButtons(e.NewSelectedPage, true);
        }

        /// <summary>
        /// Any exception is given UnexpectedError and rethrown, so the failure reaches the caller
        /// instead of being returned as a code.
        /// </summary>
        protected WorkflowResult.ResultCodes DoMoveToCurFOVCenterPosWF()
        {
            WorkflowResult.ResultCodes rtnCode = WorkflowResult.ResultCodes.Success;
            try
            {
                rtnCode = MoveToCurFOVCenterPos();
            }
            catch
            {
                rtnCode = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            return rtnCode;
        }

        protected void OnMoveToCurFOVCenterPosWFExit(UITaskWorkflow wf)
        {
            // BeginInvoke queues the finish handler on the UI dispatcher so the bound properties
            // and controls are updated there, whatever thread calls the exit callback.
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new NoArgDelegate(OnMoveToCurFOVCenterPosFinished));
        }

        protected void OnMoveToCurFOVCenterPosFinished()
        {
            IsPageIdle = true;
        }

        protected WorkflowResult.ResultCodes DoUpdateFOVCenterPosWF()
        {
            WorkflowResult.ResultCodes rtnCode = WorkflowResult.ResultCodes.Success;
            try
            {
                rtnCode = UpdateFOVCenterPos();
            }
            catch
            {
                rtnCode = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            return rtnCode;
        }

        protected void OnUpdateFOVCenterPosWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new NoArgDelegate(OnUpdateFOVCenterPosFinished));
        }

        protected void OnUpdateFOVCenterPosFinished()
        {
            IsPageIdle = true;
        }

        protected WorkflowResult.ResultCodes DoMeasureLaserCenterPosWF()
        {
            WorkflowResult.ResultCodes rtnCode = WorkflowResult.ResultCodes.Success;
            try
            {
                rtnCode = MeasureLaserCenterPos();
            }
            catch
            {
                rtnCode = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            return rtnCode;
        }

        protected void OnMeasureLaserCenterPosWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new NoArgDelegate(OnMeasureLaserCenterPosFinished));
        }

        protected void OnMeasureLaserCenterPosFinished()
        {   
            // Metres are converted to millimetres with three decimals. Worked case: differences of
            // 30 µm and 40 µm give sqrt(0.9e-9 + 1.6e-9) = 50e-6 m, shown as "0.050" in black,
            // because the red warning needs strictly more than 50 µm.
            FOVLaserDistanceInfo = string.Format("{0:F3}", CurFOVLaserDistance * 1000.0);
            txbDistance.Foreground = Brushes.Black;
            if (CurFOVLaserDistance > 50E-6)
            {
                txbDistance.Foreground = Brushes.Red;
            }

            OnPropertyChanged("FOVLaserDistanceInfo");
            IsPageIdle = true;
        }

        protected WorkflowResult.ResultCodes DoMoveStageWF()
        {
            WorkflowResult.ResultCodes rtnCode = WorkflowResult.ResultCodes.Success;
            try
            {
                // Uses the stage and distance that wizard_PreviewKeyUp stored just before starting
                // this workflow.
                rtnCode = MoveStage(CurrentMoveStage, CurrentMoveDistance);
            }
            catch
            {
                rtnCode = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            return rtnCode;
        }

        protected void OnMoveStageWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new NoArgDelegate(OnMoveStageFinished));
        }

        protected void OnMoveStageFinished()
        {
            IsPageIdle = true;
        }

        protected override bool IsFlashModified()
        {
            // The base class treats the page as having unsaved flash changes exactly while a
            // captured FOV center has not been saved.
            return HasNewFOVCenter;
        }

        protected override void UpdateFlashFile()
        {
            // Both stages write their service parameters into the shared instrument config before
            // it is saved once. The flag is cleared only if every call succeeds; if one throws,
            // the capture stays pending.
            FStage.UpdateServiceConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
            SStage.UpdateServiceConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
            ScannerMgr.ConfigMgr.SaveInstrumentConfig();
            HasNewFOVCenter = false;
        }

        private void InfoPage_Initialized(object sender, EventArgs e)
        {
        }

        private void Step1Page_Initialized(object sender, EventArgs e)
        {
            Binding bd = null;

            // Step 1 action buttons are enabled only while the page is idle, so a second workflow
            // cannot be started from them.
            bd = new Binding("IsPageIdle");
            bd.Source = this;
            bd.Mode = BindingMode.OneWay;
            btToCurFOVCenterPos.SetBinding(Button.IsEnabledProperty, bd);

            bd = new Binding("IsPageIdle");
            bd.Source = this;
            bd.Mode = BindingMode.OneWay;
            btUpdateFOVCenterPos.SetBinding(Button.IsEnabledProperty, bd);

            // Two-way binding lets the radio button switch the step size through the
            // IsFineStepMechanical setter.
            bd = new Binding("IsFineStepMechanical");
            bd.Source = this;
            bd.Mode = BindingMode.TwoWay;
            rbFineStepMechanical.SetBinding(RadioButtonExtended.IsCheckedRealProperty, bd);
        }

        private void Step2Page_Initialized(object sender, EventArgs e)
        {
            Binding bd = null;
            
            bd = new Binding("FOVLaserDistanceInfo");
            bd.Source = this;
            bd.Mode = BindingMode.OneWay;
            txbDistance.SetBinding(TextBlock.TextProperty, bd);
            bd = new Binding("NewSStageFOVCenterInfo");
            bd.Source = this;
            bd.Mode = BindingMode.OneWay;
            txbNewSSFOVCenter.SetBinding(TextBlock.TextProperty, bd);
            bd = new Binding("NewFStageFOVCenterInfo");
            bd.Source = this;
            bd.Mode = BindingMode.OneWay;
            txbNewFSFOVCenter.SetBinding(TextBlock.TextProperty, bd);

            // The save button follows the combined flag of a captured center and an idle page.
            bd = new Binding("CanSaveNewFOVCenter");
            bd.Source = this;
            bd.Mode = BindingMode.OneWay;
            btSaveNewFOVCenterPos.SetBinding(Button.IsEnabledProperty, bd);

            bd = new Binding("IsPageIdle");
            bd.Source = this;
            bd.Mode = BindingMode.OneWay;
            btMeasureLaserCenterPos.SetBinding(Button.IsEnabledProperty, bd);

            // Two-way binding lets the radio button switch the step size through the
            // IsFineStepOptical setter.
            bd = new Binding("IsFineStepOptical");
            bd.Source = this;
            bd.Mode = BindingMode.TwoWay;
            rbFineStepOptical.SetBinding(RadioButtonExtended.IsCheckedRealProperty, bd);
        }

        private void wizard_Initialized(object sender, EventArgs e)
        {
        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {
        }

        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            // Leaving during a running workflow is refused; otherwise Cancel goes to the report
            // page, which reads IsCanceled to word its message.
            if ((m_CurrentWF != null) && (m_CurrentWF.IsBusy == true))
            {
                ShowMessageBox(MsgBoxType.MsgBoxInfo, "System is busy...");
                return;
            }
            wizard.GoToPage(ReportPage);
        }

        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            wizard.GoToPage(InfoPage);
        }

        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {
            // Stage positions are read only when connected; otherwise the old values keep their
            // previous content.
            if (ScannerMgr.Instrument.IsConnected == true)
            {
                OldFStageFOVCenter = FStage.Position(FStageFOVCenterChannel);
                OldSStageFOVCenter = SStage.Position(SStageFOVCenterChannel);
            }
            rbFineStepMechanical.IsChecked = true;
            rbFineStepOptical.IsChecked = true;
        }

        private void ResetWizard()
        {
        }

        private void Step1Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
        }

        private void Step2Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            // Shows the captured centers only when one exists; otherwise it resets to "n/a" so the
            // page does not show stale values.
            NewSStageFOVCenterInfo = "n/a";
            NewFStageFOVCenterInfo = "n/a";
            if (HasNewFOVCenter == true)
            {
                NewSStageFOVCenterInfo = string.Format("{0:F3}", NewSStageFOVCenter);
                NewFStageFOVCenterInfo = string.Format("{0:F3}", NewFStageFOVCenter);
            }
            OnPropertyChanged("NewSStageFOVCenterInfo");
            OnPropertyChanged("NewFStageFOVCenterInfo");
            // A negative distance is the "not measured" marker, so any earlier text is replaced.
            if (CurFOVLaserDistance < 0)
            {
                FOVLaserDistanceInfo = "n/a";
                OnPropertyChanged("FOVLaserDistanceInfo");
            }
            // Back is forced on here, and the save button's state is refreshed because
            // HasNewFOVCenter may have changed while Step 1 was shown.
            Step2Page.BackButtonEnabled = true;
            OnPropertyChanged("CanSaveNewFOVCenter");
        }
        
        private void ReportPage_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
            txReportMsg.Text = string.Format("Optical axis alignment {0}.",
                    ((IsCanceled) ? "canceled" : "completed"));
        }

        private void OnApplyResultsClick(object sender, RoutedEventArgs e)
        {
        }

        private void OnSaveResultsClick(object sender, RoutedEventArgs e)
        {
            // A failed save is reported and logged instead of thrown; HasNewFOVCenter then stays
            // true, so saving can be retried.
            try
            {
                UpdateFlashFile();
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Save results to flash failed.\r\n\r\n{0}", ex.Message));
                Logger.Instance.LogException(ex.Message);
            }
        }

        private void OnToCurFOVCenterPosClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                m_CurrentWF = RunWfTask("MoveToCurFOVCenterPos", DoMoveToCurFOVCenterPosWF, OnMoveToCurFOVCenterPosWFExit);
                // The page is marked busy only after RunWfTask returns. If starting throws, the
                // page stays idle and only an error box is shown.
                IsPageIdle = false;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to initialize: {0}", ex.Message));
            }
        }

        private void OnUpdateFOVCenterPosClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                m_CurrentWF = RunWfTask("UpdateFOVCenterPos", DoUpdateFOVCenterPosWF, OnUpdateFOVCenterPosWFExit);
                IsPageIdle = false;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to start: {0}", ex.Message));
            }
        }

        private void OnMeasureLaserCenterPosClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The old text is cleared; the new value is published by
                // OnMeasureLaserCenterPosFinished, which raises the change notification.
                FOVLaserDistanceInfo = "n/a";
                m_CurrentWF = RunWfTask("MeasureLaserCenterPos", DoMeasureLaserCenterPosWF, OnMeasureLaserCenterPosWFExit);
                IsPageIdle = false;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to start: {0}", ex.Message));
            }
        }

        protected WorkflowResult.ResultCodes MoveToCurFOVCenterPos()
        {
            List<SS> newLockList = new List<SS>();
            newLockList.Add(FStage.GetID());
            newLockList.Add(SStage.GetID());
            // If the lock fails, the method returns before the try, so nothing is unlocked; once
            // the lock is taken, the finally block always releases it.
            if (ScannerMgr.Instrument.LockSubsys(newLockList, "MoveToCurFOVCenterPos") == false)
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rtnCode = WorkflowResult.ResultCodes.Success;
            try
            {
                // A stage not homed yet (uninitialized) is homed before Hold and Move. The slow stage is
                // positioned completely before the fast stage starts.
                if (SStage.Mode == Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage.Modes.ModeUninitialized)
                {
                    SStage.Home();
                }

                SStage.Hold();
                // Moves to the stored FOV center, read back from the same channel that
                // UpdateFOVCenterPos writes.
                double newPos = SStage.Position(SStageFOVCenterChannel);
                SStage.Move(newPos);

                if (FStage.Mode == Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage.Modes.ModeUninitialized)
                {
                    FStage.Home();
                }

                FStage.Hold();
                newPos = FStage.Position(FStageFOVCenterChannel);
                FStage.Move(newPos);
            }
            catch
            {
                rtnCode = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            finally
            {
                ScannerMgr.Instrument.UnlockSubsys(newLockList, "MoveToCurFOVCenterPos");
            }
            return rtnCode;
        }

        /// <summary>
        /// Captures the stages' current positions as the new FOV center, both in the stage channels
        /// and in millimetres for display. Example: a fast-stage position of 0.0123456 m is stored
        /// as 12.3456 mm and shown as "12.346".
        /// </summary>
        protected WorkflowResult.ResultCodes UpdateFOVCenterPos()
        {
            List<SS> newLockList = new List<SS>();
            newLockList.Add(FStage.GetID());
            newLockList.Add(ScannerMgr.Instrument.RedLaser.GetID());
            if (ScannerMgr.Instrument.LockSubsys(newLockList , "UpdateFOVCenterPos") == false)
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rtnCode = WorkflowResult.ResultCodes.Success;
            try
            {
                double newPosFS = FStage.CurrentPosition;
                double newPosSS = SStage.CurrentPosition;
                FStage.SetPosition(FStageFOVCenterChannel, newPosFS);
                SStage.SetPosition(SStageFOVCenterChannel, newPosSS);
                NewSStageFOVCenter = newPosSS * 1000.0;     // meter to mm
                NewFStageFOVCenter = newPosFS * 1000.0;     // meter to mm
                // Enables saving; the UI learns of it when the finish handler sets IsPageIdle and
                // so raises CanSaveNewFOVCenter.
                HasNewFOVCenter = true;
            }
            catch
            {
                rtnCode = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            finally
            {
                ScannerMgr.Instrument.UnlockSubsys(newLockList, "UpdateFOVCenterPos");
            }
            return rtnCode;
        }

        /// <summary>
        /// Computes the straight-line distance in metres between the stored FOV center and the
        /// current position of the two stages, treated as perpendicular axes; the result feeds
        /// OnMeasureLaserCenterPosFinished.
        /// </summary>
        protected WorkflowResult.ResultCodes MeasureLaserCenterPos()
        {
            List<SS> newLockList = new List<SS>();
            newLockList.Add(FStage.GetID());
            newLockList.Add(ScannerMgr.Instrument.RedLaser.GetID());
            if (ScannerMgr.Instrument.LockSubsys(newLockList, "MeasureLaserCenterPos") == false)
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rtnCode = WorkflowResult.ResultCodes.Success;
            try
            {
                double curPosFS = FStage.CurrentPosition;
                double curPosSS = SStage.CurrentPosition;
                double laPosFS = FStage.Position(FStageFOVCenterChannel);
                double laPosSS = SStage.Position(SStageFOVCenterChannel);
                double diffFS = laPosFS - curPosFS;
                double diffSS = laPosSS - curPosSS;
                CurFOVLaserDistance = Math.Sqrt(diffFS * diffFS + diffSS * diffSS);
            }
            catch
            {
                rtnCode = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            finally
            {
                ScannerMgr.Instrument.UnlockSubsys(newLockList, "MeasureLaserCenterPos");
            }
            return rtnCode;
        }

        protected WorkflowResult.ResultCodes MoveStage(MotionStage stage, double moveDistance)
        {
            // Uses the stage's own lock rather than LockSubsys; when locking fails the move is
            // skipped and no release is attempted.
            if (stage.SetLock() == false)
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes rtnCode = WorkflowResult.ResultCodes.Success;
            try
            {
                // The move is relative, so each arrow press shifts the stage by one signed step
                // from wherever it stands.
                stage.MoveRelative(moveDistance);
            }
            catch
            {
                rtnCode = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            finally
            {
                stage.ReleaseLock();
            }
            return rtnCode;
        }

        private void wizard_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Arrow keys act only on the two step pages, and keys are handled on release.
            if (!((CurrentPage == Step1Page) || (CurrentPage == Step2Page)))
            {
                return;
            }

            int direction = 1;
            CurrentMoveStage = null;
            switch (e.Key)
            {
                // Left and Right move the slow stage in the positive and negative direction; Up
                // and Down do the same for the fast stage. Any other key returns without marking
                // the event handled.
                case Key.Left:
                    CurrentMoveStage = SStage;
                    break;
                case Key.Right:
                    CurrentMoveStage = SStage;
                    direction = -1;
                    break;
                case Key.Up:
                    CurrentMoveStage = FStage;
                    break;
                case Key.Down:
                    CurrentMoveStage = FStage;
                    direction = -1;
                    break;
                default:
                    return;
            }

            // Step 1 uses the mechanical step and Step 2 the optical step; for example, Right on
            // Step 2 with coarse selected gives 0.0001 × -1 = -0.0001 m on the slow stage.
            if (CurrentPage == Step1Page)
            {
                CurrentMoveDistance = MoveStepMechanical * direction;
            }
            else
            {
                CurrentMoveDistance = MoveStepOptical * direction;
            }

            // A press during a running workflow starts nothing, but the key is still marked
            // handled below, so it does not reach other controls.
            if ((m_CurrentWF == null)
                || (m_CurrentWF.IsBusy == false))
            {
                try
                {
                    m_CurrentWF = RunWfTask("MoveStage", DoMoveStageWF, OnMoveStageWFExit);
                    IsPageIdle = false;
                }
                catch (Exception ex)
                {
                    ShowMessageBox(MsgBoxType.MsgBoxErr, 
                        string.Format("Failed to move {0}: {1}", CurrentMoveStage.GetBriefDisplayName(), ex.Message));
                }
            }

            // Marking the arrow key handled keeps it from also moving focus or selection in the
            // wizard.
            e.Handled = true;
        }
    }
}
