/*
 * A single instance reads atoms from the scanner connection on one background thread and routes
 * each by type, while a second thread sends a watchdog command every few seconds. Create stores
 * the connection and builds both threads, WaitForAtoms starts them and blocks until the
 * received-atom count moves, and StopAtomHandler clears the shared keep-alive flag and joins them.
 * The reader takes a 36-byte header and builds a ScanAtom from it. It then either reads a status
 * payload into a private buffer for HWStatus, or hands the connection to one of four
 * AtomBufferHandler instances that read the payload themselves. Both loops end on a CommLayer
 * failure, on an exception, or when the flag is cleared.
 */
using System;
using System.Threading;
using System.Linq;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using System.Diagnostics;

namespace Agilent.MicroArrayScanner.CommLib
{
    public class AtomHandler
    {
        // set up a network connection
        private CommLayer m_Connection;
        /// <summary>
        /// Loop flag shared by both threads; WaitForAtoms and GetAtomsThread set it true, and
        /// StopAtomHandler sets it false so that each loop ends after its current pass.
        /// </summary>
        private bool m_keepAlive = true;
        /// <summary>
        /// Starts at construction time, so the first KeepAliveOnOS call comes about 60 seconds
        /// later, and then at most once per 60 seconds.
        /// </summary>
        protected DateTime m_LastKeepAliveOnOSTime = DateTime.Now;

        private int m_wdInterval = -1;
        public int WatchDogInterval
        {
            get { return m_wdInterval; }
            set
            {
                if(value > 0)
                {
                    // Positive values are raised to at least the 60000 minimum: 5000 becomes
                    // 60000, while 90000 stays 90000.
                    m_wdInterval = value > m_wdMinInterval ? value : m_wdMinInterval;
                }
                else
                {
                    // Zero or negative input stores -1 rather than the raw value.
                    m_wdInterval = -1;
                }
            }
        }
        /// <summary>
        /// Set true by the reader thread on a read exception or on a silence longer than the
        /// connection timeout; only the private constructor, which runs once, sets it false, so
        /// once set it stays set.
        /// </summary>
        public static bool StatusCommunicationFailure { get; private set; }

        // buffers shared by multiple threads
        private byte[] m_atomHeader;
        /// <summary>
        /// Sized at twice HWStatus.StatusBufferSize; a status atom with a larger payload is
        /// rejected rather than read.
        /// </summary>
        private byte[] m_statusAtomBuffer;

        // handle atoms in a thread
        private ThreadStart m_TS;
        private Thread m_NetworkThread;
        private ThreadStart m_TSWatchDog;
        private Thread m_NetworkThreadWatchDog;

        private const int m_wdMinInterval = 60000;

        /// <summary>
        /// One handler per routed atom type; the reader writes into whatever buffer a client has
        /// attached through SetupForReceiving, and discards data when none is attached.
        /// </summary>
        public AtomBufferHandler TraceAtom = new AtomBufferHandler();
        public AtomBufferHandler LineDataAtom = new AtomBufferHandler();
        public AtomBufferHandler CalibDataAtom = new AtomBufferHandler();
        public AtomBufferHandler ByteDataAtom = new AtomBufferHandler();

        // Singleton implementation
        private static Object m_InstanceLock = new Object();
        private static AtomHandler m_Instance;
        public static AtomHandler Instance
        {
            get
            {
                // The lock makes creation happen once even if several threads ask at the same
                // time.
                lock (m_InstanceLock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new AtomHandler();
                        return m_Instance;
                    }
                    else
                    {
                        return m_Instance;
                    }
                }
            }
        }

        /// <summary>
        /// Must run before WaitForAtoms, which starts the threads built here. It returns the
        /// singleton, and a second call replaces both thread objects and the connection.
        /// </summary>
        public AtomHandler Create(CommLayer connection)
        {
            m_Connection = connection;
            m_TS = new ThreadStart(GetAtomsThread);
            m_NetworkThread = new Thread(m_TS);
            m_NetworkThread.Name = "NetworkRead";
            m_TSWatchDog = new ThreadStart(SendWatchDogKickThread);
            m_NetworkThreadWatchDog = new Thread(m_TSWatchDog);
            m_NetworkThreadWatchDog.Name = "WatchDogThread";
            return Instance;
        }

        private AtomHandler()
        {
            m_atomHeader = new byte[36];
            m_statusAtomBuffer = new byte[HWStatus.Instance.StatusBufferSize * 2];
            StatusCommunicationFailure = false;
        }

        // Kick off the thread that processes incoming atoms
        public void WaitForAtoms()
        {
            // Snapshot taken before the threads start, so any change afterwards proves that an
            // atom arrived.
            long initialAtomCount = HWStatus.Instance.NumAtomsReceived;
            m_keepAlive = true;
            m_NetworkThread.Start();
            m_NetworkThreadWatchDog.Start();

            // set to timeout in 1 seconds
            Int32 numCheck = 0;

            // wait until a status atom is read from the FPGA
            do
            {
                Thread.Sleep(10);
                numCheck++;
                // 100 polls of 10 ms give a limit of at least one second before throwing
                // 201719809.
                if (numCheck > 100)
                {
                    throw new ScannerException(201719809);
                }
            }
            while (initialAtomCount == HWStatus.Instance.NumAtomsReceived);
        }

        public void StopAtomHandler()
        {
            m_keepAlive = false;

            // Each thread gets up to 2 seconds to see the cleared flag before it is aborted, so a
            // stop can take about 4 seconds.
            if (!m_NetworkThread.Join(2000))
            {
                m_NetworkThread.Abort();
            }
            if (!m_NetworkThreadWatchDog.Join(2000))
            {
                m_NetworkThreadWatchDog.Abort();
            }
        }

        /// <summary>
        /// Registers the texts and levels for the log ids used in this class; FillBuffer in
        /// AtomBufferHandler also logs 201720068 and 201720069.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            LogMsg.LogScope localScope = LogMsg.LogScope.Local;
            LogMsg.LogLevel logLevel = LogMsg.LogLevel.Trace;
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201720065, "Atom read thread initializing."));
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201720067, "Atom read failed: Invalid atom type '{0:X}' was read from the network and discarded."));
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201720068, "AtomHandler received an atom of type '{0}' but the buffer needed to receive that atom was not initialized."));
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201720069, "AtomHandler received an atom (or atom sequence) of type '{0}' that has more data than the buffer -- discarding '{1}' bytes."));

            logLevel = LogMsg.LogLevel.Debug;
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201720066, "Status update failed."));

            logLevel = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201719809, "AtomHandler failed to start."));
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201719810, "Watchdog command failed: '{0}'."));
        }

        private void SendWatchDogKickThread()
        {
            while (m_keepAlive)
            {

                try
                {
                    // Returns directly, so the exit message below is not printed on this path.
                    if (CommLayer.CommunicationFailure)
                        return;
                    KickWatchdog();
                    if ((DateTime.Now - m_LastKeepAliveOnOSTime).TotalSeconds >= 60.0)
                    {
                        Utils.KeepAliveOnOS(true);
                        m_LastKeepAliveOnOSTime = DateTime.Now;
                    }
                    // With a 5-second sleep the watchdog command goes out about every 5 seconds
                    // while sending is allowed.
                    Thread.Sleep(5000);
                }                
                catch (Exception)
                {
                    // KickWatchdog logs its own exceptions, so an exception reaching here comes
                    // from KeepAliveOnOS or the sleep, and it ends the thread.
                    break;
                }
            }
            Console.WriteLine("Exiting Watchdog thread");
        }

        public void KickWatchdog()
        {
            try
            {
                // While sending is disabled the kick is skipped quietly and the loop tries again
                // on its next pass.
                if (!CommandMgr.Instance.AllowSend)
                    return;
                // Recomputed on each kick, so a changed timeout takes effect; the value is scaled
                // by 1000 and clamped, so a timeout of 30 gives 30000, which becomes 60000.
                WatchDogInterval = (int)(ScannerTimeOut.Instance.WatchDogTimeOut * 1000.0);
                Command cmd = new Command(8257794);
                cmd.AddParameter(2113995265, WatchDogInterval);
                // Sent without waiting for an ack, but Send still takes the command mutex, so this
                // call can wait up to 20 seconds behind another command.
                CommandMgr.Instance.Send(cmd, false);
            }
            catch (Exception e)
            {
                Logger.Instance.Log(201719810, new object[] { e.Message });
            }
        }

        // This thread is responsible for reading atoms from the incoming data stream and filling the approriate buffers
        private void GetAtomsThread()
        {
            Int32 bytesRead = 0;
            ScanAtom thisAtom = null;

            Logger.Instance.Log(201720065);
            Stopwatch Timer = new Stopwatch();

            // start reading:
            m_keepAlive = true;
            // The reader must be prepared before the first DataAvaliable or Read call in the loop.
            m_Connection.SetupReader();
            while (m_keepAlive)
            {
                try
                {
                    if (CommLayer.CommunicationFailure)
                        return;
                    // if there's an atom header in the TCP stream then read it:
                    if (m_Connection.DataAvaliable() >= 36)
                    {
                        // Read in the atom header
                        bytesRead = m_Connection.Read(m_atomHeader, 0, 36);

                        // Read can return fewer bytes than asked, so the header is completed in
                        // pieces until all 36 bytes are present.
                        while (bytesRead < 36)
                        {
                            bytesRead += m_Connection.Read(m_atomHeader, bytesRead, 36 - bytesRead);
                        }

                        // Used the packed header to set up an atom
                        thisAtom = new ScanAtom(m_atomHeader);

                        // route the atom to the correct buffer based on atom type
                        if (thisAtom.Type == AtomType.Status)
                        {
                            // Length counts 4-byte words, including the 36-byte header; for
                            // example, Length 20 gives 80 - 36 = 44 payload bytes.
                            int statusDataSize = thisAtom.Length * 4 - 36;
                            if (statusDataSize < 0 || statusDataSize > m_statusAtomBuffer.Length)
                            {
                                // the atom length does not fit the status buffer - discard the bits & log the problem
                                Logger.Instance.Log(201720066);
                                // With no trusted payload size, the atom boundary is lost, so the
                                // rest of the stream is dropped instead of being parsed as further
                                // headers.
                                m_Connection.ClearStream();
                            }
                            else
                            {
                                // Read in the rest of the atom
                                bytesRead = m_Connection.Read(m_statusAtomBuffer, 0, statusDataSize);

                                while (bytesRead < statusDataSize)
                                {
                                    bytesRead += m_Connection.Read(m_statusAtomBuffer, bytesRead, statusDataSize - bytesRead);
                                }
                                // The status buffer is reused for each status atom, so
                                // UpdateStatus gets it while no other status read is in progress
                                // on this thread.
                                if (!HWStatus.Instance.UpdateStatus(thisAtom, m_statusAtomBuffer))
                                {
                                    Logger.Instance.Log(201720066);
                                }
                            }
                        }
                        else if (thisAtom.Type == AtomType.TraceData)
                        {
                            // FillBuffer reads the payload itself, including any part it discards,
                            // so the stream is left at the next header.
                            TraceAtom.FillBuffer(m_Connection, thisAtom);
                        }
                        else if (thisAtom.Type == AtomType.LineData)
                        {
                            LineDataAtom.FillBuffer(m_Connection, thisAtom);
                        }
                        else if (thisAtom.Type == AtomType.RawData)
                        {
                            CalibDataAtom.FillBuffer(m_Connection, thisAtom);
                        }
                        else if (thisAtom.Type == AtomType.ByteData)
                        {
                            ByteDataAtom.FillBuffer(m_Connection, thisAtom);
                        }
                        else   // if the atom is invalid, then discard the bits & log the problem
                        {
                            Logger.Instance.Log(201720067, new Object[] { thisAtom.Type });
                            // As with a bad status length, an unknown type leaves the payload size
                            // untrusted, so the stream is cleared.
                            m_Connection.ClearStream();
                        }

                        // Restarted after each atom, so the timer measures time since the last
                        // atom; before the first atom it is not running and no failure can be
                        // flagged. The check below uses whole seconds: with a Connection value of
                        // 5, 5999 ms gives 5 and passes, and failure is flagged from 6000 ms.
                        Timer.Reset();
                        Timer.Start();
                    }
                    else
                    {
                        // if no data then sleep to let other threads do work
                        if (Timer.IsRunning && Timer.ElapsedMilliseconds / 1000 > ScannerTimeOut.Instance.Connection)
                            StatusCommunicationFailure = true;

                        Thread.Sleep(1);
                    }
                }
                catch (Exception e)
                {
                    // After StopAtomHandler clears the flag, exceptions from aborting or closing
                    // are expected, so only exceptions during normal running are reported and
                    // flagged; either way the loop ends.
                    if (m_keepAlive)
                    {
                        Console.WriteLine("Atom Handler read failed: " + e.Message);
                        StatusCommunicationFailure = true;
                    }
                    break;
                }
            }// end while m_keepAlive

            Console.WriteLine("Exiting Atom Handler");
        }	// end getAtomsThread

    }	// end AtomHandler class
}	// end namespace
