using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using System.Threading;
using System.Diagnostics;
using  System.Reflection;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    #region SubSystems
    
    /// <summary>
    /// Base for the hardware subsystems. Each one subscribes to status packets when constructed and
    /// can be locked by one named thread at a time, with nested locking by that thread.
    /// </summary>
    public abstract class SubSystem : IConfigurable
    {
        protected Object m_StatusLock;
        protected CommandMgr m_CmdManager;
        protected HWStatus m_HWStatus;

        // Event that is signaled if status has been updated i.e. a refresh status command has been sent to the DSP
        protected AutoResetEvent m_StatusUpdEvt;

        protected Status m_MyStatus;
        protected ScannerLexicon m_Lex;

        //IsConfigured == true after self test is completed
        protected bool m_IsConfigured = false;

        //IsInitialized should equal true after Init or after Code Update
        protected bool m_IsInitialized = false;

        // Helper class to determine time-out for Dsp command acknowledge or execution-end
        protected ScannerTimeOut m_ScannerTimeOut;

        // Subsystem to be locked by only one scanner environment
        protected SSLockClass m_SSLock;
        public bool IsLocked
        {
            get
            {
                return !(m_SSLock.LockID == "");
            }
        }

        // Constructor
        public SubSystem()
        {
            m_Lex = ScannerLexicon.Instance;
            m_CmdManager = CommandMgr.Instance;
            m_HWStatus = HWStatus.Instance;
            m_ScannerTimeOut = ScannerTimeOut.Instance;

            m_StatusLock = new Object();

            // Get the subsystem's status update event from the Hw manager and subscribe
            // this subsystem to DSP status packet updates.
            m_StatusUpdEvt = m_HWStatus.Subscribe(GetID(), GetStatusUpdate);

            // Map the subsystem's status class to the subsystem's status vector 
            // i.e. point to global status object:
            m_MyStatus = new Status();

            // Subsystem to be locked by only one scanner environment
            m_SSLock = new SSLockClass();
        }

        public virtual void Init()
        {
            // Unlock subsystem i.e. Reset Sub system lock
            // If InitAll subsystems are locked by same scanner environment
            if (IsLocked == true)
            {
                // Init clears any lock, no matter which thread holds it or how deep it is nested,
                // and logs the state it drops.
                Logger.Instance.Log(16908801, GetID().ToString(), m_SSLock.LockID, m_SSLock.ReferenceCount);
                m_SSLock.Reset();
            }

            //Init() should not affect DSP
            //This is a good method to override for local variable initialization and startup logging
        }

        //After UnsafeInit check whether a reset cycle is needed.
        public virtual void UnsafeInit()
        {
            m_IsInitialized = true;
        }

        //After ShutDown power is removed from slot
        public virtual void ShutDown()
        { }

        // Configure subsystems only used during startup configuration
        public abstract void Configure(Config cfg);
        public virtual void ConfigureEx(Config cfg, int drvBoardRevNum, bool elmoS1BitSet)
        { }
        public virtual void ConfigureTrajectory(Config cfg)
        { }
        public virtual void UpdateServiceConfigParams(Config cfg)
        { }
        public virtual void UpdateUserConfigParams(Config cfg)
        { }

        public virtual void SetScanParams(SlotClass slotInfo)
        { }
        public virtual void SetFocusParams(SlotClass slotInfo)
        { }
        public virtual void SetFocusParams()
        { }
        public virtual void SetScanParams()
        { }

        // Actually lock this subsystem for the calling scanner environment
        public bool SetLock()
        {
            // get name of the calling method:
            string sysMethodName = GetCurrentSysMethodName();
            return SetLock(sysMethodName);
        }

        /// <summary>
        /// Locking is keyed on Thread.Name. Threads without a name all share the null ID, so they
        /// count as the same owner. A null name also differs from "", so IsLocked reports a
        /// null-owned lock as locked.
        /// </summary>
        public bool SetLock(string sysMethodName)
        {
            bool lockStatus = false;
            lock (this)
            {
                // Get name of the calling thread:
                string lockId = Thread.CurrentThread.Name;
                
                if (IsLocked == false)
                {
                    m_SSLock.LockID = lockId;
                    m_SSLock.ReferenceCount = 1;
                    lockStatus = true;
                    Logger.Instance.Log(16908545, GetID().ToString(), m_SSLock.LockID, sysMethodName, m_SSLock.ReferenceCount);
                }
                else if (m_SSLock.LockID == lockId)
                {
                    // Nested locking by the owner only raises the count; each SetLock needs a
                    // matching ReleaseLock.
                    m_SSLock.ReferenceCount += 1;
                    lockStatus = true;
                    Logger.Instance.Log(16908545, GetID().ToString(), m_SSLock.LockID, sysMethodName, m_SSLock.ReferenceCount);
                }
                else
                {
                    lockStatus = false;
                    Logger.Instance.Log(16908289, GetID().ToString(), lockId, sysMethodName, m_SSLock.LockID, m_SSLock.ReferenceCount);
                }
            }
            return lockStatus;
        }

        // ReleaseSubsystem from calling sceenario environment
        public void ReleaseLock()
        {
            // get name of the calling method:
            string sysMethodName = GetCurrentSysMethodName();
            ReleaseLock(sysMethodName);
        }


        public void ReleaseLock(string sysMethodName)
        {
            lock (this)
            {
                if (IsLocked == false)
                {
                    return;
                }

                // Get name of the calling thread:
                string lockId = Thread.CurrentThread.Name;
                
                // A release from a thread that is not the owner leaves the count unchanged but is
                // still logged. It gives no error.
                if (m_SSLock.LockID == lockId)
                {
                    m_SSLock.ReferenceCount--;
                }

                Logger.Instance.Log(16908547, GetID().ToString(), m_SSLock.LockID, sysMethodName, m_SSLock.ReferenceCount);

                // The lock is freed only when the count reaches zero.
                if (m_SSLock.ReferenceCount == 0)
                {
                    m_SSLock.LockID = "";
                }
            }
        }

        public string GetFullDisplayName()
        {
            //need to use TypeOf(SSID), as System.Type objects are static
            FieldInfo fieldInfo = typeof(SS).GetField(GetID().ToString());
            if (fieldInfo != null)
            {
                LexiconAttribute[] lexiconAttributes = fieldInfo.GetCustomAttributes(typeof(LexiconAttribute), false) as LexiconAttribute[];
                if (lexiconAttributes != null && lexiconAttributes.Length > 0)
                    return lexiconAttributes[0].NameFull;
            }
            return "";
        }

        public string GetBriefDisplayName()
        {
            //need to use TypeOf(SSID), as System.Type objects are static
            FieldInfo fieldInfo = typeof(SS).GetField(GetID().ToString());
            if (fieldInfo != null)
            {
                LexiconAttribute[] lexiconAttributes = fieldInfo.GetCustomAttributes(typeof(LexiconAttribute), false) as LexiconAttribute[];
                if (lexiconAttributes != null && lexiconAttributes.Length > 0)
                    return lexiconAttributes[0].NameBrief;
            }
            return "";
        }

        public virtual SS GetID()
        {
            throw new NotImplementedException();
        }

        // Wait on the Status updated event e.g. if there is a Refresh Status
        // Command Pending this would wait for the updated status to arrive from 
        // the DSP board. For this to work the subsystem must be subscribed for
        // a status update e.g. via the RegisterDevice call in Sub Systems constructor
        public void WaitForStatusUpdate()
        {
            // Waits twice the command-acknowledge timeout, which is converted to milliseconds and
            // truncated to a whole number. Since the event resets itself, one update wakes only
            // one waiting thread.
            if (!m_StatusUpdEvt.WaitOne(1000 * (int)(2*ScannerTimeOut.Instance.CommandAck)))
            {
                throw new ScannerException(16908294, GetID().ToString());
            }
        }

        /// <summary>
        /// Takes ToString() as CSV lines "group,name,value". Names are right-aligned to the longest
        /// one, and a group heading is written whenever the first field changes.
        /// </summary>
        public string Display()
        {
            //Determine max length of name column
            StringBuilder sb = new StringBuilder();
            StringReader inFile = new StringReader(this.ToString());
            int maxLength = 0;
            while (inFile.Peek() != -1)
            {
                string[] slotName = inFile.ReadLine().Split(new char[] {','});
                if (slotName.Length >= 3)
                {
                    maxLength = Math.Max(maxLength,slotName[1].Length);
                }
            }


            sb.AppendLine(this.GetFullDisplayName().PadLeft(maxLength));
            sb.AppendLine(new string('=',this.GetFullDisplayName().Length).PadLeft(maxLength));

            inFile = new StringReader(this.ToString());

            string prevGroup = "";
            while (inFile.Peek() != -1)
            {
                string[] statusLine = inFile.ReadLine().Split(new char[] { ',' });
                if (statusLine[0] != prevGroup)
                {
                    sb.AppendLine();
                    sb.AppendLine(statusLine[0].PadLeft(maxLength));
                    sb.AppendLine(new string('-', statusLine[0].Length).PadLeft(maxLength));
                    prevGroup = statusLine[0];
                }
                    if (statusLine.Length >= 3)
                    {
                        sb.AppendLine(statusLine[1].PadLeft(maxLength) + ": " + statusLine[2]);
                    }
            }
            // An empty char array trims whitespace, so the trailing newline is removed.
            return sb.ToString().TrimEnd(new char[] { });
        }

        protected virtual SSC GetClass()
        {
            throw new NotImplementedException();
        }

        // This method is called by the HWStatusOperator event handler for the respective
        // subsystem and is called each time a hardware status i.e. idle status is received
        // from the DSP. 
        protected virtual void GetStatusUpdate()
        {
            if (!m_HWStatus.GetStatus(m_MyStatus))
            {
                Logger.Instance.Log(16908292, GetID().ToString());
            }
        }

        /// <summary>
        /// Returns the first method on the call stack that is declared outside SubSystem and its
        /// subclasses, which is the external caller. It returns "" when there is none.
        /// </summary>
        protected string GetCurrentSysMethodName()
        {
            StackTrace stackTrace = new StackTrace();
            MethodBase methodBase = null;
            for (int i = 0; i < stackTrace.FrameCount; i++)
            {
                methodBase = stackTrace.GetFrame(i).GetMethod();

                // The non-short-circuit & evaluates both sides; a frame with no declaring type
                // would throw here.
                if ((!methodBase.DeclaringType.Equals(typeof(SubSystem))) & 
                    (!methodBase.DeclaringType.IsSubclassOf(typeof(SubSystem))))
                {
                    return methodBase.Name;
                }
            }

            return "";
        }

        protected bool IsCurrentScriptTask()
        {
            StackTrace stackTrace = new StackTrace();
            for (int i = 0; i < stackTrace.FrameCount; i++)
            {
                if (stackTrace.GetFrame(i).GetMethod().DeclaringType.Namespace == "Agilent.MicroArrayScanner.Script")
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// A lock held by another thread throws here unless a method in the Script namespace is on
        /// the call stack; such calls skip the owner check.
        /// </summary>
        protected void CheckLock()
        {
            //Every Subsystem method except for GetStatus methods should check whether 
            //this subsystem is locked by the current thread before execution.
            //If Subsystem is locked by another thread an exception is thrown.
            string lockId = Thread.CurrentThread.Name;
            string sysMethodName = GetCurrentSysMethodName();
            // Frame 1 is the subsystem method that called CheckLock, and its name is used in the
            // error message.
            string methodName = (new System.Diagnostics.StackFrame(1)).GetMethod().Name;
            
            if (m_SSLock.LockID == "")
            {
                //Subsystem is not locked, nothing to check
            }
            else
            {
                if (!IsCurrentScriptTask())
                {
                    if (m_SSLock.LockID != lockId)
                    {
                        throw new ScannerException(16908293, GetID().ToString(), methodName, lockId, sysMethodName, m_SSLock.LockID, m_SSLock.ReferenceCount);
                    }
                }
            }
        }

        protected void Log(LogMsg.LogLevel level, string formatString, params object[] stringParams)
        {
            Logger.Instance.Log(GetFullDisplayName(), LogMsg.LogScope.Subsystem, level, formatString, stringParams);
        }

        #region ###########    Message Logging    ############
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildSSLogInfoTable()
        {
            LogMsg.LogScope scope = LogMsg.LogScope.Subsystem;
            LogMsg.LogLevel level = LogMsg.LogLevel.Debug;


            LogMsgs.Add(new LogMsg(level, scope, 16908545, "Lock '{0}' (LockID='{1}'; CallingMethod='{2}'; ReferenceCount='{3}')."));
            LogMsgs.Add(new LogMsg(level, scope, 16908547, "Release lock '{0}' (LockID='{1}'; CallingMethod ='{2}'; ReferenceCount='{3}')."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Warning, scope, 16908801, "'{0}' was locked before, the lock state has been reset during subsystem initialization: was locked by LockID='{1}'; ReferenceCount='{2}')."));
            
            level = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(level, scope, 16908289, "Lock '{0}' failed: New lock ID != lock ID (NewLockID='{1}'; CallingMethod='{2}'; locked by LockID='{3}'; ReferenceCount='{4}')."));
            LogMsgs.Add(new LogMsg(level, scope, 16908291, "Release lock '{0}' failed: ReferenceCount is already zero."));
            LogMsgs.Add(new LogMsg(level, scope, 16908290, "Release lock '{0}' failed: New lock ID != lock ID (NewLockID='{1}'; CallingMethod='{2}'; LockID='{3}'; ReferenceCount='{4}')."));
            LogMsgs.Add(new LogMsg(level, scope, 16908292, "Status lock by subsystem '{0}' failed."));
            LogMsgs.Add(new LogMsg(level, scope, 16908294,"Status wait by subsystem '{0}' failed."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error,scope, 16908293,"CheckLock failed in subsystem '{0}' method '{1}':  New lock ID != lock ID (NewLockID = '{2}'; CallingMethod = '{3}'; LockID = '{4}'; ReferenceCount = '{5}'."));
         }
        #endregion
    }

    #endregion
    
    #region SubsystemFactory

    /// <summary>
    /// Lazily creates one instance per subsystem ID and caches it for the process. Construction
    /// happens inside the lock, so two threads never build the same subsystem twice.
    /// </summary>
    public static class SubSystemFactory
    {        
        private static readonly object m_Padlock = new object();
        private static Dictionary<int, SubSystem> m_Instances = new Dictionary<int, SubSystem>();

        public static Dictionary<int, SubSystem> LoadedSubsystems
        {
            get { return m_Instances; }
        }

        public static SubSystem Instance(SS subsysId)
        {
            string exceptionMsg = null;

            lock (m_Padlock)
            {
                SubSystem instance = null;
                if (m_Instances.ContainsKey((int)subsysId))
                {
                    instance = m_Instances[(int)subsysId];
                    return instance;
                }

                switch (subsysId)
                {
                    #region Supported Subsystems

                    case SS.SSAutoFocus: instance = new AutoFocusClass(); break;
                    case SS.SSCassette: instance = new CassetteClass(); break;
                    case SS.SSLoader: instance = new LoaderClass(); break;
                    case SS.SSDoor: instance = new DoorClass(); break;
                    case SS.SSDAQ: instance = new DAQClass(); break;
                    case SS.SSFastStage: instance = new FastStageClass(); break;
                    case SS.SSSlowStage: instance = new SlowStageClass(); break;
                    case SS.SSLineDataProcessor: instance = new LineDataProcessorClass(); break;
                    case SS.SSScanCollator: instance = new ScanCollatorClass(); break;

                    case SS.SSGreenLaser: instance = new GreenLaserClass(); break;
                    case SS.SSRedLaser: instance = new RedLaserClass(); break;
                    case SS.SSGreenChannel: instance = new GreenChannelClass(); break;
                    case SS.SSRedChannel: instance = new RedChannelClass(); break;

                    case SS.SSAdcDCM: instance = new ADCDCMClass(); break;
                    case SS.SSSDRamDCM: instance = new SDRamDCMClass(); break;

                    case SS.SSDSPTrace: instance = new DSPTraceClass(); break;
                    case SS.SSDSPInstr: instance = new DSPInstrClass(); break;

                    case SS.SSStatusMonitor: instance = new StatusMonitorClass(); break;
                    case SS.SSSimHostInterop: instance = new SimClass(); break;
                    #endregion

                    default:
                        exceptionMsg = String.Format("SubSystem {0} doesn't exist", subsysId);
                        break;
                }

                // Unknown IDs throw after the switch, so nothing is cached for them.
                if (exceptionMsg != null) throw new ScannerException(exceptionMsg);

                m_Instances.Add((int)subsysId, instance);
                
                return instance;

            }
        }
    }

    #endregion

    #region Stage Subsystem Related

    public enum CrossSectionType { eRow = 0, eColumn = 1, eBoth = 2 };
    public enum CrossSectionRows { eEven = 0, eOdd = 1, eAll = 2 };

    #endregion
}
