/*
 * Captures a PRBS counter stream from the SDRam and checks it word by word against a sequence
 * computed on the host. The constructor sizes the receive buffer and sends the one-time setup.
 * Each call to AcquireSDRamPRBSData then arms the CalibDataAtom receiver on that buffer and
 * switches to run mode. It waits for the data, counts matching and mismatching words, and returns
 * the block to idle. IsGoodFrame wraps one acquisition and stores the result in a delay-parameter
 * object. CommandMgr and AtomHandler are shared singletons.
 */
using System;
using System.Linq;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    // Class to get the data from SDRam PRBS, computes number of good counts and number of bad counts
    internal class SDRamDCMDelayAcqClass
    {
        #region Private Data
        // Parameter and message IDs of the SDRam acquisition block
        private const int SD_ACQ_LEN = 0x05010F01;
        private const int SD_SAMPLE_DELAY = 0x05010F02;
        private const int SD_INPUT_SWITCH = 0x05010701;
        private const int SD_PRBS_COUNT = 0x05010808;
        private const int SD_ACQ_CTRL = 0x05010101;
        private const int SD_RUN_PRBS_COUNT_ACQ = 0x05010202;
        private const int SD_IDLE_PRBS_COUNT_ACQ = 0x05010201;
        private const int LOG_SDRAM_ACQ_MODE = 0x05010309;
        private const int SDRAM_ACQ_FAILED = 0x05010402;

        /// <summary>
        /// Timeout in milliseconds for the data-available signal; on expiry AcquireSDRamPRBSData
        /// throws.
        /// </summary>
        private int m_CalWait = 10000; // 10 seconds; should be more than enough..
        private int NumSamples = 0;
        // Command Manager
        private CommandMgr m_CmdManager;
        // buffer to store data coming back..
        private byte[] m_CalibBuffer;
        // Event to indicate if data is available
        private AtomHandler m_CalibAtomHandler;
        /// <summary>
        /// Returned by SetupForReceiving on every acquisition, so it is replaced each time.
        /// </summary>
        private System.Threading.ManualResetEvent m_CalibDataAvailableSignal;
        //Commands
        Command CalibMode;
        /// <summary>
        /// CalibMode and IdleMode are built once here and resent on every acquisition.
        /// </summary>
        Command IdleMode;
        Command SetInputSwitch;
        #endregion
        #region Properties
        public int GoodCount { get; protected set; }
        public int BadCount { get; protected set; }
        #endregion
        public SDRamDCMDelayAcqClass(int numSamples)
        {
            NumSamples = numSamples;
            Initialize();
        }

        public void Initialize()
        {
            // Init command Manager
            m_CalibAtomHandler = AtomHandler.Instance;
            m_CmdManager = CommandMgr.Instance;
            // The byte count is NumSamples × 4 × 2; with 0x10000 samples that gives 524288 bytes,
            // or 131072 32-bit words.
            m_CalibBuffer = new byte[NumSamples * sizeof(Int32) * 2]; // times 2 every other word is high time

            // Command IDs are the parameter ID shifted right 8 bits, e.g. 0x05010F01 >> 8 =
            // 0x0005010F.
            Command cmdSDAcquire = new Command(SD_ACQ_LEN >> 8);
            cmdSDAcquire.AddParameter(SD_ACQ_LEN, NumSamples);
            cmdSDAcquire.AddParameter(SD_SAMPLE_DELAY, 0);
            m_CmdManager.Send(cmdSDAcquire);

            SetInputSwitch = new Command(SD_INPUT_SWITCH >> 8);
            SetInputSwitch.AddParameter(SD_INPUT_SWITCH, SD_PRBS_COUNT);
            m_CmdManager.Send(SetInputSwitch);

            CalibMode = new Command(SD_ACQ_CTRL >> 8);
            CalibMode.AddParameter(SD_ACQ_CTRL, SD_RUN_PRBS_COUNT_ACQ);

            IdleMode = new Command(SD_ACQ_CTRL >> 8);
            IdleMode.AddParameter(SD_ACQ_CTRL, SD_IDLE_PRBS_COUNT_ACQ);

            // The block is left idle until an acquisition sends CalibMode.
            m_CmdManager.Send(IdleMode);
        }

        /// <summary>
        /// Shifts left one bit and feeds in the inverse of bit 30 XOR bit 27, so the pattern moves
        /// one step.
        /// </summary>
        private UInt32 NextSDPattern(UInt32 prbs)
        {
            return (prbs << 1) | ((((prbs >> 30) ^ (prbs >>27) ^ 1) & 0x1));
        }

        public void AcquireSDRamPRBSData()
        {
            GoodCount = 0;
            BadCount = 0;

            UInt32 nextCount = 0;
            UInt32 nextSDCount = 0;
            // ensure its in the correct mode first
            m_CmdManager.Send(SetInputSwitch);

            // Setup handshaking for incoming buffer
            m_CalibDataAvailableSignal = m_CalibAtomHandler.CalibDataAtom.SetupForReceiving(m_CalibBuffer);

            LogLib.Logger.Instance.Log(LOG_SDRAM_ACQ_MODE, Agilent.MicroArrayScanner.UtilLib.Lexicon.ScannerLexicon.Instance[SD_RUN_PRBS_COUNT_ACQ].ParamName);
            m_CmdManager.Send(CalibMode);

            if (m_CalibDataAvailableSignal.WaitOne(m_CalWait, true))
            {
                // Check the data.. extract every 8 bytes - order is important
                nextCount = (UInt32)(BitConverter.ToUInt32(m_CalibBuffer, 0));
                // The first word only seeds the predicted sequence and is not counted.
                nextSDCount = nextCount;
                // Each later word is compared to the prediction, so GoodCount + BadCount is the
                // word count minus one: 131071 for 0x10000 samples.
                for (int i = 4; i < m_CalibBuffer.Length; i += 4)
                {
                    // The prediction is always stepped from the previous prediction, not from the
                    // received word. One corrupted word therefore counts once, and the sequence
                    // stays in step.
                    nextSDCount = NextSDPattern(nextSDCount);
                    nextCount = (UInt32)(BitConverter.ToUInt32(m_CalibBuffer, i));
                    if (nextSDCount == nextCount)
                    {
                        GoodCount++;
                    }
                    else
                    {
                        BadCount++;
                    }
                }
            }
            else
            {
                throw new ScannerException(SDRAM_ACQ_FAILED);
            }
            // restore to idle mode
            m_CmdManager.Send(IdleMode);
        }

        public void IsGoodFrame(SDRamDCMDelayParamsClass delayParams)
        {
            // This is set before acquiring, so a timeout exception leaves the frame marked bad.
            delayParams.GoodDelay = false; // assume failure
            AcquireSDRamPRBSData();
            delayParams.GoodCount = GoodCount;
            delayParams.BadCount = BadCount;
            // A frame passes only when every compared word matched.
            if (BadCount == 0) 
                delayParams.GoodDelay = true; // Test for pass
        }
    }
}
