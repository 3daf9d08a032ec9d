/*
 * Moves the fast and slow stages by hand to set the camera's field-of-view center. Buttons and
 * arrow keys send home, hold, open-loop, jog and move-to-center commands. Up/down act on the fast
 * stage and left/right on the slow stage. Each click claims the shared Stage property and starts a
 * workflow task. The task's Do method locks the stage, runs the command, releases the lock and
 * clears Stage, so the screen accepts the next command. The current positions can be stored as the
 * FOVCenter positions and saved to the instrument configuration, either by the Save button or by
 * the wizard's finish prompt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SysLocal = Agilent.MicroArrayScanner.SystemLib;
using SSLocal = Agilent.MicroArrayScanner.SubSysLib;
using System.Windows.Threading;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Motor = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib
{
    public partial class CameraPositionCtrl : CalibWizardBase
    {
        /// <summary>
        /// Set by the step radio buttons: 5E-6 for fine and 100E-6 for coarse. It is multiplied by
        /// Direction in DoMoveRel.
        /// </summary>
        private double JogStepSize { get; set; }
        /// <summary>
        /// Either +1 or -1. A jog handler sets it before starting the task that reads it.
        /// </summary>
        private int Direction { get; set; }
        /// <summary>
        /// Holds the stage claimed by the current command. It is non-null from the click until the
        /// Do method clears it, or the task fails to start. Every click handler returns early while
        /// it is set, so only one stage command runs at a time.
        /// </summary>
        public SSLocal.MotionStage Stage { get; protected set; }

        /// <summary>
        /// Each flag reverses the sign of one jog axis. FlipVertical reverses up/down and
        /// FlipHorizontal reverses left/right. Both start false.
        /// </summary>
        public bool FlipVertical { get; set; }
        public bool FlipHorizontal { get; set; }

        /// <summary>
        /// The last FOVCenter values read or written for each stage, compared with the live
        /// positions in IsFlashModified. Both start at 0 and change only on a move-to-center click
        /// or in UpdateFlashFile, so until then the comparison is against 0.
        /// </summary>
        private double FSOpticalAxisPos { get; set; }
        private double SSOpticalAxisPos { get; set; }
        /// <summary>
        /// The target for whichever stage the last move-to-center click chose. The task reads it
        /// instead of reading the stage position again.
        /// </summary>
        private double StageOpticalAxisPos { get; set; }

        private SSLocal.FastStageClass FS = null;
        private SSLocal.SlowStageClass SS = null;

        /// <summary>
        /// Both stage references are read once here, so ScannerMgr.Instrument must already hold its
        /// stages when the screen is built.
        /// </summary>
        public CameraPositionCtrl(SysLocal.ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
            InitializeComponent();

            ScannerMgr = scannerMgr;
            Stage = null;
            
            FS = ScannerMgr.Instrument.FastStage;
            SS = ScannerMgr.Instrument.SlowStage;
            FlipVertical = FlipHorizontal = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
            // Selecting coarse and calling its handler directly sets JogStepSize before any jog
            // can run. The handler ignores its arguments, so null is passed.
            CoarseStep.IsChecked = true;
            CoarseStep_Click(this, null);
        }

        /// <summary>
        /// Every command handler follows one pattern. It drops the click while another command
        /// holds Stage, claims a stage, then starts the task. The claim happens on the click thread
        /// before the task runs, so a second click in between is ignored.
        /// </summary>
        private void btnFSHome_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;
            Stage = FS;
            OnHomeClicked();
        }

        private void btnFSHold_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;
            Stage = FS;
            OnHoldClicked();
        }

        private void btnFSOpen_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;
            Stage = FS;
            OnOpenLoopClicked();
        }

        private void btnSSHome_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;
            Stage = SS;
            OnHomeClicked();
        }

        private void btnSSHold_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;
            Stage = SS;
            OnHoldClicked();
        }

        private void btnSSOpen_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;
            Stage = SS;
            OnOpenLoopClicked();
        }

        private void FineStep_Click(object sender, RoutedEventArgs e)
        {
            JogStepSize = 5E-6;
        }

        private void CoarseStep_Click(object sender, RoutedEventArgs e)
        {
            JogStepSize = 100E-6;
        }

        private void btnSSRJog_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;

            //Jog Right
            Stage = SS;
            // Example with FlipHorizontal false: Right gives Direction -1, so a coarse jog moves
            // the slow stage by -100E-6, and Left moves it by +100E-6. Setting the flag swaps the
            // two.
            Direction = (FlipHorizontal) ? 1 : -1;

            OnMoveRelClicked();
        }

        private void btnSSLJog_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;

            //Jog Left
            Stage = SS;
            Direction = (FlipHorizontal) ? -1 : 1;

            OnMoveRelClicked();
        }

        private void btnFSUJog_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;

            //Jog Up
            Stage = FS;
            // Example with FlipVertical false: Up gives -1 and Down gives +1. Setting the flag
            // swaps them, as on the horizontal axis.
            Direction = (FlipVertical) ? 1 : -1; ;
            
            OnMoveRelClicked();
        }

        private void btnFSDJog_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;

            //Jog Down
            Stage = FS;
            Direction = (FlipVertical) ? -1 : 1;
            
            OnMoveRelClicked();
        }

        private void btnFSCamPos_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;

            //Move to current FS optical axis position
            Stage = FS;
            // The stored FOVCenter value is read at click time into both the per-stage field and
            // the move target. The task moves to that value even if the stored position changes
            // later.
            FSOpticalAxisPos = FS.Position((int)Motor.FastStage.Positions.FOVCenter);
            StageOpticalAxisPos = FSOpticalAxisPos;
            OnMoveToCurrentOpticalAxisClicked();
        }

        private void btnSSCamPos_Click(object sender, RoutedEventArgs e)
        {
            if (Stage != null)
                return;

            //Move to current SS optical axis position
            Stage = SS;
            SSOpticalAxisPos = SS.Position((int)Motor.SlowStage.Positions.FOVCenter);
            StageOpticalAxisPos = SSOpticalAxisPos;
            OnMoveToCurrentOpticalAxisClicked();
        }

        /// <summary>
        /// Saves without checking IsFlashModified, so every click writes the configuration. A
        /// failure is shown to the user but, unlike the wizard's finish path, is not logged.
        /// </summary>
        private void btnCamSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //Save position to flash
                UpdateFlashFile();
            }
            catch (Exception exc)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Failed to save position: {0}", exc.Message));
            }
        }

        protected override bool IsFlashModified()
        {
            // Uses exact floating-point inequality, so any difference from the last stored value
            // counts as modified.
            return ((FSOpticalAxisPos != FS.CurrentPosition) ||
                     (SSOpticalAxisPos != SS.CurrentPosition));
        }

        /// <summary>
        /// Order matters here. First the current positions are copied into the fields and stored as
        /// each stage's FOVCenter. Then both stages copy their parameters into the shared
        /// configuration object, and it is saved once. Afterwards IsFlashModified reports false
        /// until a stage moves.
        /// </summary>
        protected override void UpdateFlashFile()
        {
            //Update local variables
            FSOpticalAxisPos = FS.CurrentPosition;
            FS.SetPosition((int)Motor.FastStage.Positions.FOVCenter, FSOpticalAxisPos);
            SSOpticalAxisPos = SS.CurrentPosition;
            SS.SetPosition((int)Motor.SlowStage.Positions.FOVCenter, SSOpticalAxisPos);

            //Save values
            FS.UpdateServiceConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
            SS.UpdateServiceConfigParams(ScannerMgr.ConfigMgr.InstrumentConfig);
            ScannerMgr.ConfigMgr.SaveInstrumentConfig();
        }

        private void KeyUpEventHandler(object sender, KeyEventArgs e)
        {
            // Each key release of an arrow key sends one jog of JogStepSize. The Stage guard in
            // the jog handlers drops a key release while a command is still running.
            switch (e.Key)
            {
                case Key.Left:
                    //Jog Left
                    btnSSLJog_Click(this, null);
                    break;
                case Key.Right:
                    //Jog Right
                    btnSSRJog_Click(this, null);
                    break;
                case Key.Up:
                    //Jog Up
                    btnFSUJog_Click(this, null);
                    break;
                case Key.Down:
                    //Jog Down
                    btnFSDJog_Click(this, null);
                    break;
                default:
                    // Other keys return without setting Handled, so the event keeps routing to
                    // other handlers.
                    return;
            }
            e.Handled = true;
        }

        #region Workflow and Command
        /// <summary>
        /// Returns true once the task has been started, not when the move has finished. On a start
        /// failure, Stage is cleared so new clicks are accepted.
        /// </summary>
        protected bool OnMoveToCurrentOpticalAxisClicked()
        {
            bool retVal = false;
            
            try
            {
                RunWfTask("MoveToCurrentOpticalAxis",
                    new UITaskWorkflow.UITaskDelegate(DoMoveToCurrentOpticalAxis),
                    new UITaskWorkflow.WfExitCallbackEx(OnStageTaskWFExit));
                
                retVal = true;
            }
            catch (Exception e)
            {
                Stage = null;
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Move tocurrent optical axis failed.\r\n\r\n{0}", e.Message));
            }

            return retVal;
        }

        /// <summary>
        /// Runs as the workflow task. If the lock is refused, it clears Stage and returns, so the
        /// screen can accept new commands.
        /// </summary>
        protected WorkflowResult.ResultCodes DoMoveToCurrentOpticalAxis()
        {
            if (!Stage.SetLock())
            {
                Stage = null;
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;
            try
            {
                // If the move throws, the finally block still releases the lock and clears Stage,
                // and the exception then propagates to the workflow.
                Stage.Move(StageOpticalAxisPos);
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            finally
            {
                Stage.ReleaseLock();
                Stage = null;
            }
            return ret;
        }

        /// <summary>
        /// Jog tasks are started without an exit callback, unlike home and move-to-center. The task
        /// name is built from the stage's brief display name.
        /// </summary>
        protected void OnMoveRelClicked()
        {
            try
            {
                RunWfTask(
                    Stage.GetBriefDisplayName() + ".MoveRelDec",
                    new UITaskWorkflow.UITaskDelegate(DoMoveRel));
            }
            catch (Exception e)
            {
                Stage = null;
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Move relative failed.\r\n\r\n{0}", e.Message));
            }
        }

        protected WorkflowResult.ResultCodes DoMoveRel()
        {
            if (!Stage.SetLock())
            {
                Stage = null;
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;
            try
            {
                // Example: fine step with Direction -1 gives a relative move of -5E-6. Direction
                // and JogStepSize are read when the task runs, not when the click happens.
                double MoveDistance = Direction * JogStepSize;
                Stage.MoveRelative(MoveDistance);
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            finally
            {
                Stage.ReleaseLock();
                Stage = null;
            }
            return ret;
        }

        public void OnHomeClicked()
        {
            try
            {
                RunWfTask(Stage.GetBriefDisplayName() + ".Home", new UITaskWorkflow.UITaskDelegate(DoHome),
                    new UITaskWorkflow.WfExitCallbackEx(OnStageTaskWFExit));
            }
            catch (Exception e)
            {
                Stage = null;
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Home failed.\r\n\r\n{0}", e.Message));
            }
        }

        protected WorkflowResult.ResultCodes DoHome()
        {
            if (!Stage.SetLock())
            {
                Stage = null;
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;
            try
            {
                // Home and Hold run under a single lock, so no other locked command can run
                // between them.
                Stage.Home();
                Stage.Hold();
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            finally
            {
                Stage.ReleaseLock();
                Stage = null;
            }
            return ret;
        }

        protected void OnHoldClicked()
        {
            try
            {
                RunWfTask(Stage.GetBriefDisplayName() + ".Hold", new UITaskWorkflow.UITaskDelegate(DoHold));
            }
            catch (Exception e)
            {
                Stage = null;
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("Hold failed.\r\n\r\n{0}", e.Message));
            }
        }

        protected WorkflowResult.ResultCodes DoHold()
        {
            if (!Stage.SetLock())
            {
                Stage = null;
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;
            try
            {
                // Same lock, clear and rethrow pattern as the other Do methods. Stage is null
                // again after the task, whatever the outcome.
                Stage.Hold();
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            finally
            {
                Stage.ReleaseLock();
                Stage = null;
            }
            return ret;
        }

        protected void OnOpenLoopClicked()
        {
            try
            {
                RunWfTask(Stage.GetBriefDisplayName() + ".Openloop", new UITaskWorkflow.UITaskDelegate(DoOpenLoop));
            }
            catch (Exception e)
            {
                Stage = null;
                ShowMessageBox(MsgBoxType.MsgBoxErr, String.Format("OpenLoop failed.\r\n\r\n{0}", e.Message));
            }
        }

        protected WorkflowResult.ResultCodes DoOpenLoop()
        {
            if (!Stage.SetLock())
            {
                Stage = null;
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }
            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;
            try
            {
                // Open loop runs under the stage lock like the others, and Stage is cleared in the
                // finally block.
                Stage.OpenLoop();
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.UnexpectedError;
                throw;
            }
            finally
            {
                Stage.ReleaseLock();
                Stage = null;
            }
            return ret;
        }

        /// <summary>
        /// Runs on whatever thread the workflow calls it on. BeginInvoke queues OnStageFinished on
        /// the application dispatcher at Normal priority and returns without waiting.
        /// </summary>
        protected void OnStageTaskWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal, new NoArgDelegate(OnStageFinished));
        }

        protected void OnStageFinished()
        {
        }
        #endregion
    }
}
