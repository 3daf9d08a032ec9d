using System;
using System.IO;
using System.Linq;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.DataProcLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    // Utility class to maintain the Delay parameters for each point
    public class SDRamDCMDelayParamsClass
    {
        /// <summary>
        /// Offset is the position in DelayParams minus (TotalRunLen / 2 - 1), so index 255 is
        /// offset 0.
        /// </summary>
        public int Offset;
        public int StatusRegister; // The status sent back from the board, including DCM clock stat and lock
        public int GoodCount;
        public int BadCount;
        public bool GoodDelay; // Data sample passed the minimum of running PRBS in SDRam
        public SDRamDCMDelayParamsClass()
        {
            Offset = 0;
            StatusRegister = 0;
            GoodCount = 0;
            BadCount = 0;
            GoodDelay = false;
        }
    }
    // Class to encapsulate all the functionality of setting and getting the SDRam INput DCM offset
    public class SDRamDCMClass : SubSystem
    {
        // Parameter IDs of the SDRam global control and status
        private const int DCM_RESET_ID = 0x05050101;
        private const int DCM_INCREMENT_ID = 0x05050102;
        private const int DCM_DECREMENT_ID = 0x05050103;
        private const int SD_GLOBAL_STATUS_ID = 0x05040382;
        // StatusRegister bits for decoding if DCM is locked
        public static uint SDRAMLOCKBIT = 0x00020000;
        public static uint SDRAMREADYBIT = 0x00010000;
        // Values to run PRBS test befor/after incrementing/ decrementing DCMSamplingFlipEdgeOffset
        // This is used to determine the min and max of the response curve..
        public static int TotalRunLen = 512;
#region Properties
        public int NumDataPoints { get; set; }
        // readback variables
        public SDRamDCMDelayParamsClass[] DelayParams { get; protected set; }
        public int RunIndex { get; protected set; }
        public Int32 EndIndex { get; protected set; }
        public Int32[] RunBegin { get; protected set; }
        public Int32[] RunEnd { get; protected set; }
        public Int32[] RunLength { get; protected set; }
        public Int32 FinalIndex { get; protected set; }
        public Int32 FinalOffset { get; protected set; }
        public Int32 LongestRunIndex { get; protected set; }
        public int IncDecCounter { get; set; }
        private int m_RunCount;
        private int m_AcquisitionStatusRegister;
        public int AcquisitionStatusRegister
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_AcquisitionStatusRegister;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_AcquisitionStatusRegister = value;
                }
            }
        }
#endregion

        public SDRamDCMClass()
        {
            NumDataPoints = 0x10000;// 2^16
            // Initialize Parameters
            DelayParams = new SDRamDCMDelayParamsClass[TotalRunLen];
            for (int i=0; i < TotalRunLen; i++)
            {
                DelayParams[i] = new SDRamDCMDelayParamsClass();
            }
            RunBegin = new Int32[TotalRunLen];
            RunEnd = new Int32[TotalRunLen];
            RunLength = new Int32[TotalRunLen];
            FinalIndex = -1;
            FinalOffset = 0;
            LongestRunIndex = -1;
            // This is how many increment or decrement commands make up one offset step, both
            // during the sweep and when the final offset is applied.
            IncDecCounter = 5;
        }

        /// <summary>
        /// This method is called to configure the subsystem, after reset
        /// </summary>
        /// <param name="cfg"></param>
        public override void Configure(Config cfg)
        {
            m_IsConfigured = true;
        }

        /// <summary>
        /// This method initializes the Subsystem.
        /// It is idempotent: the subsystem needs to
        /// remember internally that it has been
        /// initialized.
        /// </summary>
        public override void Init()
        {
            base.Init();
            m_IsInitialized = true;
        }

        /// <summary>
        /// This method shuts down the Subsystem.
        /// It is idempotent: the subsystem needs to
        /// remember internally that it has been
        /// shut down.
        /// </summary>
        public override void ShutDown()
        {
            base.ShutDown();
            m_IsInitialized = false;
        }

        // return the id of this class -- used for acquiring subsys lock.
        public override SS GetID()
        {
            return SS.SSSDRamDCM;
        }
        /// <summary>
        /// This method performs the calibration - run PRBS pattern in SDRam at minimum, than offset
        /// +/- one to see the min and max. With these extracted min-max values, increment or decrement
        /// counter back to bring it to the center.
        /// </summary>
        public void CalibrateDCM()
        {
            SDRamDCMDelayAcqClass SDRAMRunLenthAcq = new SDRamDCMDelayAcqClass(this.NumDataPoints);

            // First enter values for the middle first
            EndIndex = (Int32)(SDRamDCMClass.TotalRunLen / 2 - 1);
            RunIndex = EndIndex;
            ResetDCM();
            DelayParams[EndIndex].Offset = 0;
            DelayParams[EndIndex].StatusRegister = AcquisitionStatusRegister;
            SDRAMRunLenthAcq.IsGoodFrame(DelayParams[EndIndex++]);
            // Then move up that offset until no more data's function
            while (this.IncrementDCM(IncDecCounter) && EndIndex < SDRamDCMClass.TotalRunLen)
            {
                DelayParams[EndIndex].Offset = EndIndex - (Int32)(SDRamDCMClass.TotalRunLen / 2 - 1);
                DelayParams[EndIndex].StatusRegister = AcquisitionStatusRegister;
                SDRAMRunLenthAcq.IsGoodFrame(DelayParams[EndIndex++]);
            }
            EndIndex--;
            // The DCM is reset before the downward sweep so that it starts again from offset 0.
            // This matches the offsets computed from RunIndex.
            ResetDCM();

            // Then move down from there until no more data's function
            while (this.DecrementDCM(IncDecCounter) && RunIndex > 0)
            {
                RunIndex--;
                DelayParams[RunIndex].Offset = RunIndex - (Int32)(SDRamDCMClass.TotalRunLen / 2 - 1);
                DelayParams[RunIndex].StatusRegister = AcquisitionStatusRegister;
                SDRAMRunLenthAcq.IsGoodFrame(DelayParams[RunIndex]);
            }

            // Scan through the result of good offset sequences;
            bool runBegin = false; // flag for run in progress
            bool runFound = false; // flag for at least one run found
            Int32 currRun = 0; // index of current run
            // Only the indexes RunIndex to EndIndex were measured in this call. Entries outside
            // that range may still hold results from an earlier call.
            for (int i = RunIndex; i <= EndIndex; i++) // rest of samples are bad
            {
                if(DelayParams[i].GoodDelay && !runBegin)
                {  // found new run
                    RunBegin[currRun] = i; // start new run
                    runBegin = true;
                    runFound = true;
                }
                // While in a run and a bad point is found
                if (runBegin && !DelayParams[i].GoodDelay)
                { // end of current run
                    RunEnd[currRun++] = i; // length computed later
                    runBegin = false;
                }
            }
            // We were in a run and data never failed
            if(runBegin)
                RunEnd[currRun++] = EndIndex + 1;

            // We have to do this seperately as we loose track of true Longest Run index during a loop
            Int32 LongestRunLength = 0;
            LongestRunIndex = -1;
            // Now compute the length of the runs and find most
            for (int i = 0; i < currRun; i++)
            {
                RunLength[i] = RunEnd[i] - RunBegin[i];
                // Also compute the run with longest length
                if (RunLength[i] > LongestRunLength)
                {
                    LongestRunLength = RunLength[i];
                    LongestRunIndex = i;
                }
            }
            m_RunCount = currRun;
            // Setting final offset value bases on fianl valid runs
            if (LongestRunIndex >= 0)
            {
                // The centre of the run is taken with integer division. For example, RunBegin 250
                // with length 7 gives FinalIndex 253, which is offset -2.
                FinalIndex = RunBegin[LongestRunIndex] + (LongestRunLength / 2);
                FinalOffset = DelayParams[FinalIndex].Offset;
            }
            else // we didn't find any valid points ??!! Set it back to center
            {
                FinalIndex = (Int32)(SDRamDCMClass.TotalRunLen / 2 - 1);
                FinalOffset = 0;
            }
            // Set the final result back
            ResetDCM();
            if (FinalOffset < 0)
            {
                for (int i = 0; i > FinalOffset; i--)
                {
                    DecrementDCM(IncDecCounter);
                }
            }
            if (FinalOffset > 0)
            {
                for (int i = 0; i < FinalOffset; i++)
                {
                    IncrementDCM(IncDecCounter);
                }
            }
        }
        /// <summary>
        /// This method outputs an      
        /// ASCII report in spread sheet
        /// columns to the filepath given
        /// </summary>
        /// <param name="filepath"></param>
        public void OutputResults(string filepath)
        { 
            using (StreamWriter swResult = new StreamWriter(filepath))
            {
                // Write out the header for our reporting..
                swResult.WriteLine("#,TimeStamp: {0}", DateTime.Now);
                swResult.WriteLine("#,System ID: {0}", System.Environment.MachineName);
                swResult.WriteLine("#,Operator: {0}", System.Environment.UserName);
                swResult.WriteLine("#");
                swResult.WriteLine("#,PickedOffset,StatusRegister");
                // FinalIndex starts at -1 until CalibrateDCM has run, so this report is only valid
                // after a calibration.
                swResult.WriteLine("#,{0},{1:X8}", DelayParams[FinalIndex].Offset, DelayParams[FinalIndex].StatusRegister);
                swResult.WriteLine("#");
                swResult.WriteLine("#,RunBegin,RunEnd,RunLength");
                // This loop is bounded by the run count of the last calibration. Entries with a
                // length of zero are skipped.
                for(int i=0; i < m_RunCount; i++)
                { 
                    if (RunLength[i] != 0)
                        swResult.WriteLine("#,{0},{1},{2}", this.RunBegin[i], RunEnd[i], RunLength[i]);
                }
                swResult.WriteLine();
                swResult.WriteLine("Offset,StatusRegister,GoodFrame,GoodCount,BadCount");
                // The bound is exclusive, so the last measured point at EndIndex is not written.
                for (int i = RunIndex; i < this.EndIndex; i++)
                {
                    swResult.WriteLine("{0},{1:X8},{2},{3},{4}",
                        DelayParams[i].Offset, DelayParams[i].StatusRegister, DelayParams[i].GoodDelay, DelayParams[i].GoodCount, DelayParams[i].BadCount);
                }
            }
        }

        /// <summary>
        /// this method sends out the command and wait a prescribed time for the response.
        /// </summary>
        /// <returns></returns>
        public bool ResetDCM()
        {
            int loops = 0;

            Command DCMResetCommand = new Command(DCM_RESET_ID >> 8);
            DCMResetCommand.AddParameter(DCM_RESET_ID, 0);
            m_CmdManager.Send(DCMResetCommand);
            // Wait till we get the status back
            m_StatusUpdEvt.WaitOne(1000);
            while ((AcquisitionStatusRegister & (SDRAMLOCKBIT | SDRAMREADYBIT)) != (SDRAMLOCKBIT | SDRAMREADYBIT) && loops < 100)
            {
                loops++;
                m_StatusUpdEvt.WaitOne(1000);
            }
            // This returns false only when the wait limit was hit. CalibrateDCM ignores this
            // result.
            return (loops >= 100) ? false : true;
        }

        /// <summary>
        /// This increment the DCM slightly and returns true if DCM is locked
        /// </summary>
        /// <returns></returns>
        public bool IncrementDCM(int loops)
        {
            for (int i = 0; i < loops; i++)
            {
                Command DCMResetCommand = new Command(DCM_INCREMENT_ID >> 8);
                DCMResetCommand.AddParameter(DCM_INCREMENT_ID, 0);
                m_CmdManager.Send(DCMResetCommand);
                // Wait till we get the status back
                m_StatusUpdEvt.WaitOne(1000);
                int loops2 = 0;
                // Each step allows up to 10 one-second waits for lock. Returning false here ends
                // the upward sweep in CalibrateDCM.
                while ((AcquisitionStatusRegister & (SDRAMLOCKBIT | SDRAMREADYBIT)) != (SDRAMLOCKBIT | SDRAMREADYBIT) && loops2 < 10)
                {
                    loops2++;
                    m_StatusUpdEvt.WaitOne(1000);
                }
                if (loops2 >= 10)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// This method decrements the DCM slightly and returns true if DCM is locked
        /// </summary>
        /// <returns></returns>
        public bool DecrementDCM(int loops)
        {
            for (int i = 0; i < loops; i++)
            {
                Command DCMResetCommand = new Command(DCM_DECREMENT_ID >> 8);
                DCMResetCommand.AddParameter(DCM_DECREMENT_ID, 0);
                m_CmdManager.Send(DCMResetCommand);
                // Wait till we get the status back
                m_StatusUpdEvt.WaitOne(1000);
                int loops2 = 0;
                // This uses the same lock wait as IncrementDCM. A step that fails to lock ends the
                // downward sweep.
                while ((AcquisitionStatusRegister & (SDRAMLOCKBIT | SDRAMREADYBIT)) != (SDRAMLOCKBIT | SDRAMREADYBIT) && loops2 < 10)
                {
                    loops2++;
                    m_StatusUpdEvt.WaitOne(1000);
                }
                if (loops2 >= 10)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// GetStatusUpdate sets all the member variables for host readback variables.
        /// </summary>
        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();
            // The setter takes m_StatusLock, so the wait loops read a consistent value written
            // from this update.
            AcquisitionStatusRegister = (int)(m_MyStatus.GetUInt32Value(SD_GLOBAL_STATUS_ID));
        }
    }
}
