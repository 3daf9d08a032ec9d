using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using System.Windows.Threading;
using Agilent.MicroArrayScanner.UILib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Base for per-stage diagnostics panels. Each stage command runs as a named background task
    /// that takes the stage lock first, and task results come back through OnTaskWFExit.
    /// </summary>
    public class DiagMotionStageCtrlBase : UICtrlBase
    {
        #region Properties
        public Instrument Instr { get; protected set; }

        public MotionStage Stage { get; protected set; }

        /// <summary>
        /// This is the target position in um. It is divided by 1000 at move time.
        /// </summary>
        public double MoveTargetAbs
        {
            get;
            set;
        }

        /// <summary>
        /// This is the step size in um. It is shared by the increment and decrement moves.
        /// </summary>
        public double MoveTargetRel
        {
            get;
            set;
        }

        #endregion

        #region Globals
        protected MotionStageParamsCtrl m_ParamsUICtrl = null;
        #endregion

        #region Constructor
        public DiagMotionStageCtrlBase()
        {
            Stage = null;
        }

        public DiagMotionStageCtrlBase(ScannerMgrClass scannerMgr)
            : base(scannerMgr)
        {
        }
        #endregion

        #region EventHandling
        protected void SetParams_Click(object sender, RoutedEventArgs e)
        {
            OnSetParamsClicked();
        }

        protected void RestHWParams_Click(object sender, RoutedEventArgs e)
        {
            OnRestoreParamsClicked();
        }

        private void Grid_Initialized(object sender, EventArgs e)
        {
        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The parameter items are bound on Loaded, so the control's visual tree exists before
            // BindUIParamItems runs.
            BindUIParamItems();
        }

        #endregion

        #region Workflow Handling
        /// <summary>
        /// A lock failure is shown as a warning and every other non-success code as an error.
        /// Success shows nothing. The base handler always runs through finally, even if building
        /// the message throws.
        /// </summary>
        protected override void OnTaskWFExit(ScannerWorkflow wf)
        {
            try
            {
                string fqName = Lex[(int)wf.WfResult].FQName;
                if (wf.WfResult != Lexicon.Workflow.WorkflowResult.ResultCodes.Success)
                {
                    switch (wf.WfResult)
                    {
                        // This is the code every Do method returns when SetLock fails, so no stage
                        // command was issued.
                        case Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailedToLockResources:
                            ShowMessageBox(MsgBoxType.MsgBoxWarn,
                                string.Format("Task '{0}' could not be executed: Required resources are locked by another task.",
                                              ((UITaskWorkflow)wf).Name));
                            break;

                        default:
                            ShowMessageBox(MsgBoxType.MsgBoxErr,
                                string.Format("Task '{0}' failed.\r\nResult code '{1}'.\r\n\r\n{2}",
                                              ((UITaskWorkflow)wf).Name,
                                              fqName,
                                              ((UITaskWorkflow)wf).LastErrorMsg));
                            break;
                    }
                }
            }
            catch
            {
                // The wf is cast to UITaskWorkflow here too, so a workflow of another type will
                // throw again inside this handler.
                ShowMessageBox(MsgBoxType.MsgBoxErr,
                                   string.Format("Task '{0}' failed while exiting .\r\n\r\n{1}",
                                                 ((UITaskWorkflow)wf).Name,
                                                 ((UITaskWorkflow)wf).LastErrorMsg));
            }
            finally
            {
                base.OnTaskWFExit(wf);
            }
        }

        /// <summary>
        /// This returns true once the task has been queued, not when homing completes. It returns
        /// false only if queuing throws.
        /// </summary>
        public bool OnHomeClicked()
        {
            bool success = false;

            try
            {
                // Only Home and MoveAbs register an exit callback, which drives their OnXFinished
                // hooks. The task name is the stage's brief name plus the action.
                RunWfTask(this.Stage.GetBriefDisplayName() + ".Home", new UITaskWorkflow.UITaskDelegate(DoHome), new UITaskWorkflow.WfExitCallbackEx(OnHomeTaskWFExit));
                success = true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Home failed.\r\n\r\n{0}", ex.Message));
            }

            return success;
        }

        /// <summary>
        /// This runs inside the task. If the lock is held, the method returns a lock failure
        /// without touching the stage. A stage exception is rethrown, so StageControlFailure is
        /// never returned; the exception reaches the workflow instead. The lock is released on
        /// every path once it is taken.
        /// </summary>
        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoHome()
        {
            if (!this.Stage.SetLock())
            {
                return Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            Lexicon.Workflow.WorkflowResult.ResultCodes ret = Lexicon.Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                Stage.Home();
                // After homing, Hold is issued in the same locked section, so no other task can
                // act on the stage between the two steps.
                Stage.Hold();
            }
            catch
            {
                ret = Lexicon.Workflow.WorkflowResult.ResultCodes.SubSystemError;
                throw;
            }
            finally
            {
                this.Stage.ReleaseLock();
            }

            return ret;
        }

        protected void OnHomeTaskWFExit(UITaskWorkflow wf)
        {
            // The hook is posted to the application dispatcher so overrides run on the UI thread
            // rather than on the task's thread. It fires on failure as well as on success.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(OnHomeFinished));
        }

        /// <summary>
        /// This does nothing here. Derived panels override it to refresh after homing.
        /// </summary>
        protected virtual void OnHomeFinished()
        {
        }

        protected void OnHoldClicked()
        {
            try
            {
                RunWfTask(this.Stage.GetBriefDisplayName() + ".Hold", new UITaskWorkflow.UITaskDelegate(DoHold));
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Hold failed.\r\n\r\n{0}", ex.Message));
            }
        }

        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoHold()
        {
            if (!this.Stage.SetLock())
            {
                return Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            Lexicon.Workflow.WorkflowResult.ResultCodes ret = Lexicon.Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                Stage.Hold();
            }
            catch
            {
                ret = Lexicon.Workflow.WorkflowResult.ResultCodes.SubSystemError;
                throw;
            }
            finally
            {
                this.Stage.ReleaseLock();
            }

            return ret;
        }

        protected void OnOpenLoopClicked()
        {
            try
            {
                RunWfTask(this.Stage.GetBriefDisplayName() + ".Openloop", new UITaskWorkflow.UITaskDelegate(DoOpenLoop));
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("OpenLoop failed.\r\n\r\n{0}", ex.Message));
            }
        }

        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoOpenLoop()
        {
            if (!this.Stage.SetLock())
            {
                return Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            Lexicon.Workflow.WorkflowResult.ResultCodes ret = Lexicon.Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                Stage.OpenLoop();
            }
            catch
            {
                ret = Lexicon.Workflow.WorkflowResult.ResultCodes.SubSystemError;
                throw;
            }
            finally
            {
                this.Stage.ReleaseLock();
            }

            return ret;
        }

        protected void OnUnInitClicked()
        {
            try
            {
                RunWfTask(this.Stage.GetBriefDisplayName() + ".Reset", new UITaskWorkflow.UITaskDelegate(DoUnInit));
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Reset failed.\r\n\r\n{0}", ex.Message));
            }
        }

        /// <summary>
        /// This is queued under the task name ".Reset". It calls Uninitialize on the stage under
        /// the same lock pattern as the other Do methods.
        /// </summary>
        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoUnInit()
        {
            if (!this.Stage.SetLock())
            {
                return Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            Lexicon.Workflow.WorkflowResult.ResultCodes ret = Lexicon.Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                Stage.Uninitialize();
            }
            catch
            {
                ret = Lexicon.Workflow.WorkflowResult.ResultCodes.SubSystemError;
                throw;
            }
            finally
            {
                this.Stage.ReleaseLock();
            }

            return ret;
        }

        /// <summary>
        /// Like OnHomeClicked, this returns true once the task has been queued, not when the move
        /// completes.
        /// </summary>
        protected bool OnMoveAbsClicked() 
        {
            bool success = false;

            try
            {
                RunWfTask(this.Stage.GetBriefDisplayName() + ".MoveAbs", new UITaskWorkflow.UITaskDelegate(DoMoveAbs), new UITaskWorkflow.WfExitCallbackEx(OnMoveAbsTaskWFExit));
                success = true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Move absolute failed.\r\n\r\n{0}", ex.Message));
            }

            return success;
        }

        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoMoveAbs()
        {
            if (!this.Stage.SetLock())
            {
                return Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            Lexicon.Workflow.WorkflowResult.ResultCodes ret = Lexicon.Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                // MoveTargetAbs is in the unit of [um], need to convert it to [mm]
                double moveTag = (MoveTargetAbs / 1000);
                // For example, a MoveTargetAbs of 2500 becomes Move(2.5).
                Stage.Move(moveTag);
            }
            catch
            {
                ret = Lexicon.Workflow.WorkflowResult.ResultCodes.SubSystemError;
                throw;
            }
            finally
            {
                this.Stage.ReleaseLock();
            }

            return ret;
        }

        protected void OnMoveAbsTaskWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(OnMoveAbsFinished));
        }

        /// <summary>
        /// This does nothing here. Derived panels override it to react after an absolute move,
        /// whatever its result.
        /// </summary>
        protected virtual void OnMoveAbsFinished()
        {
        }

        protected void OnMoveRelIncClicked()
        {
            try
            {
                RunWfTask(this.Stage.GetBriefDisplayName() + ".MoveRelInc", new UITaskWorkflow.UITaskDelegate(DoMoveRelInc));
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Move relative failed.\r\n\r\n{0}", ex.Message));
            }
        }

        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoMoveRelInc()
        {
            if (!this.Stage.SetLock())
            {
                return Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            Lexicon.Workflow.WorkflowResult.ResultCodes ret = Lexicon.Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                // MoveTargetRel is in the unit of [um], need to convert it to [mm]
                double moveTag = (MoveTargetRel / 1000);
                // For example, a MoveTargetRel of 2500 becomes MoveRelative(2.5).
                Stage.MoveRelative(moveTag);
            }
            catch
            {
                ret = Lexicon.Workflow.WorkflowResult.ResultCodes.SubSystemError;
                throw;
            }
            finally
            {
                this.Stage.ReleaseLock();
            }

            return ret;
        }

        protected void OnMoveRelDecClicked()
        {
            try
            {
                RunWfTask(this.Stage.GetBriefDisplayName() + ".MoveRelDec", new UITaskWorkflow.UITaskDelegate(DoMoveRelDec));
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Move relative failed.\r\n\r\n{0}", ex.Message));
            }
        }

        protected Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.WorkflowResult.ResultCodes DoMoveRelDec()
        {
            if (!this.Stage.SetLock())
            {
                return Lexicon.Workflow.WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            Lexicon.Workflow.WorkflowResult.ResultCodes ret = Lexicon.Workflow.WorkflowResult.ResultCodes.Success;
            try
            {
                // MoveTargetRel is in the unit of [um], need to convert it to [mm]
                double moveTag = -1 * (MoveTargetRel / 1000);
                // The same step is negated, so 2500 becomes MoveRelative(-2.5). A negative
                // MoveTargetRel therefore moves in the positive direction here.
                Stage.MoveRelative(moveTag);
            }
            catch
            {
                ret = Lexicon.Workflow.WorkflowResult.ResultCodes.SubSystemError;
                throw;
            }
            finally
            {
                this.Stage.ReleaseLock();
            }

            return ret;
        }
        #endregion

        #region Commmon Function
        /// <summary>
        /// Load all of the stage hw parameter from the instrument configuration
        /// </summary>
        protected void OnRestoreParamsClicked()
        {
            // This runs on the calling thread, not as a task. If the lock is held, nothing is
            // reloaded and nothing is written back.
            if (!this.Stage.SetLock())
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "The Stage is currently locked by other task!");
                return;
            }

            try
            {
                Stage.ConfigureTrajectoryParams(ScannerMgr.InstrumentConfig);
                Stage.ConfigureTrajectoryHomeParams(ScannerMgr.InstrumentConfig);
                // This is an exact type comparison, so a class derived from AutoFocusClass does
                // not get the extra configuration.
                if (Stage.GetType() == typeof(AutoFocusClass))
                {
                    (Stage as AutoFocusClass).ConfigureEx(
                        ScannerMgr.InstrumentConfig, 
                        Instr.GetDriverBoardHWRevisionNum(), 
                        Instr.IsElmoBitSet(true, 1));
                }

                // The panel is refreshed only after the reload succeeds. On an exception it keeps
                // its old values.
                m_ParamsUICtrl.UpdateSettingsToGUI();
            }
            catch (Exception e)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, e.Message);
            }
            finally
            {
                // The lock must be released before OnSetParamsClicked is called on the next line.
                this.Stage.ReleaseLock();
                // This runs after the lock is released because OnSetParamsClicked takes the same
                // lock and would report it as held otherwise. It also runs after a failed reload,
                // so whatever values the panel holds are written to the hardware either way.
                OnSetParamsClicked();
            }
        }

        /// <summary>
        /// Set all of the stage hw parameter to instrument
        /// </summary>
        protected void OnSetParamsClicked()
        {
            // The lock is taken here because these writes run synchronously on the calling thread,
            // outside any task.
            if (!this.Stage.SetLock())
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, "The Stage is currently locked by other task!");
                return;
            }

            // Each group is written to the stage only when its Update call returns true. The PID
            // groups are skipped for SlowStageClass by exact type, so subclasses of it still get
            // them.
            try
            {
                // Set PID param for focus
                if (this.Stage.GetType() != typeof(SlowStageClass) && m_ParamsUICtrl.UpdatePIDParams())
                    Stage.SetPIDParams();

                // Set PID home param for Focus
                if (this.Stage.GetType() != typeof(SlowStageClass) && m_ParamsUICtrl.UpdatePIDHomeParams())
                    Stage.SetPIDHomeParams();

                // Set Trajectory param
                if (m_ParamsUICtrl.UpdateTrajectoryParams())
                    Stage.SetTrajectoryParams();

                // Set Trajectory home param
                if (m_ParamsUICtrl.UpdateTrajectoryHomeParams())
                    Stage.SetTrajectoryHomeParams();
            }
            catch (Exception e)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, e.Message);
            }
            finally
            {
                this.Stage.ReleaseLock();
            }
        }
        #endregion
    }
}
