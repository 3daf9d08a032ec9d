/*
 * A process-wide logger that formats each message as a tab-separated line (thread, time stamp,
 * type, quoted text) and writes it to a log file and, once a viewer is attached, to its text box.
 * The public Log overloads check that Configure has run, optionally prefix the caller's location,
 * and enqueue the line under the queue lock. The thread started by InitUI takes one line per pass
 * and hands it to LogMsg, which posts it to the UI dispatcher or writes it directly. Configure
 * opens the file that every write goes to. ShutDown stops the thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using System.Threading;

namespace Agilent.MicroArrayScanner.LogLib
{
  public sealed class RnDLogger : IDisposable, IRnDLogger
  {
    Queue<String> m_messageQueue;
    /// <summary>
    /// Manual reset, so it stays set while lines remain; only the consumer or Flush resets it, once
    /// the queue is empty.
    /// </summary>
    ManualResetEvent m_queNotEmpty;
    /// <summary>
    /// Guards the queue together with m_queNotEmpty; m_logFileLock guards m_currentFile against
    /// Configure swapping it mid-write.
    /// </summary>
    private static String m_queLock = "QueLock";
    private static String m_logFileLock = "LogFileLock";
    AutoResetEvent m_shutDownEvt;
    Thread m_logThread;
    LogViewer m_logViewer;
    StreamWriter m_currentFile;
    RnDLogPolicy m_currentPolicy;
    private delegate void OneArgDelegate(String arg);
    private static RnDLogger m_instance = new RnDLogger();
    public static RnDLogger Instance { get { return m_instance; } }
    public StreamWriter CurrentRnDFile { get { return m_currentFile; } }
    const char fieldSep = '\t';

    /// <summary>
    /// Fields 1, 3 and 5 take fieldSep, so a line is thread, tab, time, tab, type, tab, then the
    /// message in double quotes.
    /// </summary>
    private const String frmtFields = "{0}{1}{2}{3}{4}{5}\"{6}\"";   

    private RnDLogger() 
    {
      m_messageQueue = new Queue<string>();
      m_queNotEmpty = new ManualResetEvent(false);
      m_shutDownEvt = new AutoResetEvent(false);
    }

    public void Dispose()
    {
      ShutDown();
    }

    public void InitUI(LogViewer loggerUI)
    {
      m_logViewer = loggerUI;
      // Without this thread, queued lines stay in the queue until Flush drains them.
      m_logThread = new Thread(this.DoLog);
      m_logThread.Name = "Logger";
      m_logThread.Priority = ThreadPriority.BelowNormal;
      m_logThread.Start(this);
      Log("Logger UI Init()", "Info");
      // The header bypasses the queue, so it may land before or after the line queued just above.
      LogMsg(HeaderMsg());
    }

    public void ClearPane()
    {
      m_logViewer.txtMessages.Text = "";
    }

    public void ShutDown()
    {
      // The consumer loop checks this every pass, at most about 500 ms apart, then exits so Join
      // returns.
      m_shutDownEvt.Set();
      try
      {
        if (m_logThread != null)
          m_logThread.Join();

      }
      catch (ThreadStateException) { }
      catch (ThreadInterruptedException) { }
    }

    // clean out entries prior to UI availability
    public void Flush()
    {
      String msg = null;
      lock(m_queLock)
      {
        while(m_messageQueue.Count > 0)
        {
          msg = m_messageQueue.Dequeue();
          LogMsg(msg);
        }
        m_queNotEmpty.Reset();
      }
    }

    private void Log(String msg, String type)
    {
      lock (m_queLock)
      {
        m_messageQueue.Enqueue(FormatMessage(msg, type));
        m_queNotEmpty.Set();
      }
    }

    private String FormatMessage(String msg, String type)
    {
      DateTime t = DateTime.Now;
      // A thread with no name and id 5 gives "unnamed(5)"; hh is a 12-hour hour with no AM/PM
      // marker, and FFF drops trailing zero digits.
      return String.Format(RnDLogger.frmtFields, 
                                                    (String.IsNullOrEmpty(Thread.CurrentThread.Name) ? "unnamed" : Thread.CurrentThread.Name) + "("+Thread.CurrentThread.ManagedThreadId+")",
                                                    RnDLogger.fieldSep, 
                                                    t.ToString("dd-MM-yy hh:mm:ss:FFF"), 
                                                    RnDLogger.fieldSep,
                                                    type, 
                                                    RnDLogger.fieldSep,
                                                    msg);
    }

    private String StackFrameMsg()
    {
      if (this.m_currentPolicy.LogStackFrameEnabled)
      {
        String fileName = null;
        String className = null;
        String methodName = null;
        int lineNumber = -1;

        StackTrace st = new StackTrace();
        // Frame 0 is this method and frame 1 the public Log overload, so frame 2 is whoever called
        // Log.
        StackFrame frame = st.GetFrame(2); // index for frame containing caller of macro method
        if (frame != null)
        {
          className = frame.GetMethod().DeclaringType.Name;
          methodName = frame.GetMethod().Name;
          fileName = frame.GetFileName();
          if (fileName != null)
          {
            fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
          }
          lineNumber = frame.GetFileLineNumber();
        }

        // Gives "file:class:method:line " with a trailing space before the message; when frame 2
        // is missing, the fields are empty and the line is -1.
        return String.Format("{0}:{1}:{2}:{3} ", fileName, className, methodName, lineNumber);
      }

      return "";
    }

    /// <summary>
    /// Runs on the UI thread when posted by LogMsg, otherwise on the caller's thread; flushing
    /// after each line keeps the file current.
    /// </summary>
    private void DoLog(String str)
    {
      if (m_logViewer != null)
      {
        this.m_logViewer.txtMessages.AppendText(str + "\r\n");
        this.m_logViewer.txtMessages.ScrollToEnd();
      }
      
        lock (m_logFileLock)
        {
          m_currentFile.WriteLine(str);
          m_currentFile.Flush();
        }

    }

    private String HeaderMsg()
    {
      return String.Format(RnDLogger.frmtFields, "ThreadID", RnDLogger.fieldSep, "TimeStamp", RnDLogger.fieldSep, "Type", RnDLogger.fieldSep, "Message");
    }
    
    private void DoLog(Object o)
    {
      RnDLogger logger = (RnDLogger)o;
      String str = null;

      // WaitOne(1) polls the shutdown event; the 500 ms wait below bounds how long one pass can
      // block.
      while (!logger.m_shutDownEvt.WaitOne(1))
      {
        if (logger.m_queNotEmpty.WaitOne(500))
        {
          lock (m_queLock)
          {
            str = logger.m_messageQueue.Dequeue();
            logger.LogMsg(str);
            // Resetting only when the queue is empty lets the next pass run at once while lines
            // remain.
            if (logger.m_messageQueue.Count == 0)
              logger.m_queNotEmpty.Reset();
          }
        }
      }
    }

    // SIDE EFFECT: Thread switch
    public void LogMsg(String str)
    {
      
      if(m_logViewer != null)
      {
          // ApplicationIdle defers the append until the dispatcher is idle; posts at one priority
          // run in order.
          Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new OneArgDelegate(this.DoLog), str);
      }
      else // The UI logging is off. DoLog only logs to file then.
      {
        this.DoLog(str);
      }

      
    }

    private bool m_configured = false;
    public void Configure(string logFilePath, RnDLogPolicy policy)
    {
      m_configured = true;
      m_currentPolicy = policy;

      lock (m_logFileLock)
      {
        if (m_currentFile != null)
        {
          m_currentFile.Close();
          m_currentFile.Dispose();
          m_currentFile = null;
        }

        String fileNameNoExt = Path.GetFileNameWithoutExtension(logFilePath);
        // Keeps only the directory and base name, so "D:\data\rnd.cfg" becomes "D:\data\rnd.log";
        // true opens it for append.
        String filePath = Path.GetDirectoryName(logFilePath) + @"\" + fileNameNoExt + ".log";
        
        m_currentFile = new StreamWriter(filePath, true);      
      }
      // These lines are only queued; they reach the file when the thread or Flush takes them.
      Log("R&D Logger configured and initialized.", "Info");
      Log("  File: " + logFilePath, "Info");
      Log("  StackFrame: " + (policy.LogStackFrameEnabled ? "enabled" : "disabled"), "Info");
      Log("  DebugLevel: " + (policy.DebugLevel == DebugMsg.DebugLevel.Brief ? "Brief" : "Verbose"), "Info");
    }

    public void Log(ErrorMsg msg)
    {
      if (!m_configured)
      {
        throw new Exception("The logger has not been configured.  Call Configure before using.");
      }
      Log(StackFrameMsg() + msg.Message, msg.Type);
    }

    public void Log(DebugMsg msg)
    {
      if (!m_configured)
      {
        throw new Exception("The logger has not been configured.  Call Configure before using.");
      }
      // Passes when the message level's integer value is at most the policy's, so a larger policy
      // value admits more levels.
      if ((int)this.m_currentPolicy.DebugLevel >= (int)msg.Level)
      {
        Log(StackFrameMsg() + msg.Message, msg.Type);
      }
    }

    public void Log(WarningMsg msg)
    {
      if (!m_configured)
      {
        throw new Exception("The logger has not been configured.  Call Configure before using.");
      }
      Log(StackFrameMsg() + msg.Message, msg.Type);
    }

    public void Log(InfoMsg msg)
    {
      if (!m_configured)
      {
        throw new Exception("The logger has not been configured.  Call Configure before using.");
      }
      Log(StackFrameMsg() + msg.Message, msg.Type);
    }

    public void Log(Exception ex)
    {
      if (!m_configured)
      {
        throw new Exception("The logger has not been configured.  Call Configure before using.");
      }
      // Exceptions log only their Message text, with type "Error".
      Log(StackFrameMsg() + ex.Message, "Error");
    }
  }
}
