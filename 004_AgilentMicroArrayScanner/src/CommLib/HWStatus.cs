/*
 * Keeps the latest scanner status as a flat buffer of 8-byte code/value slots, one slot per status
 * bytecode that the lexicon lists. UpdateStatus runs for each incoming status atom: under a write
 * lock it copies in the values for known codes, counts the atom and stamps the time, then runs
 * each subscriber's callback and signals its event. GetStatus copies the buffer out under a read
 * lock into a Status object, which decodes it. HWTimeOut uses the atom count and time stamp to
 * wait for a number of updates or for a deadline measured on status arrival time. It throws once
 * updates have stopped for longer than the connection time-out.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.HWStatus;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.CommLib
{
    /// <summary>
    /// Maintains the current scanner status.
    /// </summary>
    public class HWStatus
    {
        /// <summary>
        /// Called with no arguments after each stored update; the subscriber reads the values back
        /// through GetStatus.
        /// </summary>
        public delegate void StatusCallback();

        private const int StatusUpdateFailedError = 201785604;
        private const int UnknownByteCodeError = 201785626;

        /// <summary>
        /// Guards m_StatusBuffer, m_lastScanAtom and the counters between the UpdateStatus writer
        /// and GetStatus readers; m_DictionaryLock separately guards the two subscriber tables.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim m_RWL = new System.Threading.ReaderWriterLockSlim();
        private Dictionary<SS, StatusCallback> m_CallbackDictionary = new Dictionary<SS, StatusCallback>();
        /// <summary>
        /// Keyed by the subsystem's int value, with one event per subscribed subsystem.
        /// </summary>
        private Dictionary<int, AutoResetEvent> m_EventDict = new Dictionary<int, AutoResetEvent>();
        private readonly object m_DictionaryLock = new object();

        public TimeSpan DSPUpTimeStamp { get; private set; }
        public DateTime LastStatusTime { get; private set; }
        public long NumAtomsReceived { get; private set; }
        public bool IsAlive
        {
            get
            {
                // LastStatusTime starts as DateTime.MinValue, so before the first status update
                // this is false, and HWTimeOut throws at once.
                return (DateTime.Now - LastStatusTime).TotalSeconds < ScannerTimeOut.Instance.Connection;
            }
        }
        public int StatusBufferSize { get; private set; }

        /// <summary>
        /// Maps each status bytecode to the offset of its 4 value bytes in m_StatusBuffer, which
        /// sit 4 bytes past the code itself.
        /// </summary>
        private Dictionary<int, int> m_BufferMap;
        private byte[] m_StatusBuffer;
        private List<int> m_StatusKeys;
        private ScanAtom m_lastScanAtom;

        private static readonly object m_InstanceLock = new object();
        private static HWStatus m_Instance;
        public static HWStatus Instance
        {
            get
            {
                // Created lazily under a lock so concurrent first calls share one instance; the
                // constructor reads the lexicon, so the lexicon must be ready before first use.
                lock (m_InstanceLock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new HWStatus();
                        return m_Instance;
                    }
                    else
                    {
                        return m_Instance;
                    }
                }
            }
        }
        
        private HWStatus()
        {
            m_BufferMap = new Dictionary<int, int>();
            m_StatusKeys = ScannerLexicon.Instance.ByteCodes(ScannerLexicon.LexiconEntryGroup.Status);
            m_lastScanAtom = null;
            // Two ints per key, so 3 status bytecodes give 3 * 2 * 4 = 24 bytes.
            StatusBufferSize = m_StatusKeys.Count * 2 * sizeof(int);
            m_StatusBuffer = new byte[StatusBufferSize];

            SetupBufferMap();
        }

        public bool GetStatus(Status statusObj)
        {
            const int tryLockDuration = 50; // ms
            // Waits at most 50 ms; when it returns false, statusObj's buffer keeps whatever it
            // held before.
            if (m_RWL.TryEnterReadLock(tryLockDuration))
            {
                try
                {
                    // The map is shared by reference rather than copied; only the value bytes are
                    // copied, so statusObj.StatusBuffer must be at least StatusBufferSize long.
                    statusObj.BufferMap = m_BufferMap;
                    m_StatusBuffer.CopyTo(statusObj.StatusBuffer, 0);
                }
                finally
                {
                    m_RWL.ExitReadLock();
                }
                
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool UpdateStatus(ScanAtom lastScanAtom, byte[] latestStatus)
        {
            const int tryLockDuration = 50; // ms
            // If the lock cannot be taken within 50 ms, the update is dropped: it is logged, but
            // not counted, and no subscriber is notified.
            if (m_RWL.TryEnterWriteLock(tryLockDuration))
            {
                try
                {
                    m_lastScanAtom = lastScanAtom;
                    DSPUpTimeStamp = m_lastScanAtom.TS;

                    int bCode = 0;
                    int bLoc = 0;
                    // The incoming status is a run of 8-byte code/value pairs, as many as the atom
                    // carries (the reader's buffer is reused and longer). Codes that are not in
                    // the map are skipped, and only the 4 value bytes are copied into the slot.
                    for (int bytePos = 0; bytePos < m_lastScanAtom.Length * 4 - ScanAtom.HeaderLen; bytePos += 2 * sizeof(int))
                    {
                        // For example, a Length of 13 words is 52 bytes; less the 36-byte header
                        // that leaves 16, so pairs are read at bytePos 0 and 8.
                        bCode = BitConverter.ToInt32(latestStatus, bytePos);
                        if (m_BufferMap.ContainsKey(bCode))
                        {
                            bLoc = m_BufferMap[bCode];
                            for (int i = 0; i < sizeof(int); i++)
                            {
                                m_StatusBuffer[bLoc + i] = latestStatus[bytePos + 4 + i];
                            }
                        }
                    }

                    NumAtomsReceived++;
                    LastStatusTime = DateTime.Now;
                }
                finally
                {
                    m_RWL.ExitWriteLock();
                }

                // Callbacks run after the write lock is released, so a callback that calls
                // GetStatus does not wait on the update that triggered it.
                lock (m_DictionaryLock)
                {
                    // Iterates over a copy of the keys, and this lock is re-entrant on the same
                    // thread, so a callback that calls Subscribe or Unsubscribe does not break the
                    // loop; TryGetValue skips any entry removed in the meantime.
                    foreach (SS ss in new List<SS>(m_CallbackDictionary.Keys))
                    {
                        StatusCallback cb;
                        if (m_CallbackDictionary.TryGetValue(ss, out cb) && cb != null)
                        {
                            cb.Invoke();
                        }
                    }

                    // Events are set only after every callback has run, and only for subsystems
                    // that still have a callback entry.
                    foreach (SS ss in m_CallbackDictionary.Keys)
                    {
                        if (m_EventDict.ContainsKey((int)ss))
                        {
                            m_EventDict[(int)ss].Set();
                        }
                    }
                }
                
                return true;
            }
            else
            {
                Logger.Instance.Log(StatusUpdateFailedError);
                return false;
            }
        }

        public AutoResetEvent Subscribe(SS subsystem, StatusCallback callback)
        {
            lock (m_DictionaryLock)
            {
                // Subscribing again replaces the callback and creates a new event, so a handle
                // returned by an earlier call is no longer signalled.
                if (m_CallbackDictionary.ContainsKey(subsystem))
                {
                    m_CallbackDictionary[subsystem] = callback;
                }
                else
                {
                    m_CallbackDictionary.Add(subsystem, callback);
                }
                
                if (m_EventDict.ContainsKey((int)subsystem))
                {
                    m_EventDict[(int)subsystem] = new AutoResetEvent(false);
                }
                else
                {
                    m_EventDict.Add((int)subsystem, new AutoResetEvent(false));
                }
            }
            return m_EventDict[(int)subsystem];
        }

        public void Unsubscribe(SS subsystem)
        {
            lock (m_DictionaryLock)
            {
                // Removes both entries; the event object itself is not closed.
                if (m_EventDict.ContainsKey((int)subsystem))
                {
                    m_EventDict.Remove((int)subsystem);
                }
                if (m_CallbackDictionary.ContainsKey(subsystem))
                {
                    m_CallbackDictionary.Remove(subsystem);
                }
            }
        }
        
        private void SetupBufferMap()
        {
            // Writes each key's code into its slot and zeroes the value: keys [A, B] put A at 0
            // with its value at 4, and B at 8 with its value at 12, so the map holds A→4 and B→12.
            int bufferPos = 0;
            byte[] bytecode;
            byte[] initialValue;
            foreach (int bytecodeVal in m_StatusKeys)
            {
                bytecode = BitConverter.GetBytes(bytecodeVal);
                initialValue = BitConverter.GetBytes((int)0);
                bytecode.CopyTo(m_StatusBuffer, bufferPos);
                bufferPos += 4;
                m_BufferMap.Add(bytecodeVal, bufferPos);
                initialValue.CopyTo(m_StatusBuffer, bufferPos);
                bufferPos += 4;
            }
        }

        /// <summary>
        /// Constructs log message objects for each log
        /// message supported by the logging mechanism.</summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            const LogMsg.LogScope pc = LogMsg.LogScope.PC;
            const LogMsg.LogLevel log = LogMsg.LogLevel.Warning;

            LogMsgs.Add(new LogMsg(log, pc, StatusUpdateFailedError,
                "Status update failed: Could not acquire lock."));

            LogMsgs.Add(new LogMsg(log, pc, UnknownByteCodeError,
                "Status update failed: Status contained an unknown bytecode."));

            // ConnectionTimedOut is the code HWTimeOut throws when status updates stop arriving.
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Log, pc, (int)Errors.ConnectionTimedOut,
                "Connection timed out."));
        }
    }
    
    public class HWTimeOut
    {
        /// <summary>
        /// Target count of received atoms for WaitOnTicks; only the statusTicks constructor sets
        /// it.
        /// </summary>
        private long m_waitAtomCt;
        /// <summary>
        /// Deadline in DateTime ticks, compared with the time of the latest status rather than with
        /// the clock.
        /// </summary>
        private long m_TimeOutTicks;
        private int m_TimeOutErrorByteCode;
        private object[] m_TimeOutErrorParams;

        public bool CheckTimeOut()
        {
            if (!HWStatus.Instance.IsAlive)
            {
                throw new ScannerException((int)Errors.ConnectionTimedOut);
            }
            // Past the deadline it throws the stored error, or returns false when that code is 0;
            // it returns true while the latest status is still before the deadline.
            if (HWStatus.Instance.LastStatusTime.Ticks > m_TimeOutTicks)
            {
                if (m_TimeOutErrorByteCode != 0)
                {
                    throw new ScannerException(m_TimeOutErrorByteCode, m_TimeOutErrorParams);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        public void WaitOnTicks()
        {
            // Polls every 10 ms; if status stops arriving, the wait ends as CheckTimeOut does,
            // with a connection time-out.
            while (HWStatus.Instance.NumAtomsReceived < m_waitAtomCt)
            {
                if (!HWStatus.Instance.IsAlive)
                {
                    throw new ScannerException((int)Errors.ConnectionTimedOut);
                }
                System.Threading.Thread.Sleep(10);
            }
        }
        public HWTimeOut(int statusTicks)
        {
            // For example, 5 ticks with 100 atoms already received makes WaitOnTicks return once
            // the count reaches 105.
            m_waitAtomCt = statusTicks + HWStatus.Instance.NumAtomsReceived;
        }
        public HWTimeOut(double timeOutInterval, int timeOutErrorByteCode, params object[] timeOutErrorParams)
        {
            // For example, a timeOutInterval of 2.5 s adds 2.5 * 10,000,000 = 25,000,000 ticks to
            // the last status time.
            const int oneSecToTicks = 1000 * 1000 * 10; // = * 1000 to convert to ms
                                                        // * 1000 to convert to us
                                                        // * 10 to convert to ticks
            m_TimeOutTicks = HWStatus.Instance.LastStatusTime.Ticks + (long)(timeOutInterval * oneSecToTicks);
            m_TimeOutErrorByteCode = timeOutErrorByteCode;
            m_TimeOutErrorParams = timeOutErrorParams;
        }
    }
}
