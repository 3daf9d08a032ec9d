using System;
using System.Text;
using System.Threading;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.LogLib
{
    /// <summary>
    /// Class for log messages.
    /// </summary>
    public class LogMsgEntry
    {
        /// <summary>
        /// Indicates the length of the Time stamp field in the log pane.
        /// </summary>
        private const int m_TimeStampFieldLength = 16;

        /// <summary>
        /// Indicates the length of the Thread field in the log pane.
        /// </summary>
        private const int m_ThreadFieldLength = 16;

        /// <summary>
        /// Indicates the length of the Scope:Level field in the log pane.
        /// </summary>
        private const int m_ScopeLevelFieldLength = 20;

        /// <summary>
        /// Indicates the length of the FQName field in the log pane.
        /// </summary>
        private const int m_FQNameFieldLength = 64;   // Workflow:CIC151.SlotAndCalculate:LogMsgTesting.tst

        private const int m_DefaultFieldLength = 15;

        /// <summary>
        /// Gets or sets the time stamp of the log message.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the thread in which the log message was recorded.
        /// </summary>
        public string ThreadName { get; set; }

        /// <summary>
        /// Gets or sets the scope of the log message.
        /// </summary>
        public LogMsg.LogScope Scope { get; set; }

        /// <summary>
        /// Gets or sets the level of the log message.
        /// </summary>
        public LogMsg.LogLevel Level { get; set; }

        /// <summary>
        /// Gets or sets the rendering level of the log message.
        /// </summary>
        public LogMsg.LogRendering RenderingLevel { get; set; }

        ///<summary>
        /// Gets or sets the WAF (Workflow, Activity, Module or Subsystem name) associated with the log message.
        /// </summary>
        public string WAF { get; set; }

        /// <summary>
        /// Gets or sets the fully qualified name of the log message. <see cref="Agilent.MicroArrayScanner.UtilLib.FQName">FQName</see>.
        /// </summary>
        public string FQName { get; set; }

        /// <summary>
        /// Gets or sets the (non-localized) content of the log message.
        /// </summary>
        public String Content { get; set; }

        /// <summary>
        /// Gets or sets the localized content of the log message.
        /// </summary>
        public String LocalizedContent { get; set; }

        /// <summary>
        /// Gets or sets the byte code of the log message. Specifies the log level.
        /// </summary>
        public int ByteCode { get; private set; }

        /// <summary>
        /// Gets or sets the log message byte code. Specifies the log message content.
        /// </summary>
        public int LogMsgByteCode { get; private set; }

        /// <summary>
        /// A list of log message headers.
        /// </summary>
        private string[] headerStrings = new string[]{ "TimeStamp", "ThreadID", "LogScope", "LogLevel",
            "Workflow", "Activity", "Subsystem", "FQName", "Message" };

        /// <summary>
        /// This variable indicates the singleton instance of the Scanner Lexicon.
        /// </summary>
        private ScannerLexicon m_Lex = ScannerLexicon.Instance;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logLevel">
        /// The log level of the log message.
        /// </param>
        /// <param name="byteCode">
        /// The byte code associated with the log level.
        /// </param>
        public LogMsgEntry(LogMsg.LogLevel logLevel, int byteCode)
        {
            this.Level = logLevel;
            this.ByteCode = byteCode;
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public LogMsgEntry()
        {
        }

        /// <summary>
        /// Gets the corresponding string for the indicated log level.
        /// </summary>
        /// <param name="level">
        /// The indicated log level. <see cref="Agilent.MicroArrayScanner.UtilLib.LogMsg.LogLevel">LogLevel</see>
        /// </param>
        /// <returns>
        /// A string indicating the log level.
        /// </returns>
        public string GetLogLevelString(LogMsg.LogLevel level)
        {
            switch (level)
            {
                case LogMsg.LogLevel.Info:
                    return "LogInfo";

                case LogMsg.LogLevel.Warning:
                    return "LogWarning";

                case LogMsg.LogLevel.Error:
                    return "LogError";

                case LogMsg.LogLevel.All:
                    return "LogAll";

                case LogMsg.LogLevel.Debug:
                    return "LogDebug";

                case LogMsg.LogLevel.Hidden:
                    return "LogHidden";

                default:
                    return level.ToString();
            }

        }

        /// <summary>
        /// Fills in the log message properties.
        /// </summary>
        /// <param name="Policy">
        /// The <see cref="Agilent.MicroArrayScanner.LogLib.LogPolicy">LogPolicy</see>.
        /// </param>
        /// <param name="byteCode">
        /// The byte code associated with the message. <see cref="Agilent.MicroArrayScanner.UtilLib.LogMsg.LogLevel">LogLevel</see>
        /// </param>
        /// <param name="paramObj">
        /// An array of strings to substitute holes in the log message.
        /// </param>
        /// <returns>
        /// True of the log message is filled.
        /// </returns>
        public bool Fill(LogPolicy Policy, int byteCode, params object[] paramObj)
        {
            LogMsg logMsg = LogMsgs.Instance[byteCode];
            // A message is dropped when its level ranks above the level allowed for its scope, so
            // a higher enum value means more verbose. Callers must treat false as "not logged" and
            // leave the entry unused.
            if (Policy.ScopeLevel[logMsg.Scope] < logMsg.Level)
            {
                return false;
            }

            this.TimeStamp = DateTime.Now;
            // The single bar evaluates both comparisons. That is harmless here because the null
            // test never dereferences the name.
            this.ThreadName = Thread.CurrentThread.Name == "" | Thread.CurrentThread.Name == null ? "Unnamed" : Thread.CurrentThread.Name;
            this.Scope = logMsg.Scope;
            this.Level = logMsg.Level;
            this.RenderingLevel = logMsg.Rendering;
            this.WAF = m_Lex[byteCode].SubSystemName;
            this.FQName = m_Lex[byteCode].FQName;
            // Commas are replaced in the non-localized text because the log file is comma
            // delimited. An unreplaced comma would shift every later column.
            this.Content = ProcessMessage(logMsg.Message, true, paramObj);
            // Only messages with a non-zero rendering get a separately formatted localized text.
            // The others reuse Content, so both columns match.
            this.LocalizedContent = logMsg.Rendering > 0 ? ProcessMessage(logMsg.LocalizedMessage, false, paramObj) : this.Content;
            // LogMsgByteCode is set only by the byte-code overloads. The free-text overload and
            // the file-parsing overload leave it at zero.
            this.LogMsgByteCode = byteCode;
            return true;
        }

        /// <summary>
        /// Fills in the log message properties for scanLog.
        /// </summary>
        /// <param name="byteCode">
        /// The byte code associated with the message. <see cref="Agilent.MicroArrayScanner.UtilLib.LogMsg.LogLevel">LogLevel</see>
        /// </param>
        /// <param name="paramObj">
        /// An array of strings to substitute holes in the log message.
        /// </param>
        /// <returns>
        /// True of the log message is filled.
        /// </returns>
        public bool FillForScanLog(int byteCode, params object[] paramObj)
        {
            // No policy check is made here, so scan-log messages are always filled whatever the
            // scope levels are.
            LogMsg logMsg = LogMsgs.Instance[byteCode];
            
            this.TimeStamp = DateTime.Now;
            this.ThreadName = Thread.CurrentThread.Name == "" | Thread.CurrentThread.Name == null ? "Unnamed" : Thread.CurrentThread.Name;
            this.Scope = logMsg.Scope;
            this.Level = logMsg.Level;
            this.RenderingLevel = logMsg.Rendering;
            this.WAF = m_Lex[byteCode].SubSystemName;
            this.FQName = m_Lex[byteCode].FQName;
            this.Content = ProcessMessage(logMsg.Message, true, paramObj);
            this.LocalizedContent = logMsg.Rendering > 0 ? ProcessMessage(logMsg.LocalizedMessage, false, paramObj) : this.Content;
            this.LogMsgByteCode = byteCode;
            return true;
        }

        /// <summary>
        /// Fills in the log message properties.
        /// </summary>
        /// <param name="Policy">
        /// The <see cref="Agilent.MicroArrayScanner.LogLib.LogPolicy">LogPolicy</see>.
        /// </param>
        /// <param name="SubSystemName">
        /// The name of the subsystem or module that logged the message.
        /// </param>
        /// <param name="scope">
        /// The scope of the message. <see cref="Agilent.MicroArrayScanner.UtilLib.LogMsg.LogScope">LogScope</see>
        /// </param>
        /// <param name="logLevel">
        /// The log level of the log message. <see cref="Agilent.MicroArrayScanner.UtilLib.LogMsg.LogLevel">LogLevel</see>
        /// </param>
        /// <param name="content">
        /// The content of the log message.
        /// </param>
        /// <param name="paramObj">
        /// An array of strings to substitute holes in the log message.
        /// </param>
        /// <returns>
        /// True if the log message was filled.
        /// </returns>
        public bool Fill(LogPolicy Policy, string SubSystemName, LogMsg.LogScope scope, LogMsg.LogLevel logLevel, string content, params object[] paramObj)
        {
            if (Policy.ScopeLevel[scope] < logLevel)
            {
                return false;
            }

            this.TimeStamp = DateTime.Now;
            this.ThreadName = Thread.CurrentThread.Name == "" | Thread.CurrentThread.Name == null ? "Unnamed" : Thread.CurrentThread.Name;
            this.Scope = scope;
            this.Level = logLevel;
            // Free-text messages always render as SysLog with a fixed placeholder FQName, since
            // there is no lexicon entry to supply one.
            this.RenderingLevel = LogMsg.LogRendering.SysLog;
            this.WAF = SubSystemName;
            this.FQName = "Host.Logger.FQName.None";
            this.Content = ProcessMessage(content, true, paramObj);
            // The localized text is the comma-replaced Content, not a separately localized string.
            this.LocalizedContent = Content;
            return true;
        }

        /// <summary>
        /// Fills in the log message properties. Intended for requeued messages.
        /// </summary>
        /// <param name="fileString">
        /// A string containing information from a previously written log message.
        /// </param>
        public void Fill(string fileString)
        {
            // This expects at least four comma-separated fields in the order time, level, content,
            // localized content, which is the scan-log file layout. Fewer fields throw
            // IndexOutOfRangeException, and an unknown level name throws from Enum.Parse.
            String[] split = fileString.Split(new Char[] { ',' });
            // The timestamp must match Logger.LogDateTimeFormat exactly. A line written with a
            // leading quote, as RenderForScanLogFile writes it, would not parse unless the caller
            // strips that quote first.
            TimeStamp = DateTime.ParseExact(split[0], Logger.LogDateTimeFormat, null);
            Level = ParseLogLevel(split[1]);
            Content = split[2];
            // The localized text is not comma-replaced when written, so a comma in it splits into
            // extra fields and everything after the fourth field is lost here.
            LocalizedContent = split[3];
        }

        /// <summary>
        /// Gets the log level for a string written by GetLogLevelString or for an enum member name.
        /// </summary>
        private LogMsg.LogLevel ParseLogLevel(string levelString)
        {
            foreach (LogMsg.LogLevel value in Enum.GetValues(typeof(LogMsg.LogLevel)))
            {
                if (GetLogLevelString(value) == levelString)
                {
                    return value;
                }
            }

            return (LogMsg.LogLevel)Enum.Parse(typeof(LogMsg.LogLevel), levelString);
        }

        /// <summary>
        /// Formats the log message by filling in an specified parameters of the message.
        /// </summary>
        /// <param name="formatString">
        /// The message forrmat string indicated in the Lexicon.
        /// </param>
        /// <param name="bReplaceCommas">
        /// If true, any commas that exist in the message are replaced with semi-colans.
        /// </param>
        /// <param name="formatStringParams">
        /// An array of objects formatted within the log message.
        /// </param>
        /// <returns>
        /// A string containing the filled in log message,
        /// </returns>
        private string ProcessMessage(string formatString, bool bReplaceCommas, params object[] formatStringParams)
        {
            string message = formatString;

            try
            {
                // Too few arguments for the placeholders, or a malformed brace, throws
                // FormatException. That is turned into a prefixed raw message so logging itself
                // never throws.
                message = String.Format(message, formatStringParams);
            }
            catch
            {
                message = "(Message formatting failed) " + message;
            }

            if (bReplaceCommas)
            {
                message = message.Replace(',', ';');
            }

            // Embedded CRLF is flattened so each entry stays on one file line. For example
            // "a\r\nb" becomes "a // b". A lone \n is left unchanged.
            message = message.Replace("\r\n", " // ");
            return message;
        }

        /// <summary>
        /// Generate a column header \for the log messages.
        /// </summary>
        /// <returns>A string containing the column header.
        /// </returns>
        internal static string RenderSysLogFileHdr()
        {
            // These nine names must match the nine fields written by RenderForLogFile, in the same
            // order.
            string[] headerStrings = { "TimeStamp", "ThreadID", "LogScope", "LogLevel",
                "Workflow", "Activity", "Subsystem", "FQName", "Message" };
            return String.Join(",", headerStrings);
        }

        /// <summary>
        /// Generates the GUI header message, with LogPolicy. 
        /// </summary>
        /// <param name="policy">
        /// The <see cref="Agilent.MicroArrayScanner.LogLib.LogPolicy">LogPolicy</see>.
        /// </param>
        internal static string GUIHeaderMsg(LogPolicy policy)
        {
            StringBuilder sb = new StringBuilder();

            if (policy.ColumnVisible[LogPolicy.LogPaneColumns.TimeStamp])
            {
                sb.Append("TimeStamp".PadRight(m_TimeStampFieldLength));
            }

            if (policy.ColumnVisible[LogPolicy.LogPaneColumns.Thread])
            {
                sb.Append("Thread:ID".PadRight(m_ThreadFieldLength));
            }

            // Scope:Level
            if (policy.ColumnVisible[LogPolicy.LogPaneColumns.ScopeLevel])
            {
                sb.Append("Scope:Level".PadRight(m_ScopeLevelFieldLength));
            }

            // FQName
            if (policy.ColumnVisible[LogPolicy.LogPaneColumns.FQName])
            {
                sb.Append("FQName".PadRight(m_FQNameFieldLength));
            }
            
            // Msg
            if (policy.ColumnVisible[LogPolicy.LogPaneColumns.Message])
            {
                sb.Append("Message");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Renders the log message content as a comma delimited line
        /// for the system log file.
        /// </summary>
        /// <returns>
        /// A string containing the log file line.
        /// </returns>
        internal string RenderForLogFile()
        {
            StringBuilder sb = new StringBuilder();

            // The leading apostrophe is written as part of the timestamp text, ahead of the time
            // and its comma.
            sb.Append("'" + TimeStamp.ToString(Logger.LogDateTimeFormat) + ",");

            sb.Append(ThreadName + ",");
            sb.Append(Scope.ToString() + ",");
            sb.Append(GetLogLevelString(Level) + ",");

            // The WAF name lands in the Workflow, Activity or Subsystem column depending on scope.
            // The three columns always add exactly three commas, so FQName stays in the eighth
            // field.
            switch (Scope)
            {
                case LogMsg.LogScope.Workflow:
                    sb.Append(WAF + ",,,");
                    break;
                case LogMsg.LogScope.Activity:
                    sb.Append("," + WAF + ",,");
                    break;
                case LogMsg.LogScope.Subsystem:
                    sb.Append(",," + WAF + ",");
                    break;
                default:
                    sb.Append(",,,");
                    break;
            }

            sb.Append(FQName + ",");
            sb.Append(Content);

            return sb.ToString();
        }

        /// <summary>
        /// Renders the log message content as a comma delimited line
        /// for the scan log file.
        /// </summary>
        /// <returns>
        /// A string containing the scan log file line.
        /// </returns>
        internal string RenderForScanLogFile()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("'" + TimeStamp.ToString(Logger.LogDateTimeFormat) + ",");
            sb.Append(GetLogLevelString(Level) + ",");
            // Content has its commas replaced, but LocalizedContent may still contain commas. That
            // is why it is written last.
            sb.Append(Content + ",");
            sb.Append(LocalizedContent);

            return sb.ToString();
        }

        /// <summary>
        /// Renders the log pane with the log message content based
        /// on the log policy.
        /// </summary>
        /// <param name="Policy">
        /// The <see cref="Agilent.MicroArrayScanner.LogLib.LogPolicy">LogPolicy</see>.
        /// </param>
        /// <returns>
        /// A string containing the log pane content.
        /// </returns>
        internal string RenderForLogPane(LogPolicy Policy)
        {
            StringBuilder sb = new StringBuilder();

            if (Policy.ColumnVisible[LogPolicy.LogPaneColumns.TimeStamp])
            {
                // The pane time has hundredths of a second, while the user pane below shows whole
                // seconds only.
                sb.Append(TimeStamp.ToString("HH:mm:ss.ff").PadRight(m_TimeStampFieldLength));
            }

            if (Policy.ColumnVisible[LogPolicy.LogPaneColumns.Thread])
            {
                sb.Append(ThreadName.PadRight(m_ThreadFieldLength));
            }

            if (Policy.ColumnVisible[LogPolicy.LogPaneColumns.ScopeLevel])
            {
                // PadRight never truncates, so a value longer than its field width pushes the
                // later columns out of alignment with the header.
                sb.Append((Scope.ToString() + ":" + GetLogLevelString(Level)).PadRight(m_ScopeLevelFieldLength));
            }

            if (Policy.ColumnVisible[LogPolicy.LogPaneColumns.FQName])
            {
                sb.Append(FQName.PadRight(m_FQNameFieldLength));
            }

            if (Policy.ColumnVisible[LogPolicy.LogPaneColumns.Message])
            {
                sb.Append(Content);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Renders the user log pane with the log message content based
        /// on the log policy.   This pane is designed to look more like a 
        /// windows log pane with the only infor shows the date/time stamp
        /// and the logged message contents.
        /// </summary>
        /// <param name="Policy">
        /// The <see cref="Agilent.MicroArrayScanner.LogLib.LogPolicy">LogPolicy</see>.
        /// </param>
        /// <returns>
        /// A string containing the log pane content.
        /// </returns>
        internal string RenderForUserLogPane(LogPolicy Policy)
        {
            StringBuilder sb = new StringBuilder();
            // The user pane ignores the column policy and always shows the time and the localized
            // text.
            sb.Append(TimeStamp.ToString("HH:mm:ss").PadRight(m_TimeStampFieldLength));
            sb.Append(this.LocalizedContent);

            return sb.ToString();
        }

        /// <summary>
        /// Renders the scan log pane with the localized log message content.
        /// </summary>
        /// <param name="Policy">
        /// The <see cref="Agilent.MicroArrayScanner.LogLib.LogPolicy">LogPolicy</see>.
        /// </param>
        /// <returns>
        /// A string containing the log pane content.
        /// </returns>
        internal string RenderForScanLogPane(LogPolicy Policy)
        {
            return this.LocalizedContent;
        }
    }
}
