/*
 * Diagnostics panel for the instrument's auto-focus stage. The constructor takes the stage from
 * the scanner manager and builds a parameter sub-control for it, and the XAML's grid events place
 * that sub-control in the layout. Home and the absolute move report completion through the
 * base-class finished overrides. Focus and find-focus each run a worker method as a workflow task
 * whose exit callback is queued onto the UI dispatcher. Each of these buttons is disabled when
 * clicked and enabled again at once if the work fails to start, or later when its finished
 * callback runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;


namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for auto-focus stage test user control.
    /// </summary>
    public partial class DiagAFStageCtrl : DiagMotionStageCtrlBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="scannerMgr"></param>
        public DiagAFStageCtrl(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            // Stage must be set before the params control is built, because that control is given
            // Stage. The params control must exist before InitializeComponent, since
            // ParamsUIGrid_Initialized runs while the XAML loads and adds it; otherwise the grid
            // stays empty.
            Stage = scannerMgr.Instrument.AutoFocus;
            m_ParamsUICtrl = new MotionStageParamsCtrl(Stage, false);
            ScannerMgr = scannerMgr;
            Instr = scannerMgr.Instrument;
            InitializeComponent();

            // The VF, AF and C label and text-box pairs of the shared params control are hidden
            // for this stage; the controls still exist and keep their layout space.
            m_ParamsUICtrl.lblVF.Visibility = Visibility.Hidden;
            m_ParamsUICtrl.txVF.Visibility = Visibility.Hidden;

            m_ParamsUICtrl.lblAF.Visibility = Visibility.Hidden;
            m_ParamsUICtrl.txAF.Visibility = Visibility.Hidden;

            m_ParamsUICtrl.lblC.Visibility = Visibility.Hidden;
            m_ParamsUICtrl.txC.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Bind the params and motion UI items to sub-system motion params.
        /// </summary>
        protected override void BindUIParamItems()
        {
            // The base bindings are applied first; the two move-target boxes then bind to this
            // control's MoveTargetAbs and MoveTargetRel properties, with the control itself as the
            // binding source.
            base.BindUIParamItems();

            Binding bindTargetAbs = new Binding("MoveTargetAbs");
            bindTargetAbs.Source = this;
            txMoveTargetAbs.SetBinding(TextBox.TextProperty, bindTargetAbs);

            Binding bindTargetRel = new Binding("MoveTargetRel");
            bindTargetRel.Source = this;
            txMoveTargetRel.SetBinding(TextBox.TextProperty, bindTargetRel);
        }

        //*******************************************
        // UI event handlers
        //*******************************************

        private void Grid_Initialized(object sender, EventArgs e)
        {
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            OnUICtrlLoaded();
        }

        private void ParamsUIGrid_Initialized(object sender, EventArgs e)
        {
            // Clearing first leaves the grid holding only the params control, whatever the XAML
            // put there.
            ParamsUIGrid.Children.Clear();
            if (m_ParamsUICtrl != null)
            {
                ParamsUIGrid.Children.Add(m_ParamsUICtrl);
            }
        }

        private void ParamsUIGrid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while homing; if OnHomeClicked returns false it is enabled again here,
            // otherwise OnHomeFinished enables it.
            btHome.IsEnabled = false;

            if (!OnHomeClicked())
            {
                btHome.IsEnabled = true;
            }
        }

        protected override void OnHomeFinished()
        {
            btHome.IsEnabled = true;
        }

        protected void Hold_Click(object sender, RoutedEventArgs e)
        {
            OnHoldClicked();
        }

        private void OpenLoop_Click(object sender, RoutedEventArgs e)
        {
            OnOpenLoopClicked();
        }

        private void Focus_Click(object sender, RoutedEventArgs e)
        {
            btFocus.IsEnabled = false;

            if (!OnFocusClicked())
            {
                btFocus.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns true only when RunWfTask returns without throwing; on an exception the user sees
        /// an error box and false lets Focus_Click enable the button again.
        /// </summary>
        private bool OnFocusClicked()
        {
            bool started = false;

            try
            {
                RunWfTask(Stage.GetBriefDisplayName() + ".Focus"
                    , DoFocus
                    , OnFocusTaskWFExit);
                started = true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Find-focus failed.\r\n\r\n{0}", ex.Message));
            }

            return started;
        }

        /// <summary>
        /// Workflow worker: if the stage lock cannot be taken it returns the lock-failure code
        /// without touching the stage.
        /// </summary>
        protected WorkflowResult.ResultCodes DoFocus()
        {
            if (!Stage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes result = WorkflowResult.ResultCodes.Success;

            try
            {
                // The cast holds because the constructor sets Stage to the instrument's AutoFocus
                // object.
                AutoFocusClass af = (AutoFocusClass)Stage;
                af.Focus();
            }
            catch
            {
                result = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            finally
            {
                // The finally block releases the lock on success and when Focus throws, so a
                // failed focus does not leave the stage locked.
                Stage.ReleaseLock();
            }

            return result;
        }

        protected void OnFocusTaskWFExit(UITaskWorkflow wf)
        {
            // BeginInvoke queues OnFocusFinished on the application dispatcher and returns at
            // once, so the button is changed on the UI thread whichever thread calls this exit
            // handler.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                       new NoArgDelegate(OnFocusFinished));
        }


        protected void OnFocusFinished()
        {
            btFocus.IsEnabled = true;
        }

        private void Uninit_Click(object sender, RoutedEventArgs e)
        {
            OnUnInitClicked();
        }

        private void MoveAbs_Click(object sender, RoutedEventArgs e)
        {
            btMoveAbs.IsEnabled = false;

            if (!OnMoveAbsClicked())
            {
                btMoveAbs.IsEnabled = true;
            }
        }

        protected override void OnMoveAbsFinished()
        {
            btMoveAbs.IsEnabled = true;
        }

        private void MoveRelInc_Click(object sender, RoutedEventArgs e)
        {
            OnMoveRelIncClicked();
        }

        private void MoveRelDec_Click(object sender, RoutedEventArgs e)
        {
            OnMoveRelDecClicked();
        }

        private void FindFocus_Click(object sender, RoutedEventArgs e)
        {
            btFindFocus.IsEnabled = false;

            if (!OnFindFocusClicked())
            {
                btFindFocus.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same start pattern as OnFocusClicked: true only if RunWfTask did not throw, otherwise an
        /// error box is shown and false is returned.
        /// </summary>
        private bool OnFindFocusClicked()
        {
            bool started = false;

            try
            {
                RunWfTask(Stage.GetBriefDisplayName() + ".Focus"
                    , DoFindFocus
                    , OnFindFocusTaskWFExit);
                started = true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Find-focus failed.\r\n\r\n{0}", ex.Message));
            }

            return started;
        }

        /// <summary>
        /// Unlike DoFocus, this worker takes no stage lock and works through the instrument object
        /// rather than the stage. Any exception from GoToFocusCurrentLocation propagates, so
        /// Success is the only value it returns.
        /// </summary>
        protected WorkflowResult.ResultCodes DoFindFocus()
        {
            WorkflowResult.ResultCodes result = WorkflowResult.ResultCodes.Success;

            try
            {
                Instr.GoToFocusCurrentLocation(10000u);
            }
            catch
            {
                result = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }

            return result;
        }

        protected void OnFindFocusTaskWFExit(UITaskWorkflow wf)
        {
            // Queued on the dispatcher for the same reason as OnFocusTaskWFExit; it re-enables
            // btFindFocus rather than btFocus.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                       new NoArgDelegate(OnFindFocusFinished));
        }


        protected void OnFindFocusFinished()
        {
            btFindFocus.IsEnabled = true;
        }
    }
}
