using System.Collections.Generic;
using Agilent.MicroArrayScanner.UtilLib;
using System.IO;

namespace Agilent.MicroArrayScanner.LogLib
{
    /// <summary>
    /// The policy to be used by the logger.
    /// </summary>
    public class LogPolicy
    {
        /// <summary>
        /// Enumerator of log pane columns.
        /// </summary>
        public enum LogPaneColumns
        {
            /// <summary>
            /// The time stamp of the log messages.
            /// </summary>
            TimeStamp,
            /// <summary>
            /// The thread name in which the log messages were created.
            /// </summary>
            Thread,
            /// <summary>
            /// The scope and level of the log messages.
            /// </summary>
            ScopeLevel,
            /// <summary>
            /// The fully qualified name of the log messages.
            /// </summary>
            FQName,
            /// <summary>
            /// The log message.
            /// </summary>
            Message
        }

        /// <summary>
        /// Gets or sets the maximum number of lines to retain in log files.
        /// </summary>
        public uint MaxFileLines { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of lines to retain in log view.
        /// </summary>
        public uint MaxViewLines { get; set; }

        /// <summary>
        /// Gets or sets the number of days to retain system log files.
        /// </summary>
        public uint SysLogRetentionPeriod { get; set; }

        /// <summary>
        /// Gets or sets the number of days to retain scan log files.
        /// </summary>
        public uint ScanLogRetentionPeriod { get; set; }

        /// <summary>
        /// Gets or sets the number of days to search back in the scan log archive when loading the scan logview.
        /// </summary>
        public uint ScanLogDisplayPeriod { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating whether to include the localized log message will be included.
        /// </summary>
        public bool Localize { get; set; }

        /// <summary>
        /// Gets or sets the delay in milliseconds between status queries.
        /// </summary>
        public int StatusMonitorRate { get; set; }

        /// <summary>
        /// Gets or sets the list of FQNAmes to include in the periodic status monitoring.
        /// </summary>
        public List<string> StatusMonitorFQNames { get; set; }

        /// <summary>
        /// Gets or sets the level of information that each subsystem will log.
        /// </summary>
        internal Dictionary<LogMsg.LogScope, LogMsg.LogLevel> ScopeLevel { get; set; }

        /// <summary>
        /// Gets or sets the columns are visible/invisible in the log pane.
        /// </summary>
        internal Dictionary<LogPaneColumns, bool> ColumnVisible { get; set; }

        /// <summary>
        /// Constructor.  Sets default log policy and looks for overrides in the log config file.
        /// </summary>
        /// <param name="diagMode">
        /// If diagMode is false then a "Release" log level in the config file
        /// only sets Workflow and Activity scope to the Info level; otherwise
        /// all scopes are set to the Info level.
        /// </param>
        public LogPolicy(bool diagMode)
        {
            // These defaults apply when the config file is missing or omits an item. Retention
            // periods are in days.
            MaxFileLines = 10000;
            MaxViewLines = 1000;
            SysLogRetentionPeriod = 365;
            ScanLogRetentionPeriod = 365;
            ScanLogDisplayPeriod = 30;
            Localize = true;
            StatusMonitorRate = 0;
            StatusMonitorFQNames = new List<string>();

            // Default is to log warnings only, except for workflows and activities.
            ScopeLevel = new Dictionary<LogMsg.LogScope, LogMsg.LogLevel>();
            // This assumes that Workflow and the scopes after it are ordered last in LogScope, so
            // only they get Info while the earlier scopes get Warning.
            foreach (LogMsg.LogScope scope in System.Enum.GetValues(typeof(LogMsg.LogScope)))
            {
                ScopeLevel.Add(scope, LogMsg.LogLevel.Warning);
                if (scope >= LogMsg.LogScope.Workflow)
                {
                    ScopeLevel[scope] = LogMsg.LogLevel.Info;
                }
            }

            // Default is to show all columns
            ColumnVisible = new Dictionary<LogPaneColumns, bool>();
            foreach (LogPaneColumns column in System.Enum.GetValues(typeof(LogPaneColumns)))
            {
                ColumnVisible.Add(column, true);
            }

            // Override from log config file.
            if (!File.Exists(Globals.LogConfigFilePath))
            {
                // With no config file, the defaults stand and no exception can arise from
                // configuration.
                return; 
            }

            Config LogConfig = new Config();
            LogConfig.Load(Globals.LogConfigFilePath, null);

            int sysParamID = (int)LogSysParamIDs.MaxFileLines;
            if (LogConfig.ContainsItem(sysParamID) != "")
            {
                // A negative configured value wraps when cast to uint, giving a very large limit.
                this.MaxFileLines = (uint)LogConfig.GetInt(sysParamID);
            }

            sysParamID = (int)LogSysParamIDs.MaxViewLines;
            if (LogConfig.ContainsItem(sysParamID) != "")
            {
                MaxViewLines = (uint)LogConfig.GetInt(sysParamID);
            }

            sysParamID = (int)LogSysParamIDs.SysLogRetentionPeriod;
            if (LogConfig.ContainsItem(sysParamID) != "")
            {
                SysLogRetentionPeriod = (uint)LogConfig.GetInt(sysParamID);
            }

            sysParamID = (int)LogSysParamIDs.ScanLogRetentionPeriod;
            if (LogConfig.ContainsItem(sysParamID) != "")
            {
                ScanLogRetentionPeriod = (uint)LogConfig.GetInt(sysParamID);
            }

            sysParamID = (int)LogSysParamIDs.ScanLogDisplayPeriod;
            if (LogConfig.ContainsItem(sysParamID) != "")
            {
                ScanLogDisplayPeriod = (uint)LogConfig.GetInt(sysParamID);
            }

            sysParamID = (int)LogSysParamIDs.StatusMonitorRate;
            if (LogConfig.ContainsItem(sysParamID) != "")
            {
                StatusMonitorRate = LogConfig.GetInt(sysParamID);
            }

            sysParamID = (int)LogSysParamIDs.StatusMonitorFQNames;
            if (LogConfig.ContainsItem(sysParamID) != "")
            {
                // Blank entries, such as those from "a,,b" or a trailing comma, are skipped. The
                // names are appended to the list, so repeated names are kept.
                string[] elements = LogConfig.GetString(sysParamID).Trim().Split(new char[] { ',' });
                for (int idx = 0; idx < elements.Length; idx++)
                {
                    elements[idx] = elements[idx].Trim();
                    if (elements[idx].Length != 0)
                    {
                        StatusMonitorFQNames.Add(elements[idx]);
                    }
                }
            }

            sysParamID = (int)LogSysParamIDs.LogLevel;
            if (LogConfig.ContainsItem(sysParamID) != "")
            {
                // The match is case-sensitive. Any value other than the three listed throws, which
                // aborts construction of the policy.
                string str = LogConfig.GetString(sysParamID);
                switch (str)
                {
                    case "All":
                        foreach (LogMsg.LogScope scope in System.Enum.GetValues(typeof(LogMsg.LogScope)))
                        {
                            ScopeLevel[scope] = LogMsg.LogLevel.All;
                        }
                        break;

                    case "Devel":
                        foreach (LogMsg.LogScope scope in System.Enum.GetValues(typeof(LogMsg.LogScope)))
                        {
                            ScopeLevel[scope] = LogMsg.LogLevel.Info;
                        }
                        break;

                    // Outside diagnostic mode, Release leaves the defaults in place: Workflow
                    // scopes and later at Info, and earlier scopes at Warning.
                    case "Release":
                        // If we're not in diagnostic mode, show only up 
                        // to the Info level for Workflow and Activity scope.
                        if (false == diagMode)
                        {
                            foreach (LogMsg.LogScope scope in System.Enum.GetValues(typeof(LogMsg.LogScope)))
                            {
                                if (scope >= LogMsg.LogScope.Workflow)
                                {
                                    ScopeLevel[scope] = LogMsg.LogLevel.Info;
                                }
                            }
                        }
                        else
                        {
                            foreach (LogMsg.LogScope scope in System.Enum.GetValues(typeof(LogMsg.LogScope)))
                            {
                                ScopeLevel[scope] = LogMsg.LogLevel.Info;
                            }
                        }
                        break;

                    default:
                        throw new ScannerException((int)ExceptionIdentity.UnknownLogLevel, str);
                }
            }

            sysParamID = (int)LogSysParamIDs.LogPaneColumns;
            if (LogConfig.ContainsItem(sysParamID) != "")
            {
                string[] columns = LogConfig.GetString(sysParamID).Split(new char[] { ',' });
                // Only the first entry is checked for "all". Otherwise the listed columns replace
                // the defaults, so every column that should show must be named.
                if (columns[0].ToLower() != "all")
                {
                    foreach (LogPaneColumns column in System.Enum.GetValues(typeof(LogPaneColumns)))
                    {
                        ColumnVisible[column] = false;
                    }

                    foreach (string aColumn in columns)
                    {
                        try
                        {
                            // The column name is matched case-insensitively but is not trimmed, so
                            // "TimeStamp, Thread" fails on " Thread" unless Enum.Parse ignores the
                            // leading space.
                            LogPaneColumns logColumn = (LogPaneColumns)System.Enum.Parse(typeof(LogPaneColumns), aColumn,true);
                            ColumnVisible[logColumn] = true;
                        }
                        catch (System.Exception ex)
                        {
                            throw new ScannerException((int)ExceptionIdentity.UnknownLogPaneColumn, ex, aColumn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the log level for the indicated log scope.
        /// </summary>
        /// <param name="scope">
        /// The scope to which the level applies. <see cref="Agilent.MicroArrayScanner.UtilLib.LogMsg.LogScope">LogScope</see>
        /// </param>
        /// <param name="level">
        /// The log level. <see cref="Agilent.MicroArrayScanner.UtilLib.LogMsg.LogLevel">LogLevel</see>
        /// </param>
        public void SetScopeLevel(LogMsg.LogScope scope, LogMsg.LogLevel level)
        {
            // This overrides or adds a scope at run time, and takes effect on the next Fill call.
            ScopeLevel[scope] = level;
        }
    }
}
