using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for PSDAlignmentCtrl.xaml
    /// </summary>
    public partial class PSDAlignmentCtrl : CalibWizardBase
    {
        private UITaskWorkflow m_CurrentWF;

        protected MotionStage Stage { get; private set;}
        protected double StagePos { get; private set;}

        public bool IsTaskInitialized
        {
            get
            {
                if (!ScannerMgr.Instrument.IsConnected)
                    return false;

                if (SubSysLib.FastStageSS.Modes.Uninitialized == ScannerMgr.Instrument.FastStage.Mode)
                    return false;

                if (SubSysLib.SlowStageSS.Modes.Uninitialized == ScannerMgr.Instrument.SlowStage.Mode)
                    return false;

                // Ready only when both stages have left Uninitialized and the slow stage sits at
                // its zero position. The position is scaled by 1000 and compared with 1.0, so an
                // absolute position of 0.0009 passes while 0.001 does not.
                return (Math.Abs(ScannerMgr.Instrument.SlowStage.CurrentPosition) * 1000.0) < 1.0;
            }
        }

        string m_PSDValueSFork;
        public string PSDValueSmallFork
        {
            get
            {
                return m_PSDValueSFork;
            }
            protected set
            {
                m_PSDValueSFork = value;
                OnPropertyChanged("PSDValueSmallFork");
            }
        }

        string m_PSDValueLFork;
        public string PSDValueLargeFork
        {
            get
            {
                return m_PSDValueLFork;
            }
            protected set
            {
                m_PSDValueLFork = value;
                OnPropertyChanged("PSDValueLargeFork");
            }
        }

        public string PSDValueMessage
        {
            get;
            protected set;
        }

        bool m_IsInAlignment = false;
        public bool IsInAlignment
        {
            get
            {
                return m_IsInAlignment;
            }
            protected set
            {
                m_IsInAlignment = value;
                OnPropertyChanged("IsInAlignment");
                OnPropertyChanged("CanStartAlignment");
            }
        }

        public bool CanStartAlignment
        {
            get
            {
                return IsTaskInitialized && !IsInAlignment;
            }
        }

        public PSDAlignmentCtrl(ScannerMgrClass scannerMgr) : base(scannerMgr)
        {
            m_IsInAlignment = false;
            PSDValueMessage = "";

            InitializeComponent();
            WizardCtrl = wizard;
            EnablePageButtons(InfoPage, true);
        }

        protected void wizard_SelectedPageChanged(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            EnablePageButtons(e.NewSelectedPage, true);

            // The 200 ms refresh runs only while Step1Page is shown. Leaving that page stops it,
            // so the instrument is not polled in the background.
            if (e.NewSelectedPage == Step1Page)
            {
                if (!m_StatusUpdateTimer.IsEnabled)
                {
                    m_StatusUpdateTimer.Start();
                }
            }
            else
            {
                m_StatusUpdateTimer.Stop();
            }
        }

        protected Workflow.WorkflowResult.ResultCodes DoPSDAlignInitWF()
        {
            // Any exception is passed on to the workflow runner after the status is set. As a
            // result, ExecutionError is never actually returned from this path.
            Workflow.WorkflowResult.ResultCodes wfStatus = Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                wfStatus = InitPSDAlignment();
            }
            catch
            {
                wfStatus = Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            return wfStatus;
        }

        protected void OnPSDAlignInitWFExit(UITaskWorkflow wf)
        {
            // Workflow exit callbacks may arrive off the UI thread. Button state is therefore
            // changed through the application dispatcher and not directly.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (NoArgDelegate)OnPSDAlignInitFinished);
        }

        protected void OnPSDAlignInitFinished()
        {
            Step1Page.BackButtonEnabled = true;
            Step1Page.NextButtonEnabled = true;
            Step1Page.CancelButtonEnabled = true;
        }


        protected Workflow.WorkflowResult.ResultCodes DoHomingWF()
        {
            Workflow.WorkflowResult.ResultCodes wfStatus = Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                wfStatus = DoStageHoming((MotionStage)Stage);
            }
            catch
            {
                wfStatus = Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            return wfStatus;
        }

        protected Workflow.WorkflowResult.ResultCodes DoPositionWF()
        {
            Workflow.WorkflowResult.ResultCodes wfStatus = Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                wfStatus = DoStagePositioning((MotionStage)Stage, StagePos);
            }
            catch
            {
                wfStatus = Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            return wfStatus;
        }

        protected Workflow.WorkflowResult.ResultCodes DoStageHoming(MotionStage stage)
        {
            List<SS> subSysToLock = new List<SS>();
            subSysToLock.Add(((SubSystem)stage).GetID());

            if (!ScannerMgr.Instrument.LockSubsys(subSysToLock, "Homing " + ((SubSystem)stage).GetID().ToString() + " stage", 0))
            {
                return Workflow.WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            Workflow.WorkflowResult.ResultCodes wfStatus = Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                // Uninitialize is called first, so Home runs as a fresh datum even on a stage that
                // is already initialized. Hold then keeps the stage at its homed position.
                stage.Uninitialize();
                stage.Home();
                stage.Hold();
            }
            catch
            {
                wfStatus = Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                ScannerMgr.Instrument.UnlockSubsys(subSysToLock, "Homing");
            }
            return wfStatus;
        }

        protected Workflow.WorkflowResult.ResultCodes DoStagePositioning(MotionStage stage, double pos)
        {
            List<SS> subSysToLock = new List<SS>();
            subSysToLock.Add(((SubSystem)stage).GetID());

            // The lock reason says "Homing" even though this method moves the stage, and the
            // unlock reason is "InitPSDAlignment". Use these strings as they stand when matching
            // lock-log entries.
            if (!ScannerMgr.Instrument.LockSubsys(subSysToLock, "Homing " + ((SubSystem)stage).GetID().ToString() + " stage", 0))
            {
                return Workflow.WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            Workflow.WorkflowResult.ResultCodes wfStatus = Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                stage.Move(pos);
            }
            catch
            {
                wfStatus = Workflow.WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                ScannerMgr.Instrument.UnlockSubsys(subSysToLock, "InitPSDAlignment");
            }
            return wfStatus;
        }

        protected void OnSetLaserPowerWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (NoArgDelegate)OnSetLaserPowerFinished);
        }

        protected void OnSetLaserPowerFinished()
        {
            if (!m_StatusUpdateTimer.IsEnabled)
            {
                m_StatusUpdateTimer.Start();
            }

            CurrentPage.BackButtonEnabled = false;
            CurrentPage.NextButtonEnabled = true;
            CurrentPage.CancelButtonEnabled = true;
        }

        protected Workflow.WorkflowResult.ResultCodes DoPSDAlignStopWF()
        {
            return Workflow.WorkflowResult.ResultCodes.Success;
        }

        protected void OnPSDAlignStopWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (NoArgDelegate)OnPSDAlignStopFinished);
        }

        protected void OnPSDAlignStopFinished()
        {
            m_StatusUpdateTimer.Stop();

            if (CurrentPage == ReportPage)
            {
                ReportPage.FinishButtonEnabled = true;
            }
            else
            {
                CurrentPage.BackButtonEnabled = true;
                CurrentPage.NextButtonEnabled = true;
            }

            // The flag is cleared last, after the buttons are restored. On the report page only
            // Finish is re-enabled, because the wizard is ending.
            IsInAlignment = false;
        }

        #region StatusUpdate
        // A timer that refreshes the PSD values on each tick.
        DispatcherTimer m_StatusUpdateTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);

        private void StatusScheduledUpdate()
        {
            // When the instrument is disconnected, the two values are shown as "n/a" and the rest
            // of the update is skipped. The colours and the message keep whatever they held after
            // the last connected tick.
            if (!ScannerMgr.Instrument.IsConnected)
            {
                PSDValueSmallFork = "n/a";
                PSDValueLargeFork = "n/a";
                return;
            }

            txbPSDValueSFork.Foreground = Brushes.Black;
            // The raw position is shown with three decimals, so -0.0474 displays as "-0.047". It
            // turns red once its magnitude reaches 0.05, which means both +0.05 and -0.05 are
            // flagged.
            PSDValueSmallFork = String.Format("{0:F3}", ScannerMgr.Instrument.AutoFocus.PSDRawPosition);
            if (Math.Abs(ScannerMgr.Instrument.AutoFocus.PSDRawPosition) >= 0.05)
            {
                txbPSDValueSFork.Foreground = Brushes.Red;
            }

            txbPSDValueLFork.Foreground = Brushes.Black;
            PSDValueLargeFork = String.Format("{0:F3}", ScannerMgr.Instrument.AutoFocus.PSDValueAPlusB);
            // A sum of 0.5 or less is flagged red as too little signal. The saturation check below
            // is separate, so a single reading can be red or carry the message, but never both.
            if (ScannerMgr.Instrument.AutoFocus.PSDValueAPlusB <= 0.5)
            {
                txbPSDValueLFork.Foreground = Brushes.Red;
            }

            String StrPSDValueMessage = "";
            // Readings above 3.99 count as saturated, so 3.99 itself gives no message. The message
            // is cleared again on the first tick whose reading drops back to 3.99 or below.
            if (ScannerMgr.Instrument.AutoFocus.PSDValueAPlusB > 3.99)
            {
                StrPSDValueMessage = "warning: signal saturation.";
            }
            // PSDValueMessage is an auto-property that raises no notification of its own. Change
            // is therefore signalled here, and only when the text actually differs, so the binding
            // is not refreshed five times a second with the same string.
            if (PSDValueMessage != StrPSDValueMessage)
            {
                PSDValueMessage = StrPSDValueMessage;
                OnPropertyChanged("PSDValueMessage");
            }

        }
        #endregion

        private void InfoPage_Initialized(object sender, EventArgs e)
        {
        }

        private void Step1Page_Initialized(object sender, EventArgs e)
        {
            //Set up update status timer
            Binding bind = new Binding("PSDValueSmallFork");
            bind.Source = this;
            bind.Mode = BindingMode.OneWay;
            txbPSDValueSFork.SetBinding(TextBlock.TextProperty, bind);

            bind = new Binding("PSDValueLargeFork");
            bind.Source = this;
            bind.Mode = BindingMode.OneWay;
            txbPSDValueLFork.SetBinding(TextBlock.TextProperty, bind);

            bind = new Binding("PSDValueMessage");
            bind.Source = this;
            bind.Mode = BindingMode.OneWay;
            txbPSDValueMessage.SetBinding(TextBlock.TextProperty, bind);


            m_StatusUpdateTimer.Tick += new EventHandler((c, d) => { this.StatusScheduledUpdate(); });
            m_StatusUpdateTimer.Interval = TimeSpan.FromMilliseconds(200);
        }

        private void wizard_Initialized(object sender, EventArgs e)
        {

        }

        private void ReportPage_Initialized(object sender, EventArgs e)
        {
        }

        private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
            // Cancel is refused while any workflow is still running. This keeps a stop from being
            // started on top of a move or homing that is holding a subsystem lock.
            if (null != m_CurrentWF && m_CurrentWF.IsBusy)
            {
                ShowMessageBox(MsgBoxType.MsgBoxInfo, "System is busy...");
                return;
            }

            if (IsInAlignment)
            {
                //stop PSD aligment;
                try
                {
                    CurrentPage.BackButtonEnabled = false;
                    CurrentPage.NextButtonEnabled = false;

                    // Both Back and Next stay disabled until OnPSDAlignStopFinished re-enables
                    // them on the dispatcher thread. The page switch below runs immediately and
                    // does not wait for the stop to finish.
                    m_CurrentWF = RunWfTask("PSDAlignmentStop", DoPSDAlignStopWF, OnPSDAlignStopWFExit);
                }
                catch (System.Exception err)
                {
                    ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to stop: {0}", err.Message));
                    return;
                }
            }

            // The report page is reached even when no alignment was running. Only a failure to
            // start the stop workflow keeps the wizard on its current page.
            wizard.GoToPage(ReportPage);
        }

        private void wizard_Finish(object sender, RoutedEventArgs e)
        {
            wizard.GoToPage(InfoPage);
        }

        private void wizard_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void ResetWizard()
        {
        }

        private void InfoPage_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
        }

        private void Step1Page_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            QuaneniaSoftware.Windows.Controls.Wizard.WizardPageSelectionFlags flags = e.SelectionFlags;

            // CanStartAlignment depends on instrument state that raises no notification here. It
            // is re-announced whenever the page is entered, so its bindings re-read the current
            // stage state.
            OnPropertyChanged("CanStartAlignment");

            Step1Page.BackButtonEnabled = true;
        }

        private void ReportPage_Selected(object sender, QuaneniaSoftware.Windows.Controls.Wizard.WizardSelectedPageChangeEventArgs e)
        {
            // The report text depends only on IsCanceled, which is held by the base class. Nothing
            // in this class sets it.
            txReportMsg.Text = String.Format("PSD alignment {0}.", IsCanceled ? "canceled" : "completed");

            if (IsInAlignment)
            {
                if (null != m_CurrentWF && m_CurrentWF.IsBusy)
                {
                    // This loop only runs when the workflow is busy, but its condition waits for
                    // not-busy, so it exits at once without sleeping. Sleeping here would block
                    // the UI thread, including the dispatcher callbacks that workflows post back.
                    while (null != m_CurrentWF && !m_CurrentWF.IsBusy)
                    {
                        Thread.Sleep(100);
                    }
                }
                else
                {
                    CurrentPage.FinishButtonEnabled = false;
                    //stop PSD aligment;
                    try
                    {
                        CurrentPage.FinishButtonEnabled = false;
                        m_CurrentWF = RunWfTask("PSDAlignmentStop", DoPSDAlignStopWF, OnPSDAlignStopWFExit);
                    }
                    catch (System.Exception err)
                    {
                        ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to stop: {0}", err.Message));
                    }
                }
            }
        }

        private void OnApplyResultsClick(object sender, RoutedEventArgs e)
        {
        }
        private void OnSaveResultsClick(object sender, RoutedEventArgs e)
        {
        }

        private void OnInitClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                Step1Page.BackButtonEnabled = false;
                Step1Page.NextButtonEnabled = false;
                Step1Page.CancelButtonEnabled = false;

                m_CurrentWF = RunWfTask("PSDAlignmentInit", DoPSDAlignInitWF, OnPSDAlignInitWFExit);
            }
            catch (System.Exception err)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to initialize: {0}", err.Message));
            }
        }

        private void OnHomeSSClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                CurrentPage.BackButtonEnabled = false;
                CurrentPage.NextButtonEnabled = false;
                CurrentPage.CancelButtonEnabled = false;

                // Stage and StagePos are read later by the workflow. They must be set before
                // RunWfTask starts it.
                Stage = ScannerMgr.Instrument.SlowStage;
                m_CurrentWF = RunWfTask("Homing Slow Stage", DoHomingWF, OnMotiontWFExit);
            }
            catch (System.Exception err)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to start: {0}", err.Message));
            }
        }

        private void OnHomeFSClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                CurrentPage.BackButtonEnabled = false;
                CurrentPage.NextButtonEnabled = false;
                CurrentPage.CancelButtonEnabled = false;

                Stage = ScannerMgr.Instrument.FastStage;
                m_CurrentWF = RunWfTask("Homing Fast Stage", DoHomingWF, OnMotiontWFExit);
            }
            catch (System.Exception err)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to start: {0}", err.Message));
            }
        }

        private void OnPosSSClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                CurrentPage.BackButtonEnabled = false;
                CurrentPage.NextButtonEnabled = false;
                CurrentPage.CancelButtonEnabled = false;

                Stage = ScannerMgr.Instrument.SlowStage;
                // Zero for the slow stage is the position that IsTaskInitialized requires. Homing
                // alone does not satisfy it until the stage is moved here.
                StagePos = 0.0;
                m_CurrentWF = RunWfTask("Positioning Slow Stage", DoPositionWF, OnMotiontWFExit);
            }
            catch (System.Exception err)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to start: {0}", err.Message));
            }
        }

        private void OnPosFSClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                CurrentPage.BackButtonEnabled = false;
                CurrentPage.NextButtonEnabled = false;
                CurrentPage.CancelButtonEnabled = false;

                Stage = ScannerMgr.Instrument.FastStage;
                StagePos = 0.025;
                m_CurrentWF = RunWfTask("Positioning fast Stage", DoPositionWF, OnMotiontWFExit);
            }
            catch (System.Exception err)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to start: {0}", err.Message));
            }
        }

        protected void OnMotiontWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (NoArgDelegate)OnMotionFinished);
        }

        protected void OnMotionFinished()
        {
            CurrentPage.BackButtonEnabled = true;
            CurrentPage.NextButtonEnabled = true;
            CurrentPage.CancelButtonEnabled = true;
        }

        private void OnPSDAlignStartClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                CurrentPage.BackButtonEnabled = false;
                CurrentPage.NextButtonEnabled = false;
                CurrentPage.CancelButtonEnabled = false;

                // Starting alignment only sets the flag; nothing is sent to the instrument here.
                // Setting it also refreshes CanStartAlignment, because that property depends on
                // IsInAlignment.
                IsInAlignment = true;
            }
            catch (System.Exception err)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to start: {0}", err.Message));
            }
        }

        private void OnPSDAlignDoneClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                Step1Page.BackButtonEnabled = false;
                Step1Page.NextButtonEnabled = false;

                m_CurrentWF = RunWfTask("PSDAlignmentStop", DoPSDAlignStopWF, OnPSDAlignStopWFExit);
            }
            catch (System.Exception err)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to stop: {0}", err.Message));
            }
        }

        protected Workflow.WorkflowResult.ResultCodes InitPSDAlignment()
        {
            // lock relevant subsystems to initialize PSD alignment mode
            List<SS> subSysToLock = new List<SS>();
            subSysToLock.Add(ScannerMgr.Instrument.FastStage.GetID());
            subSysToLock.Add(ScannerMgr.Instrument.SlowStage.GetID());

            if (!ScannerMgr.Instrument.LockSubsys(subSysToLock, "InitPSDAlignment", 0))
            {
                return Workflow.WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            try
            {
                // datum the slow stage and move it to position 0
                if (ScannerMgr.Instrument.SlowStage.Mode == SubSysLib.SlowStageSS.Modes.Uninitialized)
                    ScannerMgr.Instrument.SlowStage.Home();

                ScannerMgr.Instrument.SlowStage.Hold();
                ScannerMgr.Instrument.SlowStage.Move(0);

                // datum the fast stage and switch it to open loop.
                if (ScannerMgr.Instrument.FastStage.Mode == SubSysLib.FastStageSS.Modes.Uninitialized)
                    ScannerMgr.Instrument.FastStage.Home();

                // The fast stage is left in open loop for the alignment. Any later homing through
                // DoHomingWF uninitializes and re-homes it.
                ScannerMgr.Instrument.FastStage.OpenLoop();

            }
            catch
            {
                throw;
            }
            finally
            {
                ScannerMgr.Instrument.UnlockSubsys(subSysToLock, "InitPSDAlignment");
            }

            return Workflow.WorkflowResult.ResultCodes.Success;
        }


        private void CalibWizardBase_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
