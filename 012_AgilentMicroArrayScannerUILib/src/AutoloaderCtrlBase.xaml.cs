/*
 * Provides a diagnostic WPF control base for driving one autoloader motor stage, the cassette and
 * the slide loader through background workflow tasks. Each click handler starts a named task with
 * RunWfTask, pairing a Do... worker delegate with an exit callback, and stores the returned
 * workflow in CurrentWF so that IsCurWFTaskIdle can be rebound. Every worker first takes
 * CurrentStage's lock and returns WorkflowFailedToLockResources if it cannot get it. Otherwise the
 * worker runs the hardware call, releases the lock in finally, and rethrows any exception so the
 * workflow records the failure. Exit callbacks queue work onto the application dispatcher, either
 * raising the idle notification or calling a virtual hook that subclasses override. CurrentStage,
 * the move targets and the slide indexes are shared state that must be set before a handler runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using System.Windows.Threading;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using System.Windows.Media.Animation;


namespace Agilent.MicroArrayScanner.UILib
{
    public class DiagAutoloaderCtrlBase : UICtrlBase
    {
        private double m_MoveTargetAbs = 0;
        /// <summary>
        /// Holds the workflow started by the most recent click handler. The setter raises a change
        /// for IsCurWFTaskIdle rather than for this property, so bound controls re-evaluate their
        /// enabled state as soon as a new task is assigned.
        /// </summary>
        public UITaskWorkflow CurrentWF
        {
            get
            {
                return m_CurrentWF;
            }
            protected set
            {
                m_CurrentWF = value;
                OnPropertyChanged("IsCurWFTaskIdle");
            }
        }

        /// <summary>
        /// True when no task has been started yet or the last started task is no longer busy.
        /// Starting a task raises the notification, but only exits routed through
        /// OnGeneralTaskWFExit raise it again when the task ends.
        /// </summary>
        public bool IsCurWFTaskIdle
        {
            get
            {
                return ((CurrentWF == null) || (!CurrentWF.IsBusy));
            }
        }

        /// <summary>
        /// Absolute target in the units shown by the UI. DoMoveAbs divides it by 1000 before
        /// passing it to the stage.
        /// </summary>
        public double MoveTargetAbs
        {
            get
            {
                return m_MoveTargetAbs;
            }
            set
            {
                m_MoveTargetAbs = value;
            }
        }

        /// <summary>
        /// Relative step size, stored unsigned in intent. DoMoveRelInc and DoMoveRelDec apply the
        /// sign and scale it by 1/1000.
        /// </summary>
        public double MoveTargetRel
        {
            get
            {
                return m_MoveTargetrel;
            }
            set
            {
                m_MoveTargetrel = value;
            }
        }

        /// <summary>
        /// Instrument used by the cassette calibration, loader initialization, and slide load and
        /// eject workers. It must be set before those tasks run.
        /// </summary>
        public Instrument Instr
        {
            get
            {
                return m_Instrument;
            }
            set
            {
                m_Instrument = value;
            }
        }

        /// <summary>
        /// Stage whose lock every worker takes and whose display name prefixes the task names. If
        /// it is null, handlers that build the name throw inside their try and report the error in
        /// a message box.
        /// </summary>
        public AutoLoaderMotors CurrentStage
        {
            get
            {
                return m_CurrentStage;
            }
            set
            {
                m_CurrentStage = value;
            }
        }

        protected LoaderClass m_Loader;
        protected CassetteClass m_Cassette;
        protected DoorClass m_Door;
        protected UITaskWorkflow m_CurrentWF;
        protected AutoLoaderMotors m_CurrentStage;
        private double m_MoveTargetrel;
        private Instrument m_Instrument;

        /// <summary>
        /// Slide index used by load and eject. It is passed to SlotClass one higher, so 0 becomes
        /// slot 1.
        /// </summary>
        protected int ActivitySlide { get; set; }
        /// <summary>
        /// Slot index passed unchanged to the cassette's MoveToSlotLoad, unlike ActivitySlide.
        /// </summary>
        protected int PositionSlide { get; set; }
        public DiagAutoloaderCtrlBase()
        {
            m_CurrentStage = null;
        }

        /// <summary>
        /// Assigns CurrentWF through the property so the idle notification fires once at
        /// construction. The parameterless constructor leaves the field at its default without
        /// notifying.
        /// </summary>
        public DiagAutoloaderCtrlBase(ScannerMgrClass scnMgr)
            : base(scnMgr)
        {
            m_CurrentStage = null;

            CurrentWF = null;
        }

        private void Grid_Initialized(object sender, EventArgs e)
        {

        }

        private void UserControl_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Binds the UI parameter items once the control is loaded. This runs after construction,
        /// so subclasses can prepare their parameters in their constructors.
        /// </summary>
        protected void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            BindUIParamItems();
        }
        /// <summary>
        /// Reports a finished task's result. Success shows nothing, a lock failure shows a warning,
        /// and any other result shows an error with the result code's lexicon name and the
        /// workflow's last error message. If building or showing that message throws, a fallback
        /// error is shown instead. The base handler runs in finally, so its processing happens even
        /// when reporting fails.
        /// </summary>
        protected override void OnTaskWFExit(ScannerWorkflow wf)
        {
            try
            {
                // Looks up the display name of the result code by its integer value. This is done
                // before the success check, so a failing lookup also sends successful tasks to the
                // fallback message.
                string msg = Lex[(int)wf.WfResult].FQName;

                if (wf.WfResult != WorkflowResult.ResultCodes.Success)
                {
                    switch (wf.WfResult)
                    {
                        case WorkflowResult.ResultCodes.WorkflowFailedToLockResources:
                            ShowMessageBox(MsgBoxType.MsgBoxWarn, string.Format("Task '{0}' could not be executed: Required resources are locked by another task.",
                                (wf as UITaskWorkflow).Name));
                            break;

                        default:
                            ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Task '{0}' failed.{1}Result code '{2}'.{3}{4}", (wf as UITaskWorkflow).Name,
                                Environment.NewLine, msg, Environment.NewLine + Environment.NewLine, (wf as UITaskWorkflow).LastErrorMsg));
                            break;
                    }
                }
            }
            catch (Exception)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format(@"Task '{0}' failed while exiting .{1}{2}", (wf as UITaskWorkflow).Name,
                    Environment.NewLine + Environment.NewLine, (wf as UITaskWorkflow).LastErrorMsg));
            }
            finally
            {
                base.OnTaskWFExit(wf);
            }
        }

        protected void OnCurWFTaskFinished()
        {
            OnPropertyChanged("IsCurWFTaskIdle");
        }

        /// <summary>
        /// Starts a homing task. It returns true only when RunWfTask returned without throwing;
        /// failures to start are shown to the user and yield false. When the task exits,
        /// OnHomeTaskWFExit routes to OnHomeFinished.
        /// </summary>
        public bool OnHomeClicked()
        {
            bool bRet = false;
            try
            {
                CurrentWF = RunWfTask(CurrentStage.GetBriefDisplayName() + ".Home",
                    new UITaskWorkflow.UITaskDelegate(DoHome), new UITaskWorkflow.WfExitCallbackEx(OnHomeTaskWFExit));
                bRet = true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Home failed." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
            }

            return bRet;
        }

        /// <summary>
        /// Homes the stage and then holds it in place while the lock is held. The lock is released
        /// in finally whether the motion succeeds or throws.
        /// </summary>
        protected WorkflowResult.ResultCodes DoHome()
        {
            if (!m_CurrentStage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;

            try
            {
                m_CurrentStage.Home();
                m_CurrentStage.Hold();

            }
            catch
            {
                ret = WorkflowResult.ResultCodes.WorkflowFailed;
                // Rethrows after marking the failure so the workflow sees the exception. Because
                // of the rethrow, the assigned result code is never returned from this path.
                throw;
            }
            finally
            {
                m_CurrentStage.ReleaseLock();
            }

            return ret;
        }

        /// <summary>
        /// Queues OnHomeFinished onto the application dispatcher so subclass UI updates run on the
        /// UI thread, whatever thread the workflow calls this on.
        /// </summary>
        protected void OnHomeTaskWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(OnHomeFinished));
        }
        protected virtual void OnHomeFinished()
        {
        }

        /// <summary>
        /// Starts a hold task with the general exit callback. Unlike most handlers, it returns
        /// nothing, so callers cannot tell whether the task started.
        /// </summary>
        protected void OnHoldClicked()
        {
            try
            {
                CurrentWF = RunWfTask(CurrentStage.GetBriefDisplayName() + ".Hold",
                    new UITaskWorkflow.UITaskDelegate(DoHold), new UITaskWorkflow.WfExitCallbackEx(OnGeneralTaskWFExit));
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Hold failed." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
            }
        }

        protected WorkflowResult.ResultCodes DoHold()
        {
            if (!m_CurrentStage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;

            try
            {
                m_CurrentStage.Hold();
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                m_CurrentStage.ReleaseLock();
            }

            return ret;
        }

        /// <summary>
        /// Starts a task that puts the current stage into open loop. It returns true when the task
        /// was started and false after showing an error.
        /// </summary>
        protected bool OnOpenLoopClicked()
        {
            bool bRet = false;
            try
            {
                CurrentWF = RunWfTask(CurrentStage.GetBriefDisplayName() + ".Openloop",
                    new UITaskWorkflow.UITaskDelegate(DoOpenLoop), new UITaskWorkflow.WfExitCallbackEx(OnGeneralTaskWFExit));
                bRet = true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("OpenLoop failed.." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
            }

            return bRet;
        }
        protected WorkflowResult.ResultCodes DoOpenLoop()
        {
            if (!m_CurrentStage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;

            try
            {
                m_CurrentStage.OpenLoop();

            }
            catch
            {
                ret = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                m_CurrentStage.ReleaseLock();
            }

            return ret;
        }

        /// <summary>
        /// Starts the stage uninitialize task. Its name uses an underscore separator where the
        /// other task names use a dot, and its error text calls the operation a reset.
        /// </summary>
        protected bool OnUnInitClicked()
        {
            bool bRet = false;
            try
            {
                CurrentWF = RunWfTask(CurrentStage.GetBriefDisplayName() + "_Uninit",
                    new UITaskWorkflow.UITaskDelegate(DoUnInit), new UITaskWorkflow.WfExitCallbackEx(OnGeneralTaskWFExit));
                bRet = true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Reset failed." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
            }

            return bRet;
        }

        protected WorkflowResult.ResultCodes DoUnInit()
        {
            if (!m_CurrentStage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;

            try
            {
                m_CurrentStage.Uninitialize();

            }
            catch
            {
                ret = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                m_CurrentStage.ReleaseLock();
            }

            return ret;
        }

        /// <summary>
        /// Starts the cassette slot move. It shares the absolute-move exit path, so
        /// OnMoveAbsFinished is called afterwards, and it reports start failures with the
        /// absolute-move message.
        /// </summary>
        protected bool OnMoveToSlotClicked()
        {
            bool bRet = false;

            try
            {
                CurrentWF = RunWfTask(CurrentStage.GetBriefDisplayName() + ".MoveToSlot",
                    new UITaskWorkflow.UITaskDelegate(DoMoveToSlot), new UITaskWorkflow.WfExitCallbackEx(OnMoveAbsTaskWFExit));
                bRet = true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Move absolute failed." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
            }
            return bRet;
        }
        /// <summary>
        /// Locks CurrentStage but issues the move on m_Cassette, using PositionSlide as given.
        /// </summary>
        protected WorkflowResult.ResultCodes DoMoveToSlot()
        {
            if (!m_CurrentStage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;

            try
            {
                m_Cassette.MoveToSlotLoad(PositionSlide);
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                m_CurrentStage.ReleaseLock();
            }

            return ret;
        }
        protected bool OnMoveAbsClicked()
        {
            bool bRet = false;

            try
            {
                CurrentWF = RunWfTask(CurrentStage.GetBriefDisplayName() + ".MoveAbs",
                    new UITaskWorkflow.UITaskDelegate(DoMoveAbs), new UITaskWorkflow.WfExitCallbackEx(OnMoveAbsTaskWFExit));
                bRet = true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Move absolute failed." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
            }

            return bRet;
        }

        /// <summary>
        /// Moves the stage to the absolute target scaled by 1/1000; for example, a MoveTargetAbs of
        /// 2500 is sent as 2.5. The target is read when the worker runs, not when the button is
        /// clicked.
        /// </summary>
        protected WorkflowResult.ResultCodes DoMoveAbs()
        {
            if (!m_CurrentStage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;

            try
            {
                double position = MoveTargetAbs;
                m_CurrentStage.Move(position / 1000.0);
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                m_CurrentStage.ReleaseLock();
            }

            return ret;
        }

        /// <summary>
        /// Queues OnMoveAbsFinished onto the UI dispatcher. It serves both absolute moves and slot
        /// moves.
        /// </summary>
        protected void OnMoveAbsTaskWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(OnMoveAbsFinished));
        }
        protected virtual void OnMoveAbsFinished()
        {
        }

        /// <summary>
        /// Starts a relative move in the positive direction. Its exit goes to OnMoveRelFinished.
        /// </summary>
        protected bool OnMoveRelIncClicked()
        {
            bool bRet = false;

            try
            {
                CurrentWF = RunWfTask(CurrentStage.GetBriefDisplayName() + ".MoveRelInc",
                    new UITaskWorkflow.UITaskDelegate(DoMoveRelInc), new UITaskWorkflow.WfExitCallbackEx(OnMoveRelTaskWFExit));
                bRet = true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Move relative failed." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
            }

            return bRet;
        }

        /// <summary>
        /// Sends MoveTargetRel scaled by 1/1000 as a relative move; 400 becomes +0.4.
        /// </summary>
        protected WorkflowResult.ResultCodes DoMoveRelInc()
        {
            if (!m_CurrentStage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;

            try
            {
                double position = MoveTargetRel;
                m_CurrentStage.MoveRelative(position / 1000.0);
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                m_CurrentStage.ReleaseLock();
            }

            return ret;
        }

        protected bool OnMoveRelDecClicked()
        {
            bool bRet = false;

            try
            {
                CurrentWF = RunWfTask(CurrentStage.GetBriefDisplayName() + ".MoveRelDec",
                    new UITaskWorkflow.UITaskDelegate(DoMoveRelDec), new UITaskWorkflow.WfExitCallbackEx(OnMoveRelTaskWFExit));
                bRet = true;
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Move relative failed." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
            }

            return bRet;
        }

        /// <summary>
        /// Sends the same scaled step as DoMoveRelInc but negated, so 400 becomes -0.4. A negative
        /// MoveTargetRel therefore reverses both buttons.
        /// </summary>
        protected WorkflowResult.ResultCodes DoMoveRelDec()
        {
            if (!m_CurrentStage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;

            try
            {
                double position = MoveTargetRel;
                m_CurrentStage.MoveRelative(-(position / 1000.0));
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                m_CurrentStage.ReleaseLock();
            }

            return ret;
        }

        /// <summary>
        /// Queues OnMoveRelFinished onto the UI dispatcher for both increment and decrement moves.
        /// </summary>
        protected void OnMoveRelTaskWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(OnMoveRelFinished));
        }
        protected virtual void OnMoveRelFinished()
        {
        }

        /// <summary>
        /// Starts loading the slide selected by ActivitySlide. This runs as a background task with
        /// the general exit callback, which refreshes IsCurWFTaskIdle.
        /// </summary>
        protected void OnLoadSlideClicked()
        {
            try
            {
                CurrentWF = RunWfTask(CurrentStage.GetBriefDisplayName() + ".LoadSlide",
                    new UITaskWorkflow.UITaskDelegate(DoLoadSlide), new UITaskWorkflow.WfExitCallbackEx(OnGeneralTaskWFExit));
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Load Slide failed." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
            }
        }

        /// <summary>
        /// Starts cassette position calibration. It shares the load-slide error text when the task
        /// cannot be started.
        /// </summary>
        protected void OnCalCassette()
        {
            try
            {
                CurrentWF = RunWfTask(CurrentStage.GetBriefDisplayName() + ".Calibrate",
                    new UITaskWorkflow.UITaskDelegate(DoCalCassette), new UITaskWorkflow.WfExitCallbackEx(OnGeneralTaskWFExit));
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Load Slide failed." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
            }
        }
        
         /// <summary>
         /// Runs calibration into a fresh list, then validates the positions with that same list.
         /// The list may therefore carry data from the first call to the second.
         /// </summary>
         protected WorkflowResult.ResultCodes DoCalCassette()
        {
            if (!m_CurrentStage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;

            try
            {
                ActivityResult.ResultCodes ar = ActivityResult.ResultCodes.Success;
                List<int> cassMvCounts = new List<int>();
                ar = Instr.CalibrateCassettePositions(cassMvCounts);

                // Turns a non-success activity result into a ScannerException. The catch below
                // then marks the workflow failed and rethrows it, so validation is skipped.
                if (ar != ActivityResult.ResultCodes.Success)
                {
                    throw new ScannerException("Cassette Position Calibration Failure: " + ar.ToString());
                }

                Instr.ValidateCassettePositions(cassMvCounts);
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                m_CurrentStage.ReleaseLock();
            }

            return ret;
        }
         /// <summary>
         /// Starts loader initialization under a fixed task name that does not use CurrentStage. A
         /// null stage therefore passes this handler and only fails inside the worker.
         /// </summary>
         protected void OnInitAutoloaderClicked()
         {
             try
             {
                 CurrentWF = RunWfTask("Initialize Autoloader",
                     new UITaskWorkflow.UITaskDelegate(DoInitAutloader), new UITaskWorkflow.WfExitCallbackEx(OnGeneralTaskWFExit));
             }
             catch (Exception ex)
             {
                 ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Initialize Autoloader failed." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
             }
         }
         /// <summary>
         /// Initializes the loader through the instrument, passing whether the scanner manager is
         /// in diagnostic mode. It still holds CurrentStage's lock for the whole operation.
         /// </summary>
         protected WorkflowResult.ResultCodes DoInitAutloader()
         {
             if (!CurrentStage.SetLock())
             {
                 return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
             }

             WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;
             List<int> cassMvCounts = new List<int>();
            try
             {
                 Instr.InitLoader(cassMvCounts, ScannerMgr.IsInDiagMode);
             }
            catch
             {
                 ret = WorkflowResult.ResultCodes.WorkflowFailed;
                 throw;
             }
            finally
            {
                CurrentStage.ReleaseLock();
            }

            return ret;
         }

        /// <summary>
        /// Loads the slide from slot ActivitySlide + 1 with a fixed timeout, passing true for the
        /// instrument's third LoadSlide argument. The counts list is created fresh for each call
        /// and discarded afterwards.
        /// </summary>
        protected WorkflowResult.ResultCodes DoLoadSlide()
        {
            if (!CurrentStage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;

            try
            {
                uint timeout = 10000;
                SlotClass slot = new SlotClass(ActivitySlide + 1);
                List<int> cassMvCounts = new List<int>();
                Instr.LoadSlide(cassMvCounts, slot, true, timeout);
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                CurrentStage.ReleaseLock();
            }

            return ret;
        }


        /// <summary>
        /// Queues OnCurWFTaskFinished onto the UI dispatcher so the idle notification is raised on
        /// the UI thread once the task exits.
        /// </summary>
        protected void OnGeneralTaskWFExit(UITaskWorkflow wf)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgDelegate(OnCurWFTaskFinished));
        }

        /// <summary>
        /// Starts ejecting the slide selected by ActivitySlide. It uses the same slot conversion
        /// and general exit callback as loading.
        /// </summary>
        protected void OnEjectSlideClicked()
        {
            try
            {
                CurrentWF = RunWfTask(CurrentStage.GetBriefDisplayName() + ".EjectSlide",
                    new UITaskWorkflow.UITaskDelegate(DoEjectSlide), new UITaskWorkflow.WfExitCallbackEx(OnGeneralTaskWFExit));
            }
            catch (Exception ex)
            {
                ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("eject Slide failed." + Environment.NewLine + Environment.NewLine + "{0}", ex.Message));
            }
        }
        /// <summary>
        /// Ejects the slide from slot ActivitySlide + 1 with the same fixed timeout as loading. The
        /// stage lock is held throughout and released in finally.
        /// </summary>
        protected WorkflowResult.ResultCodes DoEjectSlide()
        {
            if (!CurrentStage.SetLock())
            {
                return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
            }

            WorkflowResult.ResultCodes ret = WorkflowResult.ResultCodes.Success;

            try
            {
                uint timeout = 10000;
                SlotClass slot = new SlotClass(ActivitySlide + 1);
                List<int> cassMvCounts = new List<int>();                
                Instr.EjectSlide(cassMvCounts, slot, timeout);
            }
            catch
            {
                ret = WorkflowResult.ResultCodes.WorkflowFailed;
                throw;
            }
            finally
            {
                CurrentStage.ReleaseLock();
            }

            return ret;
        }
    }
}
