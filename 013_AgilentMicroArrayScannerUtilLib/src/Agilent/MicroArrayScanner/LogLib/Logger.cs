/*
 * Collects log output from any thread in three producer/consumer queues (system log entries,
 * status-monitor text and exception text) and drains them on one below-normal-priority writer
 * thread. System log entries go to the registered GUI callbacks and to CSV files in the log
 * directory, while the other two queues go only to their own files. Producers enqueue under a
 * per-queue lock and set a ManualResetEvent, and the writer takes one item at a time from each
 * queue, resetting the event when the queue empties. Configure sets the Policy and opens the
 * files, and it must come before any system-log message and before InitScanLogViewer. The system
 * log rolls to a new timestamped file through a control entry placed in the same queue. ShutDown
 * stops intake, joins the writer and writes out whatever is still queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.LogLib
{
    public class Logger
    {
        #region File Name Values

        /// <summary>
        /// File-system wildcard passed to Directory.GetFiles, where * stands for the timestamp part
        /// of names built from the format pattern below.
        /// </summary>
        const string m_SysLogRegexPattern = "SysLog-*.csv";
        const string m_SysLogFormatPattern = "SysLog-{0}.csv";
        const string m_ScanLogName = "ScanLog.csv";
        const string m_ExceptionLogName = "ExceptionLog.txt";
        /// <summary>
        /// The default name ExceptionLog.txt has no hyphen and so does not match this pattern,
        /// which means MostRecentLogFile only ever finds timestamped exception logs.
        /// </summary>
        const string m_ExceptionLogRegexPattern = "ExceptionLog-*.txt";
        const string m_ExceptionLogFormatPattern = "ExceptionLog-{0}.txt";

        #endregion File Name Values

        #region Class Constants/Statics

        /// <summary>
        /// MostRecentLogFile parses file names back with this same format, so files named under a
        /// different format are ignored when it picks the newest one.
        /// </summary>
        public static string LogFileNameDateTimeFormat = "yyyyMMdd-HHmmss"; // used in the SysLog-{0}.csv file name
        /// <summary>
        /// OpenScanLogFile also uses this format to parse the first comma field of each scan log
        /// line, and lines that fail to parse are treated as written now.
        /// </summary>
        public static string LogDateTimeFormat = "yyyy-MM-dd HH:mm:ss.ff";  // used in the timestamp in the SysLog-{0}.csv file
        public static string ScanLogPaneDateTimeFormat = "yyyy-MM-dd HH:mm:ss";  // used in the ScanLog GUI file

        /// <summary>
        /// Cap on ErrorList: once the cap is reached, the oldest entry is dropped for each new one.
        /// </summary>
        private const int MaxErrorVisible = 500;
        #endregion Class Constants/Statics

        #region Delegate Declarations

        public delegate void SysLogViewerHdrCallback(string hdr);

        /// <summary>
        /// Runs on the writer thread, not on the thread that registered it, except while ShutDown
        /// drains the queues on its caller's thread.
        /// </summary>
        public delegate void SysLogViewerMsgCallback(string msg, LogMsg.LogLevel level);

        public delegate void UserSysLogViewerMsgCallback(string msg, LogMsg.LogLevel level);

        /// <summary>
        /// OpenScanLogFile also invokes this synchronously on its caller's thread for stored lines
        /// inside the display period.
        /// </summary>
        public delegate void ScanLogViewerMsgCallback(string msg, LogMsg.LogLevel level);

        #endregion Delegate Declarations

        #region Member Variables

        Thread m_LogThread = null;

        ScannerLexicon m_Lex = ScannerLexicon.Instance;

        /// <summary>
        /// Created during type initialization, so the constructor and its thread start run before
        /// the first use of Instance.
        /// </summary>
        static Logger m_Instance = new Logger();

        /// <summary>
        /// Captured once in the constructor, so later changes to Globals.LogDir are not seen here.
        /// </summary>
        private string m_LogDir;

        /// <summary>
        /// Each writer stays null until its Open method runs; the Do* methods skip writing while it
        /// is null, and LogStatusMonitor and LogException drop their text.
        /// </summary>
        private StreamWriter m_SysLogSW = null;
        private StreamWriter m_SMLogSW = null;
        private StreamWriter m_ScanLogSW = null;
        private StreamWriter m_ExceptionLogSW = null;

        /// <summary>
        /// Set near the end of Configure; until then every Log overload returns without queuing
        /// anything.
        /// </summary>
        private bool m_Configured = false;


        #region Delegate Property Variables

        private SysLogViewerMsgCallback m_SysLogViewMsgCallback = null;

        private SysLogViewerHdrCallback m_SysLogViewHdrCallback = null;

        private UserSysLogViewerMsgCallback m_UserSysLogViewMsgCallback = null;

        private ScanLogViewerMsgCallback m_ScanLogViewMsgCallback = null;

        #endregion Delegate Property Variables

        #region Event Handles

        /// <summary>
        /// ShutDown sets this once and nothing resets it; after that every queueing method returns
        /// at once and the LogWriter loop ends.
        /// </summary>
        ManualResetEvent m_ShutDownEvt = new ManualResetEvent(false);

        #endregion Event Handles

        #region Queue and Event Pairs (Producer/Consumer)

        /// <summary>
        /// Each queue is paired with an event that stays set while the queue may hold items, and
        /// with a lock object that guards both; producers Set the event after Enqueue, and the
        /// writer Resets it only when Count reaches zero under the same lock.
        /// </summary>
        Queue<LogMsgEntry> m_SysLogQueue = new Queue<LogMsgEntry>();
        ManualResetEvent m_SysLogQueueNotEmpty = new ManualResetEvent(false);
        private string m_SysLogQueueLock = "SysLogQueueLock";

        Queue<string> m_SMQueue = new Queue<string>();
        ManualResetEvent m_SMQueueNotEmpty = new ManualResetEvent(false);
        private string m_SMQueueLock = "SMQueueLock";

        Queue<string> m_ExceptionQueue = new Queue<string>();
        ManualResetEvent m_ExceptionQueueNotEmpty = new ManualResetEvent(false);
        private string m_ExceptionQueueLock = "ExceptionQueueLock";

        #endregion Queue and Event Pairs (Producer/Consumer)

        #region File Object Locks

        /// <summary>
        /// Guard the StreamWriter fields so that reopening a file (a roll, the scan log rebuild, an
        /// SM reopen) cannot interleave with a write to it.
        /// </summary>
        private string m_SysLogFileLock = "SysLogFileLock";
        private string m_SMLogFileLock = "SMLogFileLock";
        private string m_ScanLogFileLock = "ScanLogFileLock";
        private string m_ExceptionLogFileLock = "ExceptionLogFileLock";

        #endregion File Object locks

        /// <summary>
        /// Holds rendered Error entries and Warnings below UserView rendering, at most
        /// MaxErrorVisible of them.
        /// </summary>
        Queue<string> m_ErrorList = new Queue<string>(MaxErrorVisible); //returned after exception 

        /// <summary>
        /// Stays "NA" until UpdateSerialNumber is called; it goes into the instrument line logged
        /// when a new system log file starts.
        /// </summary>
        private string SerialNumber;

        #endregion Member Variables

        #region Properties

        /// <summary>
        /// Returns the live queue that the writer thread appends to under m_SysLogFileLock, not a
        /// snapshot.
        /// </summary>
        public Queue<string> ErrorList
        {
            get
            {
                return m_ErrorList;
            }
        }

        /// <summary>
        /// Singleton pattern
        /// </summary>
        public static Logger Instance
        {
            get
            {
                return m_Instance;
            }
        }

        /// <summary>
        /// Admin can set via Scanner Utility and has propogate into Manager. 
        /// </summary>
        public bool RollOK
        {
            // When this is false, QueueMessage never queues the roll marker, so during this
            // session the current system log file keeps growing past Policy.MaxFileLines.
            get;
            set;
        }

        public LogPolicy Policy
        {
            // Null until Configure runs; OpenSMLogFile, SetGUIColumns and OpenScanLogFile
            // dereference it, so they need Configure first.
            get;
            set;
        }

        /// <summary>
        /// Set internally - initially by OpenLogFile call
        /// </summary>
        public string CurSysLogFilePath
        {
            get;
            set;
        }

        #endregion Properties

        #region Constructor

        //Singleton 
        private Logger()
        {
            m_LogDir = Globals.LogDir;

            SerialNumber = "NA";

            RollOK = true;

            // Initialize and start the log thread.
            m_LogThread = new Thread(LogWriter);
            m_LogThread.Name = "LogWriter";
            m_LogThread.Priority = ThreadPriority.BelowNormal;
            // Threads created this way are foreground threads by default, and LogWriter loops
            // until m_ShutDownEvt is set, so ShutDown has to be called for the process to end.
            m_LogThread.Start();

        }
       
        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Shuts the logger down.
        /// </summary>
        public void Dispose()
        {
            this.ShutDown();
        }
        
        /// <summary>
        /// Admin can set via Scanner Utility and has propogate into Manager. 
        /// </summary>
        /// <param name="diagMode"></param>
        public void Configure(bool diagMode)
        {
            // initialize local copy of logging filters
            this.Policy = new LogPolicy(diagMode);
            
            // Passing false reuses the newest SysLog file unless it already holds
            // Policy.MaxFileLines entries, and it leaves m_LinesInFile at that file's entry count.
            this.OpenSysLogFile(false);  //opens the most recent - creates new if empty or to exceed max

            // Status monitor files are never reused: each Configure names a new one after the
            // current time, and OpenSMLogFile skips creating it when the rate is 0.
            string smLogFilePath = string.Format("{0}\\StatusMonitorLog-{1}.csv", m_LogDir, DateTime.Now.ToString(LogFileNameDateTimeFormat));
            this.OpenSMLogFile(smLogFilePath);

            this.OpenExceptionLogFile();

            foreach (KeyValuePair<LogMsg.LogScope, LogMsg.LogLevel> logKeyVal in this.Policy.ScopeLevel)
            {
                Log(202048002, logKeyVal.Key.ToString(), logKeyVal.Value.ToString());
            }

            // From here on, Log queues messages.
            m_Configured = true;
                     
            Instance.Log(202048001, CurSysLogFilePath, DateTime.Now.ToString(ScanLogPaneDateTimeFormat));

            if (m_LinesInFile == 0)
            {
                Instance.Log(202048007, this.SerialNumber, Globals.Version);
            }
        }

        /// <summary>
        /// called when instrument info is established.
        /// setting serial number must occur after login
        /// </summary>
        /// <param name="serialNo"></param>
        public void UpdateSerialNumber(string serialNo)
        {
            // Logs the instrument line at once so that the new serial number shows in the current
            // file; later rolls repeat it from this field.
            this.SerialNumber = serialNo;
            Instance.Log(202048007, this.SerialNumber, Agilent.MicroArrayScanner.UtilLib.Globals.Version);
        }

        public void InitSysLogViewer(SysLogViewerMsgCallback sysLogViewMsgCallback, SysLogViewerHdrCallback sysLogViewHdrCallback)
        {
            Log(202048003);

            m_SysLogViewMsgCallback = sysLogViewMsgCallback;
            m_SysLogViewHdrCallback = sysLogViewHdrCallback;
            // Sends the column header immediately, so sysLogViewHdrCallback must not be null here,
            // although later SetGUIColumns calls tolerate a null.
            m_SysLogViewHdrCallback(LogMsgEntry.GUIHeaderMsg(Policy));
        }

        public void InitUserLogViewer(UserSysLogViewerMsgCallback userLogViewMsgCallback)
        {
            Log(202048004);

            m_UserSysLogViewMsgCallback = userLogViewMsgCallback;
        }

        public void InitScanLogViewer(ScanLogViewerMsgCallback scanLogViewMsgCallback)
        {
            Log(202048005);

            m_ScanLogViewMsgCallback = scanLogViewMsgCallback;
            // The callback is stored first because OpenScanLogFile pushes the kept scan history
            // through it.
            OpenScanLogFile();
        }

        /// <summary>
        /// called from App.Exit - or WMIservice which loads log configuration params and watches for updates to them.
        /// </summary>
        public void ShutDown()
        {
            // Setting this first makes new Log* calls return early, so the queues stop growing
            // while they are drained below.
            m_ShutDownEvt.Set();    // no more new messages

            // Joining ensures the writer has left its loop before this thread drains the queues
            // without it.
            if (m_LogThread != null && m_LogThread.IsAlive)
				m_LogThread.Join();

            if (m_SysLogSW != null)
            {
                lock (m_SysLogQueueLock)
                {
                    // Drained synchronously so that the remaining entries reach the files before
                    // the writers close.
                    while (m_SysLogQueue.Count > 0)
                    {
                        this.DoLog(m_SysLogQueue.Dequeue());
                    }
                    m_SysLogQueueNotEmpty.Reset();

                    try
                    { m_SysLogSW.Close(); m_SysLogSW = null; }
                    catch { }

                    // The scan log writer is closed only inside this branch, so it stays open if
                    // the system log writer was never opened.
                    if (m_ScanLogSW != null)
                    {
                        try
                        { m_ScanLogSW.Close(); m_ScanLogSW = null; }
                        catch { }
                    }
                }
            }

            // Closed only if it was opened; the SM and exception drains follow the same pattern
            // under their own queue locks.
            if (m_SMLogSW != null)
            {
                lock (m_SMQueueLock)
                {
                    while (m_SMQueue.Count > 0)
                    {
                        this.DoSMLog(m_SMQueue.Dequeue());
                    }
                    m_SMQueueNotEmpty.Reset();

                    try
                    { m_SMLogSW.Close(); m_SMLogSW = null; }
                    catch { }
                }
            }

            if (m_ExceptionLogSW != null)
            {
                lock (m_ExceptionQueueLock)
                {
                    while (m_ExceptionQueue.Count > 0)
                    {
                        this.DoExceptionLog(m_ExceptionQueue.Dequeue());
                    }
                    m_ExceptionQueueNotEmpty.Reset();

                    try
                    { m_ExceptionLogSW.Close(); m_ExceptionLogSW = null; }
                    catch { }
                }
            }
        }

        #region LogConfiguration GUI Methods

        /// <summary>
        /// Changes the shared Policy in place, so later renders on the writer thread use the new
        /// visibility, and the header is sent again so the pane's columns match.
        /// </summary>
        public void SetGUIColumns(bool renderTimeStamp, bool renderThread, bool renderScopeLevel, bool renderFQName, bool renderMsg)
        {
            Policy.ColumnVisible[LogPolicy.LogPaneColumns.TimeStamp] = renderTimeStamp;
            Policy.ColumnVisible[LogPolicy.LogPaneColumns.Thread] = renderThread;
            Policy.ColumnVisible[LogPolicy.LogPaneColumns.ScopeLevel] = renderScopeLevel;
            Policy.ColumnVisible[LogPolicy.LogPaneColumns.FQName] = renderFQName;
            Policy.ColumnVisible[LogPolicy.LogPaneColumns.Message] = renderMsg;

            if (m_SysLogViewHdrCallback != null)
            {
                m_SysLogViewHdrCallback(LogMsgEntry.GUIHeaderMsg(Policy));
            }
        }

        #endregion LogConfiguration GUI Methods

        #region Public Log Methods

        public void Log(int byteCode, params object[] formatStringParams)
        {
            if (!m_Configured)
                return;

            // WaitOne(0) tests the event without blocking.
            if (m_ShutDownEvt.WaitOne(0))     // queue has been shut down
                return;

            // QueueMessage needs this lock held, because it updates the queue, the line counter
            // and the roll flag together; entries for which Fill returns false are dropped.
            lock(m_SysLogQueueLock)
            { 
                LogMsgEntry LME = new LogMsgEntry();
                if(LME.Fill(this.Policy, byteCode, formatStringParams))
                    this.QueueMessage(LME);
            }
        }

        public void Log(LogMsgEntry LME)
        {
            if (!m_Configured)
                return;

            if (m_ShutDownEvt.WaitOne(0))     // queue has been shut down
                return;
   
            lock (m_SysLogQueueLock)
            {
                if(LME != null)
                    this.QueueMessage(LME);
            }
        }

        public void Log(string SSName, LogMsg.LogScope scope, LogMsg.LogLevel logLevel, string formatString, params object[] formatStringParams)
        {
            if (!m_Configured)
                return;
            
            if (m_ShutDownEvt.WaitOne(0))     // queue has been shut down
                return;   

            lock (m_SysLogQueueLock)
            {
                LogMsgEntry LME = new LogMsgEntry();
                if(LME.Fill(Policy, SSName, scope, logLevel, formatString, formatStringParams))
                    QueueMessage(LME);
            }
        }

        public void LogStatusMonitor(string SMText)
        {
            // This method checks the writer rather than m_Configured, so the text is discarded
            // whenever the SM file is closed or was never opened (rate 0).
            if (this.m_SMLogSW == null)
                return;

            if (m_ShutDownEvt.WaitOne(0))     // queue has been shut down
                return;

            lock (m_SMQueueLock) 
            { this.QueueSM(SMText); }
        }

        public void LogException(string exceptionText)
        {
            // Exception text is accepted only after OpenExceptionLogFile has produced a writer,
            // which happens in Configure.
            if (this.m_ExceptionLogSW == null)
                return;

            if (this.m_ShutDownEvt.WaitOne(0))     // queue has been shut down
                return;

            lock (m_ExceptionQueueLock)
            { this.QueueException(exceptionText); }
        }

        public void OpenSMLogFile(string SMLogFilePath)
        {
            // A status-monitor rate of zero disables the file: the writer stays null and
            // LogStatusMonitor drops all text.
            if (Policy.StatusMonitorRate == 0)
                return;

            lock (m_SMLogFileLock)
            {
                if (m_SMLogSW != null)
                    m_SMLogSW.Close();

                // Append false truncates any existing file at this path.
                m_SMLogSW = new StreamWriter(SMLogFilePath, false);
            }
        }

        public void CloseSMLogFile()
        {
            // Text still queued is written before the file closes.
            lock (m_SMQueueLock)
            {
                while (m_SMQueue.Count > 0)
                    this.DoSMLog(m_SMQueue.Dequeue());
                m_SMQueueNotEmpty.Reset();
            }
            lock (m_SMLogFileLock)
            {
                if (this.m_SMLogSW != null)
                {
                    this.m_SMLogSW.Close();
                    this.m_SMLogSW = null;
                }
            }
        }

        public void RemoveOldfilesFromDir(string dirName)
        {
            // Only the top level of the directory is scanned, and files of every name are
            // considered.
            string[] fileEntries = Directory.GetFiles(dirName);
            foreach (string fileName in fileEntries)
            {
                FileInfo fi = new FileInfo(fileName);
                // Example: with a retention period of 30, any file last written 30 or more days
                // before now is deleted.
                if (fi.LastWriteTime <= DateTime.Now.AddDays(-1 * Policy.SysLogRetentionPeriod))
                {
                    File.Delete(fileName);
                }
            }
        }

        public void RemoveOldFiles()
        {
            // Trace data and logs share the one retention period.
            RemoveOldfilesFromDir(Globals.TraceDataDir);
            RemoveOldfilesFromDir(Globals.LogDir);
        }
        #endregion Public Log Methods

        /// <summary>
        /// Registers this class's message codes in LogMsgs, each with its level, scope and format
        /// template; the {0} and {1} placeholders are filled from the params passed to Log(int,
        /// ...).
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        { 
            LogMsg.LogScope utilScope = LogMsg.LogScope.Utilities;            
            int TRACE = 3;
            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)TRACE, LogMsg.LogScope.State, 202048001, "Opened system log file '{0}' @ {1}."));
            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)TRACE, utilScope, 202048002, "Log filter setting: Scope = '{0}'; Level = '{1}'."));
            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)TRACE, utilScope, 202048003, "Connecting logger to system log pane."));
            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)TRACE, utilScope, 202048004, "Connecting logger to user log pane."));
            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)TRACE, utilScope, 202048005, "Connecting logger to scan report log pane."));
            // Carries ScanLog rendering, which DoLog requires before it writes to the scan log
            // pane and file; this is the session-start line that OpenScanLogFile logs.
            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)TRACE, utilScope, 202048006, "Beginning new scan log session @ {0}.", LogMsg.LogRendering.ScanLog));
            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)TRACE, LogMsg.LogScope.State, 202048007, "Instrument SerialNumber = '{0}', Software Version = '{1}'."));
            
            // WMIService Warnings
            int WARN = 1; 
            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)WARN, utilScope, 202047489, "Load LogConfig failed: Could not set loglevel to '{0}'."));
            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)WARN, utilScope, 202047490, "Load LogConfig failed: Could not set visibility of log column '{0}'."));
            // OpenExceptionLogFile logs this code when it cannot open the exception log.
            LogMsgs.Add(new LogMsg((LogMsg.LogLevel)WARN, utilScope, 202047491, "Access log file '{0}' failed: {1}."));
        }
        #endregion Public Methods

        #region Private Methods

        #region File Opening Methods

        private void OpenSysLogFile(bool openNew)
        {
            // find the name of the last system log file
            string logFilePath = MostRecentLogFile(m_SysLogRegexPattern);

            // if no log file was found, or it's gotten too large, then create a new one
            if (openNew || logFilePath == "" || (m_LinesInFile = FileLines(logFilePath)) >= Policy.MaxFileLines)
            {
                // Reached on a forced roll, when no SysLog file exists, or when the newest one
                // holds at least Policy.MaxFileLines entries; short-circuit evaluation means
                // FileLines runs only for that last test.
                logFilePath = m_LogDir + "\\" + string.Format(m_SysLogFormatPattern, DateTime.Now.ToString(LogFileNameDateTimeFormat));
                m_LinesInFile = 0;
                // Clearing this lets QueueMessage request the next roll for the new file.
                m_RollRequested = false;
            }
            lock (m_SysLogFileLock)
            {
                if (m_SysLogSW != null)
                {
                    m_SysLogSW.Close();
                }
                // Opened in append mode, so a reused file keeps its earlier entries.
                m_SysLogSW = new StreamWriter(logFilePath, true);

                // Was either a new log file or is new log session 
                if (m_LinesInFile == 0)
                {
                    // The header is written only when no entries are counted, that is, for a new
                    // file or for an existing file that holds just its header (FileLines then
                    // returns 0).
                    m_SysLogSW.WriteLine(LogMsgEntry.RenderSysLogFileHdr());
                    m_SysLogSW.Flush();

                    // Only matters for 2nd thru Nth new log files; i.e. when Configure was called and no lines in file
                    if (openNew)
                    {
                        // Posted through Log, so these lines enter the queue behind the entry
                        // being handled and count toward the new file's m_LinesInFile. When called
                        // from DoLog, this thread already holds the queue lock, and Monitor locks
                        // are reentrant.
                        Instance.Log(202048001,
                                        logFilePath, DateTime.Now.ToString(ScanLogPaneDateTimeFormat));
                        Instance.Log(202048007, 
                                             this.SerialNumber, Agilent.MicroArrayScanner.UtilLib.Globals.Version);
                    }
                }
            }// lock (m_SysLogFileLock)
            this.CurSysLogFilePath = logFilePath;
        }

        private string MostRecentLogFile(string fileNameRegexPattern)
        {
            string mostRecentFile = string.Empty;

            // The pattern is a file-system wildcard, not a regular expression.
            string[] fileEntries = Directory.GetFiles(m_LogDir, fileNameRegexPattern);
            DateTime lastestFileTime = DateTime.MinValue;
            foreach (string fileName in fileEntries)
            {
                // file name format is SysLog-<YYYYMMDD-HHMMSS>.csv   or   ExceptionLog-<YYYYMMDD-HHMMSS>.txt
                // split the dash
                string[] fileNameParts = Path.GetFileNameWithoutExtension(fileName).Split('-');
                // Only names with exactly two hyphens are considered: SysLog-yyyyMMdd-HHmmss
                // splits into three parts, and parts 1 and 2 are joined again with a hyphen to
                // match LogFileNameDateTimeFormat.
                if (fileNameParts.Length == 3)
                {
                    string dateTimeString = fileNameParts[1] + "-" + fileNameParts[2];
                    try
                    {                       
                        // A null provider means the current culture; a name that does not parse
                        // throws and is skipped by the catch.
                        DateTime fileTime = DateTime.ParseExact(dateTimeString, LogFileNameDateTimeFormat, null);
                        // The later time wins strictly, so on equal timestamps the first file
                        // enumerated is kept.
                        if (fileTime.CompareTo(lastestFileTime) > 0)
                        {
                            lastestFileTime = fileTime;
                            mostRecentFile = fileName;
                        }
                    }
                    catch
                    {
                        // file name doesn't contain a date format - ignore it and continue
                    }
                }
            }
            // Returns an empty string when nothing matched, and callers test for that.
            return mostRecentFile;
        }

        private int FileLines(string logFilePath)
        {
            int lines = 0;
            using (StreamReader sr = new StreamReader(logFilePath))
            {
                while (sr.Peek() != -1)
                {
                    lines++;
                    sr.ReadLine();
                }
            }
            // Counts every line, the header included, then subtracts one: a header plus 10 entries
            // gives 10, and an empty file gives -1.
            return lines - 1; //don't count header
        }

        private void OpenScanLogFile()
        {
            string logFilePath = string.Format(m_LogDir + "\\" + m_ScanLogName);

            lock (m_ScanLogFileLock)
            {
                if (m_ScanLogSW != null)
                {
                    m_ScanLogSW.Close();
                }

                // If scanlog doesn't exist, then create it
                if (!File.Exists(logFilePath))
                {
                    // Creating an empty file lets the read-and-copy below run on a first start.
                    StreamWriter sw = new StreamWriter(logFilePath);
                    sw.Close();
                }

                // main algorithm uses a temp file
                string logFileTempPath = logFilePath + ".tmp";
                // Removes any temp file left from an earlier run; File.Delete does not throw when
                // the file is absent.
                File.Delete(logFileTempPath);

                // trim scanlog - if max lines got too big - remove the excess from the beginning - copy to the temp file
                uint numFileLines = 0;
                uint numSurplusLines = 0;
                numFileLines = (uint)FileLines(logFilePath);
                uint numLinesToSkip = 0;
                // Example: with 1200 lines, MaxFileLines 1000 and MaxViewLines 300, the surplus of
                // 200 is raised to 300 and numLinesToSkip becomes 900. The first 900 dated lines
                // are then dropped and the last 300 kept.
                if (numFileLines > Policy.MaxFileLines)
                {
                    numSurplusLines = numFileLines - Policy.MaxFileLines;
                    // never trim it so much that it drops below max view lines 
                    if (numSurplusLines < Policy.MaxViewLines)
                    {
                        numSurplusLines = Policy.MaxViewLines;
                    }
                    numLinesToSkip = numFileLines - numSurplusLines;

                }

                bool rolled = false;

                char[] cuts = { '\'' };

                using (StreamReader sr = new StreamReader(logFilePath))
                {
                    using (StreamWriter sw = new StreamWriter(logFileTempPath))
                    {
                        while (sr.Peek() != -1)
                        {
                            string line = sr.ReadLine();

                            // Leading apostrophes are stripped before parsing, and one is put back
                            // on every kept line.
                            line = line.TrimStart(cuts);

                            string[] logLineToks = line.Split(',');
                            bool skip = false;
                            // Lines with fewer than four comma fields are never dropped or
                            // displayed, only copied.
                            if (logLineToks.Length >= 4) // it must be possibly a valid log time
                            {
                                DateTime logTime;
                                try
                                {
                                    logTime = DateTime.ParseExact(logLineToks[0], LogDateTimeFormat, null);
                                }
                                catch
                                {
                                    // Unparseable timestamps count as current, so such lines are
                                    // displayed and are dropped only through the skip count.
                                    logTime = DateTime.Now;
                                }

                                // check for possible roll
                                if ((DateTime.Now - logTime).Days > Policy.SysLogRetentionPeriod)
                                {
                                    skip = true;
                                    rolled = true;
                                }
                                // Every dated line from the top uses up the skip count, even a
                                // line already dropped for its age.
                                if (numLinesToSkip > 0)
                                {
                                    skip = true;
                                    rolled = true;
                                    numLinesToSkip--;
                                }

                                // if the logline occurred within the display period, display it
                                // GUI
                                if ((DateTime.Now - logTime).Days < Policy.ScanLogDisplayPeriod)
                                {
                                    // Display is decided apart from skip, so a line trimmed by
                                    // count but inside ScanLogDisplayPeriod still reaches the
                                    // pane; parse and callback failures are swallowed.
                                    try
                                    {
                                        LogMsgEntry LME = new LogMsgEntry();
                                        LME.Fill(line);
                                        m_ScanLogViewMsgCallback(LME.RenderForScanLogPane(Policy), LME.Level);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            if (!skip)
                            {
                                // TrimStart removed every leading apostrophe, so this always adds
                                // exactly one.
                                if (!line.StartsWith("'"))
                                    line = string.Format("'{0}", line);

                                sw.WriteLine(line);
                            }
                        }
                    } // using sw
                } // using sr

                // If any line was dropped, the full original is kept as ScanLog-<timestamp>.csv;
                // otherwise it is deleted, since the temp copy holds every line.
                if (rolled)
                {
                    string logFileOldPath = string.Format(m_LogDir + "\\" + "ScanLog-{0}.csv", DateTime.Now.ToString(LogFileNameDateTimeFormat));
                    File.Move(logFilePath, logFileOldPath);
                }
                else
                {
                    File.Delete(logFilePath);
                }

                // The temp copy replaces ScanLog.csv, and the writer below reopens it for
                // appending.
                File.Move(logFileTempPath, logFilePath);

                // swap the temp file to overwrite the scanlog
                // open writestream to it
                m_ScanLogSW = new StreamWriter(logFilePath, true);

                // This session-start entry has ScanLog rendering, so DoLog writes it to the new
                // scan log and puts an empty line before it in the pane.
                Instance.Log(202048006
                    , DateTime.Now.ToString(ScanLogPaneDateTimeFormat));
            }
        }

        private void OpenExceptionLogFile()
        {
            // Reuses the newest timestamped exception log, and falls back to the fixed
            // ExceptionLog.txt name only if none exists.
            string logFilePath = MostRecentLogFile(m_ExceptionLogRegexPattern);

            if (logFilePath == string.Empty)
            {
                logFilePath = string.Format(m_LogDir + "\\" + m_ExceptionLogName);
            }

            lock (m_ExceptionLogFileLock)
            {
                if (m_ExceptionLogSW != null)
                {
                    m_ExceptionLogSW.Close();
                }

                if (!File.Exists(logFilePath))
                {
                    // A missing file with the default name is created under that name, while any
                    // other missing path is replaced by a new timestamped name.
                    if (Path.GetFileName(logFilePath) != m_ExceptionLogName)
                    {
                        logFilePath = string.Format(m_LogDir + "\\" + m_ExceptionLogFormatPattern, DateTime.Now.ToString(LogFileNameDateTimeFormat));
                    }
                    StreamWriter sw = new StreamWriter(logFilePath);
                    sw.Close();
                }

                try
                {
                    // Append mode keeps earlier exception text.
                    m_ExceptionLogSW = new StreamWriter(logFilePath, true);
                }
                catch (Exception e)  // assume file not accessible by this application
                {
                    uint hresult = (uint)Marshal.GetHRForException(e);
                    // Keeps the low 16 bits of the HRESULT: for example, 0x80070020 gives 0x20,
                    // which is reported as 32.
                    uint lowWord = hresult & 0x0000ffff;
                    string systemMessage = string.Format("{0} [System Error Code = {1}]", e.Message, lowWord);

                    // This compares exact types, so only a plain IOException takes the fallback;
                    // derived types such as FileNotFoundException, and every other exception, are
                    // logged and rethrown.
                    if (e.GetType() != typeof(IOException))
                    {
                        Log(202047491, logFilePath, systemMessage);
                        throw e;
                    }
                    // Falls back to a new timestamped file; an exception from this second open
                    // propagates to the caller.
                    logFilePath = string.Format(m_LogDir + @"\" + m_ExceptionLogFormatPattern, DateTime.Now.ToString(LogFileNameDateTimeFormat));
                    Log(202047491, logFilePath, string.Format("{0} A new log file '{1}' has been created.", systemMessage, logFilePath));
                    m_ExceptionLogSW = new StreamWriter(logFilePath, true);
                       
                }
            }
        }
        #endregion File Opening Methods
        #region Log Queueing and Logging Methods

        /// <summary>
        /// Called with m_SysLogQueueLock held. Entries are counted when queued, not when written,
        /// so the roll marker lands right after the entry that reaches Policy.MaxFileLines: with a
        /// maximum of 1000 it follows entry 1000, and entries queued after it go to the new file.
        /// </summary>
        private void QueueMessage(LogMsgEntry LME)
        {
            m_SysLogQueue.Enqueue(LME);
            m_LinesInFile++;

            if (m_LinesInFile >= Policy.MaxFileLines && RollOK && !m_RollRequested)
            {
                m_RollRequested = true;
                m_SysLogQueue.Enqueue(new LogMsgEntry(LogMsg.LogLevel.LogControl, 202048259));  
            }
            m_SysLogQueueNotEmpty.Set();
        }

        private void QueueSM(String SMText)
        {
            m_SMQueue.Enqueue(SMText);
            m_SMQueueNotEmpty.Set();
        }

        private void QueueException(string exceptionText)
        {
            m_ExceptionQueue.Enqueue(exceptionText);
            m_ExceptionQueueNotEmpty.Set();
        }


        private void LogWriter()
        {
            // Each pass waits up to 10 ms per queue and handles at most one item from each, so an
            // idle logger polls about every 30 ms.
            while (!m_ShutDownEvt.WaitOne(0))   // log while queue is active
            {
                if (m_SysLogQueueNotEmpty.WaitOne(10))
                {
                    lock (m_SysLogQueueLock)
                    {
                        // Writing happens under the queue lock, which keeps the Count check and
                        // the Reset consistent with a concurrent Enqueue and Set, but it also
                        // blocks producers while an entry is written.
                        DoLog(m_SysLogQueue.Dequeue());
                        if (m_SysLogQueue.Count == 0)
                            m_SysLogQueueNotEmpty.Reset();
                    }
                }
                if (m_SMQueueNotEmpty.WaitOne(10))
                {
                    lock (m_SMQueueLock)
                    {
                        DoSMLog(m_SMQueue.Dequeue());
                        if (m_SMQueue.Count == 0)
                            m_SMQueueNotEmpty.Reset();
                    }
                }
                if (m_ExceptionQueueNotEmpty.WaitOne(10))
                {
                    lock (m_ExceptionQueueLock)
                    {
                        DoExceptionLog(m_ExceptionQueue.Dequeue());
                        if (m_ExceptionQueue.Count == 0)
                            m_ExceptionQueueNotEmpty.Reset();
                    }
                }
            }
        }

        private void DoLog(LogMsgEntry LME)
        {
            lock(m_SysLogFileLock)
            { 
                // this takes the message off of the queue and pushes it to the log view and to the system log file.

                // first check for the roll message - and handle it.
                int byteCode = LME.ByteCode;
                // This is the roll marker queued by QueueMessage: it opens a new file and is
                // itself never rendered or written.
                if (byteCode == 202048259)
                {
                    OpenSysLogFile(true);  // new log file
                    if (m_LinesInFile == 0)
                    {
                        Instance.Log(202048007,
                                             this.SerialNumber, Agilent.MicroArrayScanner.UtilLib.Globals.Version);
                    }
                    return;
                }

                // Send to GUIs
                if (m_SysLogViewMsgCallback != null)
                {
                    m_SysLogViewMsgCallback(LME.RenderForLogPane(Policy), LME.Level);
                }

                #region Error List Add
                // Keeps every Error, and every Warning whose rendering level is below UserView, in
                // ErrorList; past 500 entries the oldest is evicted.
                if (LME.Level == LogMsg.LogLevel.Error
                    || (LME.Level == LogMsg.LogLevel.Warning && LME.RenderingLevel < LogMsg.LogRendering.UserView))
                {
                    if (m_ErrorList.Count >= MaxErrorVisible)
                    {
                        m_ErrorList.Dequeue();
                    }
                    m_ErrorList.Enqueue(LME.RenderForLogPane(Policy));
                }
                #endregion Error List Add

                // RenderingLevel is compared as an ordered value: UserView and above reach the
                // user pane, and ScanLog and above reach the scan pane and the scan log file.
                if (m_UserSysLogViewMsgCallback != null && LME.RenderingLevel >= LogMsg.LogRendering.UserView)
                {
                    m_UserSysLogViewMsgCallback(LME.RenderForUserLogPane(Policy), LME.Level);
                }

                if (m_ScanLogViewMsgCallback != null && LME.RenderingLevel >= LogMsg.LogRendering.ScanLog)
                {
                    // 202048006 marks a new scan log session, so an empty line is sent first to
                    // separate sessions in the pane.
                    if (LME.LogMsgByteCode == 202048006)
                    { 
                            // start of a scan
                            m_ScanLogViewMsgCallback(string.Empty, LME.Level);
                    }
                    m_ScanLogViewMsgCallback(LME.RenderForScanLogPane(Policy), LME.Level);
                }

                // Send to persistent files
                try
                {
                    // Each entry is flushed on its own so that it reaches the file without waiting
                    // for the buffer to fill.
                    if (m_SysLogSW != null) 
                    { 
                        m_SysLogSW.WriteLine(LME.RenderForLogFile()); 
                        m_SysLogSW.Flush(); 
                    }
                    if (m_ScanLogSW != null && LME.RenderingLevel >= LogMsg.LogRendering.ScanLog)
                    { 
                        m_ScanLogSW.WriteLine(LME.RenderForScanLogFile()); 
                        m_ScanLogSW.Flush();
                    }
                }
                catch (Exception e)
                {
                    // Write failures are reported to the panes instead of thrown, so the writer
                    // thread keeps running.
                    if (m_SysLogViewMsgCallback != null)
                    {
                        m_SysLogViewMsgCallback(e.Message, LogMsg.LogLevel.Error);
                    }
                    if (m_UserSysLogViewMsgCallback != null)
                    {
                        m_UserSysLogViewMsgCallback(e.Message, LogMsg.LogLevel.Error);
                    }
                }
            }// lock(m_SysLogFileLock)
        }

        private void DoSMLog(string SMText)
        {
            lock (m_SMLogFileLock)
            { 
                try
                {
                    // Uses Write, not WriteLine, so SMText must carry its own line breaks.
                    if (m_SMLogSW != null)
                    { m_SMLogSW.Write(SMText); m_SMLogSW.Flush(); }
                }
                catch (Exception e)
                {
                    if (m_SysLogViewMsgCallback != null)
                    {
                        m_SysLogViewMsgCallback(e.Message, LogMsg.LogLevel.Error);
                    }
                    if (m_UserSysLogViewMsgCallback != null)
                    {
                        m_UserSysLogViewMsgCallback(e.Message, LogMsg.LogLevel.Error);
                    }
                }
            }// lock (m_SMLogFileLock)
        }

        private void DoExceptionLog(string exceptionText)
        {
            lock (m_ExceptionLogFileLock)
            { 
                // Send to persistent file
                try
                {
                    if (m_ExceptionLogSW != null)
                    { 
                        // Uses Write, not WriteLine, so exceptionText must carry its own line
                        // breaks.
                        m_ExceptionLogSW.Write(exceptionText); 
                        m_ExceptionLogSW.Flush(); 
                    }
                }
                catch (Exception e)
                {
                    if (m_SysLogViewMsgCallback != null)
                    {
                        m_SysLogViewMsgCallback(e.Message, LogMsg.LogLevel.Error);
                    }
                    if (m_UserSysLogViewMsgCallback != null)
                    {
                        m_UserSysLogViewMsgCallback(e.Message, LogMsg.LogLevel.Error);
                    }
                }
            }// lock (m_ExceptionLogFileLock)
        }

        #endregion Log Queueing and Logging Methods

        #endregion Private Methods

        #region Member Variables - continued

        /// <summary>
        /// Counts entries for the current system log file, header excluded: it is set from
        /// FileLines or to zero on open, then raised by each queued entry, including entries not
        /// yet written.
        /// </summary>
        private int m_LinesInFile;  //initialized at OpenLogFile - incremented at QueueMsg
        /// <summary>
        /// Limits QueueMessage to one roll marker per file, until OpenSysLogFile opens a new file
        /// and clears it.
        /// </summary>
        private bool m_RollRequested; // set at QueueMsg once lines exceeded
        #endregion Member Variables - continued

    }
}
