/*
 * Owns the command channel to the scanner as a lazily created singleton. Init connects the
 * CommLayer, subscribes to a status event from HWStatus, starts the AtomHandler threads and only
 * then enables sending. Send takes a mutex, wraps the command payload in an atom with a new
 * sequence number, and writes it. When asked to wait, it polls the status until that sequence
 * number is reported, then throws on a nonzero error code, returns, or throws when the ack timer
 * expires. The mutex taken in Send is released inside SendCmdBytes on each exit path. ShutDown
 * stops the atom threads before it disconnects.
 */
using System;
using System.Linq;
using System.Threading;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.CommLib
{
    public class CommandMgr
    {
        // Singleton implementation
        private static Object m_InstanceLock = new Object();
        private static CommandMgr m_Instance;
        public static CommandMgr Instance
        {
            get
            {
                lock (m_InstanceLock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new CommandMgr();
                        return m_Instance;
                    }
                    else
                    {
                        return m_Instance;
                    }
                }
            }
        }

        // Status related members
        private CommLayer m_Connection;
        private HWStatus m_Status;
        private Status m_LocalStatus;
        private AutoResetEvent m_StatusEvent;
        /// <summary>
        /// Serializes callers, including the watchdog thread; a Mutex must be released by the
        /// thread that acquired it, and Send and SendCmdBytes run on the same calling thread.
        /// </summary>
        private Mutex m_CommandChannelMutex = new Mutex();
        private AtomHandler m_AtomHandler;
        private DateTime m_StartingTime;
        /// <summary>
        /// Advanced once for each command atom and compared with the sequence number reported in
        /// status to match an ack to its command.
        /// </summary>
        public int AtomSequence
        {
            get;
            protected set;
        }
        private ScannerLexicon m_Lex;
        /// <summary>
        /// Starts false and becomes true only at the end of a successful Init; while false,
        /// SendCmdBytes throws 201916418 and the watchdog skips its kick.
        /// </summary>
        public bool AllowSend
        {
            get;
            set;
        }

        // Constructor
        private CommandMgr()
        {
            // Record the time of instantiation
            m_StartingTime = DateTime.Now;

            // Start the atom sequence number tracker
            AtomSequence = 0;

            // Initialize the lexicon
            m_Lex = ScannerLexicon.Instance;

            // Get an instance of the CommLayer
            m_Connection = CommLayer.Instance;
        }

        /// <summary>
        /// Any failure, including the atom handler not starting within about a second, is wrapped
        /// as 201916417, and AllowSend then stays false.
        /// </summary>
        public void Init(string ipaddress, int port)
        {
            try
            {
                Logger.Instance.Log(201916674);

                #region Connect To The FPGA & Advance To The Operating State

                m_Connection.Connect(ipaddress, port);

                #endregion Connect To The FPGA & Advance To The Operating State

                #region Status Property Setup

                // Request the status singleton
                m_Status = HWStatus.Instance;

                // Subscribe to DSP_READY
                m_StatusEvent = m_Status.Subscribe(SS.SSHostInterop, null);

                // Initialize a local container for the status
                m_LocalStatus = new Status();

                #endregion Status Property Setup

                #region Initialize Communications

                // Create our atom handler
                m_AtomHandler = AtomHandler.Instance.Create(m_Connection);

                // second stage startup
                m_AtomHandler.WaitForAtoms();

                // set initial AllowSend mode
                AllowSend = true;

                #endregion Initialize Communications

            }
            catch (Exception e)
            {
                throw new ScannerException(201916417, e);
            }
        }
        public void ShutDown()
        {
            m_AtomHandler.StopAtomHandler();
            m_Connection.Disconnect();
        }
        public void Send(Command cmd)
        {
            Send(cmd, true);
        }
        public void Send(Command cmd, bool WaitForResponse)
        {
            // Looked up before the mutex is taken, so an unknown class fails without holding the
            // channel.
            string FQName = m_Lex[cmd.ParamClass].FQName;
            // Waits up to 20 seconds for any other sender, such as the watchdog thread, to finish
            // its command and ack.
            if (m_CommandChannelMutex.WaitOne(20000))
            {
                byte[] AtomBytes = makeCommandAtom(cmd);
                SendCmdBytes(AtomBytes, FQName, WaitForResponse);
            }
            else
            {
                // The mutex was not acquired on this path, so there is nothing to release.
                throw new ScannerException(String.Format("SendCommand '{0}' failed: Send command mutex timed out.", FQName));
            }
        }

        private void SendCmdBytes(byte[] AtomBytes, string FQName, bool WaitForResponse)
        {
            if (! AllowSend)
            {
                // Released here because this check lies outside the try/finally below.
                m_CommandChannelMutex.ReleaseMutex();
                throw new ScannerHardwareException(201916418, new Object[] { FQName });
            } 

            // set a timeout on the ack
            HWTimeOut ackTimeOut = new HWTimeOut(ScannerTimeOut.Instance.CommandAck, 201916421, new Object[] { FQName });

            try
            {
                m_Connection.WriteBinary(AtomBytes);
            }
            catch (Exception e)
            {
                // This try has no finally, so the mutex must be released before the exception
                // leaves.
                m_CommandChannelMutex.ReleaseMutex();
                throw new ScannerException(201916420, e, new Object[] { FQName });
            }

            // From here the finally releases the mutex on return, on throw, and when no response
            // is awaited.
            try
            {
                if (WaitForResponse)
                {
                    // wait for a valid command executed atom:
                    while (true)
                    {
                        // Whether it is signalled or times out after 1 second, each pass reaches
                        // CheckTimeOut. Apart from exceptions, the only other exit is a status
                        // that carries this command's sequence number.
                        if (m_StatusEvent.WaitOne(1000, true))
                        {
                            m_Status.GetStatus(m_LocalStatus);

                            int thisSeqNum = m_LocalStatus.GetIntValue(2113994753);
                            int thisErrorCode = m_LocalStatus.GetIntValue(2113994754);

                            // A status for an older sequence number is ignored, and the loop keeps
                            // waiting.
                            if (thisSeqNum == AtomSequence)
                            {
                                // we have the right type of atom - check the code:
                                if (thisErrorCode != 0)
                                {
                                    // The DSP error code is reported by its lexicon name along
                                    // with the command name.
                                    throw new ScannerException(201916419, new Object[] { FQName, m_Lex[thisErrorCode].FQName });
                                }
                                Logger.Instance.Log(201916673, new Object[] { FQName });
                                return;
                            }
                        }
                        ackTimeOut.CheckTimeOut();
                    }// end while 
                }
            }
            finally
            {
                m_CommandChannelMutex.ReleaseMutex();
            }
        }// end send

        /// <summary>
        /// Called with the mutex held, so each sequence number is used by one command only; the
        /// counter is increased first, so the first command carries 1. For a one-parameter payload
        /// of 12 bytes the atom is 36 + 12 = 48 bytes. The timestamp is the time elapsed since this
        /// manager was created.
        /// </summary>
        private byte[] makeCommandAtom(Command cmd)
        {
            byte[] packedParam = cmd.Payload;

            // increment the atom sequence number
            AtomSequence++;
            // create an atom
            ScanAtom cmdAtom = new ScanAtom(AtomType.Command, AtomSequence, DateTime.Now - m_StartingTime);
            // get the atom header
            byte[] atomHeader = cmdAtom.GetAtomHeader(packedParam.Count());

            byte[] atomBytes = new byte[packedParam.Count() + 36];
            atomHeader.CopyTo(atomBytes, 0);
            packedParam.CopyTo(atomBytes, 36);

            return atomBytes;
        }

        /// <summary>
        /// Registers the texts and levels for the log and exception ids used in this class.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            LogMsg.LogScope localScope = LogMsg.LogScope.Local;

            LogMsg.LogLevel logLevel = LogMsg.LogLevel.Debug;
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201916673, "Send command '{0}' succeeded."));

            logLevel = LogMsg.LogLevel.Trace;
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201916674, "Initializing CommandMgr."));

            logLevel = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201916418, "Send command '{0}' failed: Command sending has been disabled."));
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201916419, "Send command '{0}' failed: Command was rejected by DSP - might be caused by an incompatible version of DSP firmware; error code '{1}'."));
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201916420, "Send command '{0}' failed: Unexpected exception was thrown while sending command."));
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201916421, "Send command '{0}' failed: Command acknowledgement timed out."));
            LogMsgs.Add(new LogMsg(logLevel, localScope, 201916417, "Initialization failed: Command sending has been disabled."));
        }
    }// end CommandMgr class
}
