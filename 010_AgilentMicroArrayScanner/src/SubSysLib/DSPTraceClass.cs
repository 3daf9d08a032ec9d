using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// The DSP trace: records chosen channels of any subsystem (the TraceChannels entries of the
    /// lexicon) on the DSP and brings them to the host.
    /// A channel is switched on with its own code (command class = code >> 8, value ChannelOn).
    /// Start puts the trace into ModeTrace; a trigger, or Stop, moves it to ModeTriggered, and the
    /// DSP reports ModeComplete once the post-trigger samples are taken. Dump puts it into
    /// ModeDump: the DSP sends the samples as TraceData atoms and returns to ModeIdle. The
    /// payload is a run of 8-byte pairs (TraceResults code, value) like a status atom; each
    /// sample starts with DSP.Trace TRTimeStamp, and the result of channel TC&lt;x&gt; is
    /// TR&lt;x&gt; of the same subsystem, whose code gives the value type (int or float).
    /// </summary>
    public class DSPTraceClass : SubSystem
    {
        #region data members

        // the trace buffer: 2^21 samples (168 s at the full 12.5 kHz rate)
        private const int TraceBufferSize = 1 << 21;

        private DSPTraceParamsClass m_DSPTraceParams = new DSPTraceParamsClass();
        private TraceModes m_Mode = TraceModes.ModeIdle;
        private AtomHandler m_TraceAtomHandler = AtomHandler.Instance;

        // traced channel codes in the order they were switched on (the time stamp always first)
        private List<int> m_Channels = new List<int>();
        // result code -> channel code
        private Dictionary<int, int> m_ResultChannels = new Dictionary<int, int>();
        // channel code -> samples of the last dump
        private Dictionary<int, List<double>> m_Data = new Dictionary<int, List<double>>();
        private int[] m_DumpFileCodes = new int[0];
        private string[] m_DumpFileNames = new string[0];

        #endregion

        #region public properties

        public DSPTraceParamsClass DSPTraceParams
        {
            get { return m_DSPTraceParams; }
        }

        public TraceModes Mode
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_Mode;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_Mode = value;
                }
            }
        }

        /// <summary>
        /// The file written by the last Dump.
        /// </summary>
        public string LastTraceFileName { get; private set; }

        #endregion

        public DSPTraceClass()
        {
            ClearChannels();
        }

        #region SubSystem

        public override SS GetID()
        {
            return SS.SSDSPTrace;
        }

        public override void Configure(Config cfg)
        {
            m_IsConfigured = true;
        }

        public override void Init()
        {
            base.Init();
            // the DSP keeps the channels an earlier connection or test left on, and sends them in
            // every dump: each channel of the lexicon goes off, a command per channel area
            foreach (IGrouping<int, int> area in m_Lex.ByteCodes(ScannerLexicon.LexiconEntryGroup.TraceChannel)
                .Where(c => c != (int)TraceChannels.TCTimeStamp).GroupBy(c => c >> 8))
            {
                Command cmd = new Command(area.Key);
                foreach (int byteCode in area)
                {
                    cmd.AddParameter(byteCode, (int)ChannelModes.ChannelOff);
                }
                m_CmdManager.Send(cmd);
            }
            ClearChannels();
            m_IsInitialized = true;
        }

        public override void ShutDown()
        {
            base.ShutDown();
            m_IsInitialized = false;
        }

        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();
            Mode = (TraceModes)m_MyStatus.GetIntValue((int)TraceMode.Mode);
        }

        #endregion

        #region trace set-up

        /// <summary>
        /// Sends PreTriggerSize, PostTriggerSize and TraceRate; only while the trace is idle. Sizes
        /// beyond the trace buffer are cut to it: the dump takes what the DSP sends, at most that.
        /// </summary>
        public void SetTraceParams()
        {
            CheckLock();
            if (Mode != TraceModes.ModeIdle)
            {
                throw new ScannerException((int)Errs.CannotSetTraceParams, Mode);
            }
            if (DSPTraceParams.PreTriggerSize > TraceBufferSize)
            {
                Logger.Instance.Log((int)Info.PreTriggerSizeTooLarge, DSPTraceParams.PreTriggerSize, TraceBufferSize);
                DSPTraceParams.PreTriggerSize = TraceBufferSize;
            }
            if (DSPTraceParams.PostTriggerSize > TraceBufferSize - DSPTraceParams.PreTriggerSize)
            {
                Logger.Instance.Log((int)Info.PostTriggerSizeTooLarge, DSPTraceParams.PostTriggerSize, TraceBufferSize - DSPTraceParams.PreTriggerSize);
                DSPTraceParams.PostTriggerSize = TraceBufferSize - DSPTraceParams.PreTriggerSize;
            }
            Logger.Instance.Log((int)Info.SetDSPTraceParams, DSPTraceParams.PreTriggerSize, DSPTraceParams.PostTriggerSize, DSPTraceParams.TraceRate);
            Command cmd = new Command((int)PC.PCTraceParams);
            cmd.AddParameter((int)TraceParams.PreTriggerSize, DSPTraceParams.PreTriggerSize);
            cmd.AddParameter((int)TraceParams.PostTriggerSize, DSPTraceParams.PostTriggerSize);
            cmd.AddParameter((int)TraceParams.TraceRate, DSPTraceParams.TraceRate);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Switches a trace channel on; its samples come back under its TraceResults entry.
        /// </summary>
        public void SetTraceChannel(int byteCode)
        {
            CheckLock();
            int resultCode = ResultCode(byteCode);
            Logger.Instance.Log((int)Info.SetTraceChannelOn, m_Lex[byteCode].FQName);
            SendChannelMode(byteCode, ChannelModes.ChannelOn);
            if (!m_Channels.Contains(byteCode))
            {
                m_Channels.Add(byteCode);
                m_ResultChannels[resultCode] = byteCode;
            }
        }

        /// <summary>
        /// Switches a trace trigger (a TraceTriggers entry) on.
        /// </summary>
        public void SetTraceTrigger(int byteCode)
        {
            CheckLock();
            if (!m_Lex.ContainsByteCode(byteCode))
            {
                throw new ScannerException((int)Errs.ByteCodeNotInLexicon, byteCode);
            }
            Logger.Instance.Log((int)Info.SetTraceTriggerOn, m_Lex[byteCode].FQName);
            SendChannelMode(byteCode, ChannelModes.ChannelOn);
        }

        /// <summary>
        /// Names the columns of the dump file: codes[i] is written under names[i], in this order.
        /// </summary>
        public void SetDumpFileMap(int[] codes, string[] names)
        {
            Logger.Instance.Log((int)Info.SetTraceFileOutputMap, string.Join(",", names));
            m_DumpFileCodes = codes;
            m_DumpFileNames = names;
        }

        /// <summary>
        /// Switches every traced channel off, clears the dump file map and the trace buffer.
        /// </summary>
        public void Clear()
        {
            CheckLock();
            Logger.Instance.Log((int)Info.TurnOffAllTraceChannels);
            foreach (int byteCode in m_Channels.Where(c => c != (int)TraceChannels.TCTimeStamp))
            {
                SendChannelMode(byteCode, ChannelModes.ChannelOff);
            }
            Logger.Instance.Log((int)Info.ClearTraceFileOutputMap);
            ClearChannels();
            ClearTraceBuffer();
        }

        /// <summary>
        /// Empties the DSP's trace buffer: the trace goes back to idle. The samples of the last
        /// dump stay on the host (the scan tracking tests read them after this).
        /// </summary>
        public void ClearTraceBuffer()
        {
            CheckLock();
            ChangeMode(TraceModes.ModeIdle);
        }

        #endregion

        #region trace run

        public void Start()
        {
            CheckLock();
            ChangeMode(TraceModes.ModeTrace);
        }

        /// <summary>
        /// Triggers a running trace; the DSP completes it after the post-trigger samples. A trace
        /// that has already triggered is left to complete.
        /// </summary>
        public void Stop()
        {
            CheckLock();
            if (Mode == TraceModes.ModeTrace)
            {
                ChangeMode(TraceModes.ModeTriggered);
            }
        }

        /// <summary>
        /// Waits for the trace to complete, brings the samples to the host and writes them to
        /// fileName as tab-separated columns (the dump file map, else every traced channel), with
        /// a line of column names first when withHeader is set.
        /// </summary>
        public void Dump(string fileName, bool withHeader)
        {
            CheckLock();

            HWTimeOut completion = new HWTimeOut(ScannerTimeOut.Instance.TraceCompletion, (int)Errs.TraceCompletionTimedOut);
            while (Mode != TraceModes.ModeComplete)
            {
                m_StatusUpdEvt.WaitOne(200);
                completion.CheckTimeOut();
            }

            Logger.Instance.Log((int)Info.DumpingTrace, fileName);
            int samples = DSPTraceParams.PreTriggerSize + DSPTraceParams.PostTriggerSize;
            byte[] buffer = new byte[samples * m_Channels.Count * 8];
            ManualResetEvent dataReady = m_TraceAtomHandler.TraceAtom.SetupForReceiving(buffer);
            try
            {
                ChangeMode(TraceModes.ModeDump);
                if (!dataReady.WaitOne((int)(ScannerTimeOut.Instance.TraceData * 1000.0)))
                {
                    throw new ScannerException((int)Errs.DumpMethodTimedOutWaitOnTrace);
                }
            }
            finally
            {
                m_TraceAtomHandler.TraceAtom.CleanUp();
            }
            if (Mode != TraceModes.ModeDump && Mode != TraceModes.ModeIdle)
            {
                throw new ScannerException((int)Errs.DumpUnexpectedModeChange, Mode);
            }

            foreach (int byteCode in m_Channels)
            {
                m_Data[byteCode] = new List<double>();
            }
            for (int pos = 0; pos + 8 <= buffer.Length; pos += 8)
            {
                int resultCode = BitConverter.ToInt32(buffer, pos);
                if (resultCode == 0)
                {
                    break;      // end of the samples sent
                }
                int byteCode;
                if (m_ResultChannels.TryGetValue(resultCode, out byteCode))
                {
                    m_Data[byteCode].Add(IsFloat(resultCode) ? (double)BitConverter.ToSingle(buffer, pos + 4) : BitConverter.ToInt32(buffer, pos + 4));
                }
            }

            WriteTraceFile(fileName, withHeader);
            LastTraceFileName = fileName;
        }

        #endregion

        #region trace data

        public List<double> GetChannelAsDouble(int byteCode)
        {
            return new List<double>(Samples(byteCode));
        }

        /// <summary>
        /// Reads a channel from a trace file written with a header (null: the last dump).
        /// </summary>
        public List<double> GetChannelAsDouble(int byteCode, string traceFileName)
        {
            if (traceFileName == null)
            {
                return GetChannelAsDouble(byteCode);
            }
            string column = ColumnName(byteCode);
            string[] lines = File.ReadAllLines(traceFileName);
            int index = lines.Length > 0 ? Array.IndexOf(lines[0].Split('\t'), column) : -1;
            if (index < 0)
            {
                throw new ScannerException((int)Errs.TraceColNotInTraceFile, column, traceFileName);
            }
            return lines.Skip(1).Select(l => double.Parse(l.Split('\t')[index], CultureInfo.InvariantCulture)).ToList();
        }

        public List<int> GetChannelAsInt(int byteCode)
        {
            List<double> samples = Samples(byteCode);
            if (IsFloat(ResultCode(byteCode)))
            {
                throw new ScannerException((int)Errs.TCValuesNotInts, m_Lex[byteCode].FQName);
            }
            return samples.Select(v => (int)v).ToList();
        }

        /// <summary>
        /// The samples as text; an int sample that is a lexicon code (a mode or state) gives its name.
        /// </summary>
        public List<string> GetChannelAsString(int byteCode)
        {
            List<double> samples = Samples(byteCode);
            if (IsFloat(ResultCode(byteCode)))
            {
                return samples.Select(v => v.ToString(CultureInfo.InvariantCulture)).ToList();
            }
            return samples.Select(v => m_Lex.ContainsByteCode((int)v) ? m_Lex[(int)v].Name : ((int)v).ToString()).ToList();
        }

        /// <summary>
        /// Plots columns of a tab-separated trace file (first line: column names) against its
        /// first column with the program's gnuplot plot (Stats.Plot): column yColumns[i] (1-based)
        /// times yScales[i]. A bare file name is the file beside the last dump (the test's output
        /// folder, where HWTestLibSupport.DumpTraceData writes).
        /// </summary>
        public void PlotTraceData(string dataFileName, int[] yColumns, double[] yScales, string yLabel, bool interactive, bool showFile)
        {
            if (LastTraceFileName != null && Path.GetFileName(dataFileName) == dataFileName)
            {
                dataFileName = LastTraceFileName.Substring(0, LastTraceFileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1) + dataFileName;
            }
            string[] lines = File.ReadAllLines(dataFileName).Where(l => l.Trim().Length > 0).ToArray();
            string[] names = lines[0].Split('\t');
            List<double[]> rows = lines.Skip(1).Select(l => l.Split('\t').Select(c => double.Parse(c, CultureInfo.InvariantCulture)).ToArray()).ToList();
            List<double[]> columns = yColumns.Select((c, i) => rows.Select(r => r[c - 1] * yScales[i]).ToArray()).ToList();
            string[] header = new string[] { names[0] }.Concat(yColumns.Select(c => names[c - 1])).ToArray();
            Stats.Plot(columns, rows.Select(r => r[0]).ToArray(), Path.ChangeExtension(dataFileName, null), names[0], yLabel, header, interactive, showFile);
        }

        #endregion

        #region private methods

        private void ClearChannels()
        {
            m_Channels.Clear();
            m_ResultChannels.Clear();
            m_Data.Clear();
            m_DumpFileCodes = new int[0];
            m_DumpFileNames = new string[0];
            // the DSP sends the time stamp of every sample
            m_Channels.Add((int)TraceChannels.TCTimeStamp);
            m_ResultChannels[(int)TraceResults.TRTimeStamp] = (int)TraceChannels.TCTimeStamp;
        }

        /// <summary>
        /// The TraceResults entry of a TraceChannels entry: TC&lt;x&gt; -> TR&lt;x&gt; of the same subsystem.
        /// </summary>
        private int ResultCode(int byteCode)
        {
            if (m_Lex.ContainsByteCode(byteCode))
            {
                string resultName = m_Lex[byteCode].FQName.Replace(".TraceChannels.TC", ".TraceResults.TR");
                if (m_Lex.ContainsFQName(resultName))
                {
                    return m_Lex[resultName].ByteCode;
                }
            }
            throw new ScannerException((int)Errs.ByteCodeNotInLexicon, byteCode);
        }

        private static bool IsFloat(int resultCode)
        {
            return (resultCode & ScannerLexicon.TypeMaskBits) == ScannerLexicon.FloatMask;
        }

        private List<double> Samples(int byteCode)
        {
            List<double> samples;
            if (!m_Data.TryGetValue(byteCode, out samples))
            {
                throw new ScannerException((int)Errs.ChannelNotTraced, m_Lex.ContainsByteCode(byteCode) ? m_Lex[byteCode].FQName : byteCode.ToString());
            }
            return samples;
        }

        private string ColumnName(int byteCode)
        {
            int index = Array.IndexOf(m_DumpFileCodes, byteCode);
            if (index >= 0 && index < m_DumpFileNames.Length)
            {
                return m_DumpFileNames[index];
            }
            return m_Lex.ContainsByteCode(byteCode) ? m_Lex[byteCode].Name : byteCode.ToString();
        }

        private void WriteTraceFile(string fileName, bool withHeader)
        {
            List<int> columns = m_DumpFileCodes.Length > 0 ? m_DumpFileCodes.ToList() : m_Channels;
            using (StreamWriter writer = new StreamWriter(fileName))
            {
                if (withHeader)
                {
                    writer.WriteLine(string.Join("\t", columns.Select(c => ColumnName(c))));
                }
                List<List<double>> data = columns.Select(c => Samples(c)).ToList();
                // a mode or sub-state sample is written as its lexicon name, as the scripts read it
                List<bool> named = columns.Select(c => c != (int)TraceChannels.TCTimeStamp && !IsFloat(ResultCode(c))).ToList();
                int rows = data.Count > 0 ? data.Max(d => d.Count) : 0;
                for (int row = 0; row < rows; row++)
                {
                    writer.WriteLine(string.Join("\t", data.Select((d, i) => row >= d.Count ? ""
                        : named[i] && m_Lex.ContainsByteCode((int)d[row]) ? m_Lex[(int)d[row]].FQName : d[row].ToString("R", CultureInfo.InvariantCulture))));
                }
            }
        }

        private void SendChannelMode(int byteCode, ChannelModes channelMode)
        {
            Command cmd = new Command(byteCode >> 8);
            cmd.AddParameter(byteCode, (int)channelMode);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Trace runs Idle -> Trace -> Triggered -> Complete -> Dump -> Idle; Idle may always be
        /// commanded, and a new trace may start over a completed one.
        /// </summary>
        private void CheckStateTransition(TraceModes newMode)
        {
            if (!m_IsConfigured)
            {
                throw new ScannerException((int)Errs.ModeChangeWhenNotConfigured);
            }
            bool okTransition = true;
            switch (newMode)
            {
                case TraceModes.ModeTrace: okTransition = (Mode == TraceModes.ModeIdle || Mode == TraceModes.ModeComplete); break;
                case TraceModes.ModeTriggered: okTransition = (Mode == TraceModes.ModeTrace); break;
                case TraceModes.ModeDump: okTransition = (Mode == TraceModes.ModeComplete); break;
            }
            if (!okTransition)
            {
                throw new ScannerException((int)Errs.IllegalModeChange, Mode, newMode);
            }
        }

        private void ChangeMode(TraceModes newMode)
        {
            CheckStateTransition(newMode);
            Logger.Instance.Log((int)Info.ChangeMode, m_Lex[(int)newMode].Name);
            Command cmd = new Command((int)PC.PCTraceMode);
            cmd.AddParameter((int)TraceMode.Mode, (int)newMode);
            m_CmdManager.Send(cmd);
            new HWTimeOut(2).WaitOnTicks();
        }

        #endregion

        #region Message Logging

        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            LogMsg.LogScope scope = LogMsg.LogScope.Subsystem;
            LogMsg.LogLevel level = LogMsg.LogLevel.Info;
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.SetDSPTraceParams, "Setting trace params: PreTriggerSize='{0}'; PostTriggerSize='{1}'; TraceRate='{2}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.SetTraceChannelOn, "Turning on trace channel '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.SetTraceTriggerOn, "Turning on trace trigger '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.ChangeMode, "Placing DSP trace into mode '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.TurnOffAllTraceChannels, "Turning off all trace channels."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.ClearTraceFileOutputMap, "Clearing the trace file output map."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.SetTraceFileOutputMap, "Setting the trace file output map: '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.DumpingTrace, "Dumping trace to file '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.PreTriggerSizeTooLarge, "PreTriggerSize '{0}' exceeds the trace buffer: using '{1}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.PostTriggerSizeTooLarge, "PostTriggerSize '{0}' exceeds the rest of the trace buffer: using '{1}'."));

            level = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.CannotSetTraceParams, "Set trace params failed: Trace mode '{0}' is not idle."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.ByteCodeNotInLexicon, "Trace failed: Code '{0}' is not a trace channel of the lexicon."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.ChannelNotTraced, "Get trace data failed: Channel '{0}' was not traced."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.TCValuesNotInts, "Get trace data failed: Channel '{0}' does not hold integer values."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.TraceColNotInTraceFile, "Get trace data failed: Column '{0}' is not in trace file '{1}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.TraceCompletionTimedOut, "Trace dump failed: The trace did not complete within the timeout period."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.DumpMethodTimedOutWaitOnTrace, "Trace dump failed: Trace data did not arrive within the timeout period."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.DumpUnexpectedModeChange, "Trace dump failed: Unexpected change to mode '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.ModeChangeWhenNotConfigured, "Trace mode change failed: Trace is not configured."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.IllegalModeChange, "Trace mode change failed: Illegal transition requested from '{0}' to '{1}'."));
        }

        #endregion
    }
}
