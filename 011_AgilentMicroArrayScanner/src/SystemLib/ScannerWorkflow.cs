using System;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using static Agilent.MicroArrayScanner.UtilLib.LogMsg;
using Agilent.MicroArrayScanner.LogLib;
using WfGeneral = Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.General;

namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    /// This abstract class defines a Workflow. Derived classes of this class implement a workflow by defining
    /// one or more workflow activities that can be carried out using methods offered by the scanner object
    /// </summary>
    public abstract class ScannerWorkflow
    {
        //The actual wrokflow thread
        private Thread m_WfThread;

        /// <summary>
        /// Optional delegate to register pre-exit callback
        /// that is invoked synchronously by the workflow thread just prior to
        /// calling the default exit event. 
        /// </summary>
        /// <param name="wf"></param>
        public delegate void WfExitCallback(ScannerWorkflow wf);
        /// <summary>
        /// Invoked from EndWorkflow on the workflow thread, before the exit event is set.
        /// </summary>
        protected WfExitCallback m_ExitCallback;

        //Exit event - optional use by the creator of the workflow
        protected ManualResetEvent m_ExitEvt;

        /// <summary>
        /// Unique identifier for this object
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Current Activity
        /// </summary>
        public string ActivityName { get; set; }
        /// <summary>
        /// Unique identifier for the worker thread
        /// </summary>
        public string ThreadName
        {
            get
            {
                // Always true once a constructor has run, since both create the thread; the
                // fallback covers only a null thread.
                if (m_WfThread != null)
                {
                    return m_WfThread.Name;
                }
                return "UNKNOWN";
            }
        }
        /// <summary>
        /// Non-specific reference to the main instrument/system component object
        /// </summary>
        protected ScannerMgrClass ScannerMgr { get; set; }
        /// <summary>
        /// Interface reference to the main instrument/system component object
        /// </summary>
        protected Instrument Instr { get; set; }
        /// <summary>
        /// Workflow completion event accessor
        /// </summary>
        public ManualResetEvent ExitEvt
        {
            get { return m_ExitEvt; }
        }
        /// <summary>
        /// Workflow completion callback.
        /// </summary>
        public WfExitCallback ExitCallbackEvt
        {
            get { return m_ExitCallback; }
        }
        /// <summary>
        /// Flag to indicate status is IsBusy while workflow is running between setting it
        /// after starting the thread running, and clearing it just before setting the 
        /// exit (completion) event
        /// </summary>
        public bool IsBusy { get; protected set; }
        /// <summary>
        /// Flag to indicate if it is a UI WF or not
        /// </summary>
        public bool IsUIWf { get; set; }
        /// <summary>
        /// Hold the messages from global task progress messanger. 
        /// </summary>
        public List<int> WfMessages { get; set; }
        /// <summary>
        /// Indicates the result of the workflow
        /// </summary>
        public WorkflowResult.ResultCodes WfResult { get; protected set; }
        /// <summary>
        /// When set, the load, scan, eject and submit workflows take zero time-outs (one try) for
        /// their locks and activities instead of 10 s.
        /// </summary>
        public static bool AlwaysZeroTimeouts { get; set; }


        /// <summary>
        /// Constructor - name must be unique
        /// </summary>
        /// <param name="name">a unique name for the workflow</param>
        /// <param name="scannerMgr">The scanner manager that this workflow controls</param>
        public ScannerWorkflow(string name, ScannerMgrClass scannerMgr)
        {
            // Both constructors build the same state, but this one takes the given name while the
            // other resolves it from the byte code.
            Name = name;
            ScannerMgr = scannerMgr;
            Instr = scannerMgr.Instrument;
            /* Create the workflow thread */
            m_WfThread = new Thread(WfRun);

            // Set customized thread name (BaseName:ID)
            SetCustomizedThreadName();            
            /* Create the Default Activity */
            ActivityName = "UNKNOWN";
            WfResult = WorkflowResult.ResultCodes.Success;
            IsUIWf = false;
            IsBusy = false;
            //The activity can pass the detail messages through this WfMessages if any.
            WfMessages = new List<int>();
        }

        public ScannerWorkflow(SS wfByteCode, ScannerMgrClass scannerMgr)
        {
            // Falls back to an empty name when the byte code has no Lexicon attribute.
            Name = GetFullName(wfByteCode);
            ScannerMgr = scannerMgr;
            Instr = scannerMgr.Instrument;
            /* Create the workflow thread */
            m_WfThread = new Thread(WfRun);

            // Set customized thread name (BaseName:ID)
            SetCustomizedThreadName();            
            /* Create the Default Activity */
            ActivityName = "UNKNOWN";
            WfResult = WorkflowResult.ResultCodes.Success;
            IsUIWf = false;
            IsBusy = false;
            //The activity can pass the detail messages through this WfMessages.
            WfMessages = new List<int>();
        }

        /// <summary>
        /// Main methods to run the custom workflow.
        /// </summary>
        protected abstract void WfRun();
       

        /// <summary>
        ///  Call this function to start the workflow.
        /// </summary>
        /// <param name="callback">To be called when the task is complete</param>
        /// <returns>Returns ManualResetEvent that can be waited on until workflow actually exits</returns>
        public virtual ManualResetEvent Start(WfExitCallback callback)
        {
            // Must not be called twice: Thread.Start throws on a started thread, and the exit
            // event would already have been replaced.
            m_ExitCallback = callback;
            IsBusy = true;
            // Registered before the thread starts, so the manager knows of it even if it ends at
            // once; EndWorkflow removes it by Name, which is why names must be unique.
            ScannerMgr.AddWorkflow(this);
            /* Create and set the thread exit event - signaled by EndWorkflow called at workflow thread exit just prior to return() */
            m_ExitEvt = new ManualResetEvent(false);
            /* Start the thread */
            m_WfThread.Start();
            return m_ExitEvt;
        }
        /// <summary>
        /// This method needs to be called ONLY ONCE at the same place as every 'return' statement in the WfRun method.
        /// Any cleanup actions required should go here.
        /// 
        /// </summary>
        public virtual void EndWorkflow(List<SS> SSList)
        {
            // Unlocks only the subsystems passed in, so a caller must pass the same list it locked
            // or the locks stay held.
            if (SSList != null)
            {
                Instr.UnlockSubsys(SSList, Name);
            }
            try
            {
                // Exceptions from the callback are logged and swallowed, so the exit event is
                // still set.
                if (m_ExitCallback != null)
                {
                    m_ExitCallback(this);
                }
            }
            catch (Exception e)
            {
                ScannerException.Log((int)WfGeneral.Errs.UnexpectedException, e, Name, "EndWorkflow-RunExitCallback");
            }
            try
            {
                // Order matters: callback, then exit event, then IsBusy cleared, then the manager
                // deregistration. Waiters can wake while IsBusy is still true.
                if (!m_ExitEvt.Set())
                {
                    throw new Exception((String.Format("Failed to raise the exit event during End workflow")));
                }
            }
            catch (Exception e)
            {
                ScannerException.Log((int)WfGeneral.Errs.UnexpectedException, e, Name, "EndWorkflow-SetExitEvent");
            }
            IsBusy = false;
            Logger.Instance.Log((int)WfGeneral.Info.EndWf, Name);
            //RemoveTaskThread from task thread list.
            ScannerMgr.RemoveWorkflow(this.Name);
        }

        /// <summary>
        /// Blocks while the background thread is running the workflow.  Call after Start() was
        /// called to manually wait for task to complete.  Alternatively, the caller can attach a
        /// callback to the exit event.
        /// </summary>
        /// <param name="timeout">Milliseconds, or -1 to wait indefinitely</param>
        public virtual bool WaitForCompletion(int timeout)
        {
            /* timeout of -1 means wait forever */
            if (timeout == -1)
                m_WfThread.Join();
            else
                return m_WfThread.Join(timeout);

            return true;
        }

        /// <summary>
        /// Force the taskthread to end currently.
        /// </summary>
        public void AbortThread()
        {
            try
            {
                // A workflow that has already reached EndWorkflow is not aborted.
                if (!IsBusy) //If task thread has signaled wait event already, no need to abort.
                {
                    return;
                }
                // Thread.Abort raises ThreadAbortException inside WfRun; the catch there sets
                // UnexpectedError and finally runs EndWorkflow.
                m_WfThread.Abort();
                Logger.Instance.Log(Name, LogScope.Workflow, LogLevel.Warning, "Workflow has been forced to stop the task thread.");
            }
            catch(Exception e)
            {
                Logger.Instance.Log(Name, LogScope.Workflow, LogLevel.Error, string.Format("Exception while forcing to stop the task thread: {0}", e.Message));
            }
        }

        [ScannerMethod(LogMsgBuilder = true)]
        public static void BaseBuildLogMsgs()
        {
            LogScope scope = LogScope.Workflow;

            LogLevel logLvl = LogLevel.Error;
            // Registers message templates by id; the numbered placeholders must match the argument
            // order used by each Log call.
            LogMsgs.Add(new LogMsg(logLvl, scope, (int)WorkflowResult.ResultCodes.WorkflowFailedToLockResources, "Workflow '{0}' failed: Required resources '{1}' could not be locked."));
            LogMsgs.Add(new LogMsg(logLvl, scope, (int)WfGeneral.Errs.UnexpectedException, "Workflow '{0}' failed while performing activity '{1}': Unexpected exception."));
            logLvl = LogLevel.Info;
            LogMsgs.Add(new LogMsg(logLvl, scope, (int)WfGeneral.Info.BeginWf, "Begin workflow '{0}'."));
            LogMsgs.Add(new LogMsg(logLvl, scope, (int)WfGeneral.Info.EndWf, "End workflow '{0}'."));
            LogMsgs.Add(new LogMsg(logLvl, scope, (int)WfGeneral.Info.ActivityFailed, "Workflow '{0}' failed: Activity '{1}' was unsuccessful.{2}"));
        }

        //<Section> USED By Workflows Only  -- Start
        /// <summary>
        /// Used for every Start for workflows. Request locks and do the stuff for each Workflow start.
        /// </summary>
        /// <param name="SSList">The sub-system list needs be locked by this workflow, null is the sub-sys list is empty.</param>
        protected WorkflowResult.ResultCodes BeginWorkflow(System.Collections.Generic.List<SS> SSList, uint lockTimeOut)
        {
            WorkflowResult.ResultCodes wfResult=WorkflowResult.ResultCodes.Success;

            //Begin Workflow
            Logger.Instance.Log((int)WfGeneral.Info.BeginWf, Name);

            //Lock the sub-systems. 
            if (SSList!=null && !Instr.LockSubsys(SSList, this.Name, lockTimeOut))
            {
                string strResource = string.Empty;
                foreach (SS ss in SSList)
                {
                    // Substring(2) drops the first two characters of each id name and throws if a
                    // name is shorter than 2. For example, three ids give ",a,b,c", and the Trim
                    // below removes the leading comma.
                    strResource = strResource + "," + ss.ToString().Substring(2);

                }
                strResource = strResource.Trim(new char[] { ',' });
                Logger.Instance.Log((int)WorkflowResult.ResultCodes.WorkflowFailedToLockResources, Name, strResource);
                wfResult = WorkflowResult.ResultCodes.WorkflowFailedToLockResources;

                //End Workflow
                EndWorkflow(SSList);
            }
            return wfResult;
        }

        //Used to check the activity results
        protected bool CheckActivity(ActivityResult.ResultCodes actyResult)
        {
            // A warning counts as success. A user abort returns true, so the caller keeps going,
            // but WfResult becomes ScanSlotCancelled.
            if (actyResult == ActivityResult.ResultCodes.Success || actyResult == ActivityResult.ResultCodes.ActivityWarning)
            {
                this.WfResult = WorkflowResult.ResultCodes.Success;
                return true;
            }
            else if (actyResult == ActivityResult.ResultCodes.UserAbort)
            {
                this.WfResult = WorkflowResult.ResultCodes.ScanSlotCancelled;
                return true;
            }
            else
            {
                this.WfResult = WorkflowResult.ResultCodes.ActivityFailed;
                string strStatusInfo = string.Empty;
                
                // Status details are added only when the instrument has a positive error byte
                // code; that code must exist in the lexicon or the indexer lookup decides what
                // happens.
                if (Instr.LastErrorByteCode>0)
                {
                    string strFailedCompName = ScannerLexicon.Instance[Instr.LastErrorByteCode].SubSystemName;
                    string strSubsysStatus = ScannerMgr.StatusInfoMgr.GetSubsysStatusItemInfoString(strFailedCompName, false);
                    strStatusInfo = string.Format(" [The LastErrorByteCode '{0}' indicated a fileure on '{1}'. Available status info: {2}]", Instr.LastErrorByteCode, strFailedCompName, strSubsysStatus);
                }
                Logger.Instance.Log((int)WfGeneral.Info.ActivityFailed, this.Name, this.ActivityName, strStatusInfo);
                return false;
            }
        }

        /// <summary>
        /// Used to update the ScannerWF.ActivityName
        /// </summary>
        /// <param name="byteCode"></param>
        protected void BeginActivity(SS byteCode)
        {
            this.ActivityName = Instr.GetFullName(byteCode);
        }

        //Get the fullName for a byte code using reflection.
        private string GetFullName(SS wfByteCode)
        {
            // Looks up the enum field named by the value and reads the full name from its first
            // Lexicon attribute.
            FieldInfo fi = typeof(SS).GetField(wfByteCode.ToString());
            if (fi != null)
            {
                LexiconAttribute[] attributes = fi.GetCustomAttributes(typeof(LexiconAttribute), false) as LexiconAttribute[];
                if (attributes != null && attributes.Length > 0)
                {
                    return attributes[0].NameFull;
                }
            }
            return "";

        }
        //</section>


        /// <summary>
        /// When the periodical tasks of this type of workflow were created, it set the field
        /// ThreadName as well: BaseName:ID
        /// </summary>
        private void SetCustomizedThreadName()
        {
            // Each call takes a new worker id, producing names such as "Name:7".
            m_WfThread.Name = string.Format("{0}:{1}", Name, ScannerMgrClass.NextWorkerThreadID);
        }
    }
}
