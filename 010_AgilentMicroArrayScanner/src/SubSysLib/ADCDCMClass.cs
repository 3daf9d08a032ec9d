#region USING DIRECTIVES

using System;
using System.Linq;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using DQA = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ_ADC;
using System.IO;

#endregion

namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// Class DCM gets, sets, and defines DCM of ADC sub-system.
    /// </summary>
    public class ADCDCMClass : SubSystem
    {
        #region FIELDS

        //Total length (1 direction) of CCD delay line
        public static int TotalRunLen = 512;

        //internal info
        private int m_AcquisitionStatusRegister = 0;
        /// <summary>
        /// These values are filled by GetStatusUpdate and read under m_StatusLock.
        /// </summary>
        private int m_FrameChannel = 0;
        private int m_RedLow = 0;
        private int m_RedHigh = 0;
        private int m_GreenLow = 0;
        private int m_GreenHigh = 0;
        private int m_DCMIndex = 0;

        #endregion

        #region PROPERTIES

        //internal info
        public ADCDCMDelayParamsClass[] DelayParams { get; protected set; }
        /// <summary>
        /// The arrays below are parallel and indexed by sample. Each holds TotalRunLen slots, and
        /// only the first RunIndex entries hold samples.
        /// </summary>
        public int[] OffsetsFromReset { get; protected set; }
        public int[] RunLengthBegin { get; protected set; }
        public int[] RunLengthEnd { get; protected set; }
        public int RunIndex { get; protected set; }
        public int RunLengthIndex { get; protected set; }
        public int FinalOffset { get; protected set; }

        /// <summary>
        /// Gets the Acquisition Status Register Byte.
        /// </summary>
        public int AcquisitionStatusRegister
        {
            get
            {
                lock (this.m_StatusLock)
                {
                    return this.m_AcquisitionStatusRegister;
                }
            }
            private set
            {
                lock (this.m_StatusLock)
                {
                    this.m_AcquisitionStatusRegister = value;
                }
            }
            
        }

        /// <summary>
        /// DCM rotary bit.
        /// </summary>
        public int DCMIndex
        {
            get
            {
                lock (this.m_StatusLock)
                {
                    return this.m_DCMIndex;
                }
            }
            private set
            {
                lock (this.m_StatusLock)
                {
                    this.m_DCMIndex = value;
                }
            }
        }

        /// <summary> 
        /// Gets the Frame.
        /// </summary>
        public int Frame
        {
            get
            {
                lock (this.m_StatusLock)
                {
                    return this.m_FrameChannel;
                }
            }
            private set
            {
                lock (this.m_StatusLock)
                {
                    this.m_FrameChannel = value;
                }
            }
        }

        /// <summary>
        /// Gets the red Low.
        /// </summary>
        public int RedLow
        {
            get
            {
                lock (this.m_StatusLock)
                {
                    return this.m_RedLow;
                }
            }
            private set
            {
                lock (this.m_StatusLock)
                {
                    this.m_RedLow = value;
                }
            }
        }

        /// <summary> 
        /// Gets the red High.
        /// </summary>
        public int RedHigh
        {
            get
            {
                lock (this.m_StatusLock)
                {
                    return this.m_RedHigh;
                }
            }
            private set
            {
                lock (this.m_StatusLock)
                {
                    this.m_RedHigh = value;
                }
            }
        }
        
        /// <summary>
        /// Gets the green Low.
        /// </summary>
        public int GreenLow
        {
            get
            {
                lock (this.m_StatusLock)
                {
                    return this.m_GreenLow;
                }
            }
            private set
            {
                lock (this.m_StatusLock)
                {
                    this.m_GreenLow = value;
                }
            }
        }

        /// <summary> 
        /// Gets the green High.
        /// </summary>
        public int GreenHigh
        {
            get
            {
                lock (this.m_StatusLock)
                {
                    return this.m_GreenHigh;
                }
            }
            private set
            {
                lock (this.m_StatusLock)
                {
                    this.m_GreenHigh = value;
                }
            }
        }

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// OFFLINE ONLY: contructor for class. for offline run.
        /// </summary>
        public ADCDCMClass()
        {
            // The arrays are allocated once here. CalibrateDCM reuses them on every run.
            this.DelayParams = new ADCDCMDelayParamsClass[TotalRunLen];
            for (int i = 0; i < TotalRunLen; ++i)
            {
                this.DelayParams[i] = new ADCDCMDelayParamsClass();
            }
            this.OffsetsFromReset = new int[TotalRunLen];
            this.RunLengthBegin = new int[TotalRunLen];
            this.RunLengthEnd = new int[TotalRunLen];
            this.RunIndex = 0;
            this.RunLengthIndex = 0;
            this.FinalOffset = 0;
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Configure the ADC:DCM.
        /// </summary>
        /// <param name="cfg">configuration</param>
        public override void Configure(Config cfg)
        {
            this.m_IsConfigured = true;
        }

        /// <summary>
        /// Initialize the ADC:DCM.
        /// </summary>
        public override void Init()
        {
            base.Init();
            this.m_IsInitialized = true;
        }

        /// <summary>
        /// Shut down the ADC:DCM.
        /// </summary>
        public override void ShutDown()
        {
            base.ShutDown();
            this.m_IsInitialized = false;
        }

        /// <summary>
        /// Gets the id of this Class.
        /// </summary>
        /// <returns>the id of the class</returns>
        public override SS GetID()
        {
            return SS.SSAdcDCM;
        }

        /// <summary>
        /// OFFLINE ONLY: Calibrate DCM for ADC 
        /// </summary>
        public void CalibrateDCM()
        {
            // Sample slots 0 to 255 take the reset point and the increment sweep. The remaining
            // slots up to 511 take the decrement sweep.
            this.RunIndex = 0;

            //clear all parameters for a new calibrate
            int offset;
            for (int i = 0; i < TotalRunLen; ++i)
            {
                this.DelayParams[i].Initialize();
                // TotalRunLen + 1 (513) is larger than any offset that can be recorded. After the
                // sort, unused slots therefore fall to the end, and the first RunIndex entries
                // stay the real samples.
                this.OffsetsFromReset[i] = TotalRunLen + 1;
            }

            //1. record the central good offset
            offset = 0;
            this.ResetDCM();
            this.DelayParams[this.RunIndex].SaveDelay(this.AcquisitionStatusRegister, this.Frame
                , this.RedLow, this.RedHigh, this.GreenLow, this.GreenHigh);
            this.OffsetsFromReset[this.RunIndex++] = offset;

            //2. Analyze the shortest good delay
            //Should increase at least 1 more increment to find the "bad" frame
            ++offset;
            // IncrementDCM is called before the bound is checked. When the limit is reached, one
            // more step is still sent, but it is never recorded. The ResetDCM that follows
            // discards it.
            while (this.IncrementDCM() && this.RunIndex < ADCDCMClass.TotalRunLen / 2)
            {
                this.DelayParams[this.RunIndex].SaveDelay(this.AcquisitionStatusRegister, this.Frame
                    , this.RedLow, this.RedHigh, this.GreenLow, this.GreenHigh);
                // Upward offsets are numbered 1, 2, 3, which counts steps away from the reset
                // point.
                this.OffsetsFromReset[this.RunIndex++] = offset++;
            }
            
            //3. Analyze the longest good delay
            offset = 0;
            ResetDCM();
            // The decrement sweep starts again from reset, so its offsets are -1, -2, and so on.
            // It stops when a step is not reported done or when all TotalRunLen slots are full.
            while (this.DecrementDCM() && this.RunIndex < ADCDCMClass.TotalRunLen)
            {
                this.DelayParams[this.RunIndex].SaveDelay(this.AcquisitionStatusRegister, this.Frame
                    , this.RedLow, this.RedHigh, this.GreenLow, this.GreenHigh);
                this.OffsetsFromReset[this.RunIndex++] = --offset;
            }

            //4. sort good bad frames and create the longest-run list
            Array.Sort<int, ADCDCMDelayParamsClass>(this.OffsetsFromReset, this.DelayParams);
            bool bOnContinuousRun = false;
            this.RunLengthIndex = 0;
            int frameIndex;
            for (frameIndex = 0; frameIndex < this.RunIndex; ++frameIndex)
            {
                if (this.DelayParams[frameIndex].GoodDelay)
                {
                    if (!bOnContinuousRun)
                    {
                        // The offset of the first good frame in a run is recorded.
                        this.RunLengthBegin[this.RunLengthIndex] = this.OffsetsFromReset[frameIndex];
                        bOnContinuousRun = true;
                    }
                }
                if (bOnContinuousRun)
                {
                    if (!this.DelayParams[frameIndex].GoodDelay)
                    {
                        // A run that is followed by a bad frame ends at that first bad offset. Its
                        // length therefore equals its count of good frames.
                        this.RunLengthEnd[this.RunLengthIndex++] = this.OffsetsFromReset[frameIndex];
                        bOnContinuousRun = false;
                    }
                }
            }
            if (bOnContinuousRun)
            {
                // A run that reaches the last sample ends at its last good offset. Its length is
                // one less than its count of good frames.
                this.RunLengthEnd[this.RunLengthIndex++] = this.OffsetsFromReset[frameIndex - 1];
            }

            //5. pick the longest run
            int longestRunLength = 0;
            int longestRunIndex = 0;
            for (int i = 0; i < this.RunLengthIndex; ++i)
            {
                // The test is strictly greater, so the lowest-offset run wins a tie. Single-frame
                // runs at the very end have length 0 and are never picked.
                if (this.RunLengthEnd[i] - this.RunLengthBegin[i] > longestRunLength)
                {
                    longestRunLength = this.RunLengthEnd[i] - this.RunLengthBegin[i];
                    longestRunIndex = i;
                }
            }
            // The chosen offset is the middle of the run. Example: begin -10 and end 20 give
            // length 30 and offset 5. With no good frames, longestRunIndex stays 0 and
            // RunLengthBegin[0] is used as-is.
            offset = this.RunLengthBegin[longestRunIndex] + longestRunLength / 2;
            this.FinalOffset = offset;

            //6. adjust to the final offset
            this.ResetDCM();
            if (offset < 0)
            {
                for (int i = 0; i > offset; --i)
                {
                    this.DecrementDCM();
                }
            }
            if(offset > 0)
            {
                for (int i = 0; i < offset; ++i)
                {
                    this.IncrementDCM();
                }
            }

            //7. start CCD driver
            int prevFrame = this.Frame;
            int startFrame = prevFrame;

            this.AdjustPhase();

            //Added timeout to avoid infinite loop.
            this.m_StatusUpdEvt.WaitOne(TimeSpan.FromMilliseconds(1000));
            prevFrame = this.Frame;

            // Phase is adjusted until the frame reads 0x3F80 or comes back to its value before the
            // first adjustment. Each pass can wait up to one second.
            while (prevFrame != 0x3F80 && prevFrame != startFrame)
            {
                this.AdjustPhase();
                this.m_StatusUpdEvt.WaitOne(TimeSpan.FromMilliseconds(1000));
                prevFrame = this.Frame;
            }
        }

        /// <summary>
        /// OFFLINE ONLY: output the result to a csv file.
        /// </summary>
        /// <param name="filePath">output filepath</param>
        public void OutputResults(string filePath)
        {
            using (StreamWriter sw = new StreamWriter(filePath))
            {
                // Comment lines start with "#," so the data table below stays parseable as CSV.
                sw.WriteLine("#,TimeStamp: {0}", DateTime.Now);
                sw.WriteLine("#,System ID: {0}", System.Environment.MachineName);
                sw.WriteLine("#,Operator: {0}", System.Environment.UserName);
                sw.WriteLine();
                sw.WriteLine("#,PickedOffset,DCMFrameBufferValue");
                sw.WriteLine("#,{0},{1:X8}", this.FinalOffset, this.Frame);
                sw.WriteLine();
                sw.WriteLine("#,RunLengthBegin,RunLengthEnd,RunLength");
                for (int i = 0; i < this.RunLengthIndex; ++i)
                {
                    sw.WriteLine("#,{0},{1},{2}", this.RunLengthBegin[i], this.RunLengthEnd[i], this.RunLengthEnd[i] - this.RunLengthBegin[i]);
                }
                sw.WriteLine();
                sw.WriteLine("#,IsGoodFrame=true when frame contains corrent number of high even/odd bits");
                sw.WriteLine();
                sw.WriteLine("DCMOffset,StatusRegister,FrameValue,IsGoodFrame,RedLow,RedHigh,GreenLow,GreenHigh");
                // The rows come after the sort, so they list samples in ascending offset order.
                for (int i = 0; i < this.RunIndex; ++i)
                {
                    sw.WriteLine("{0},{1:X},{2:X4},{3},{4},{5},{6},{7}", this.OffsetsFromReset[i]
                        , this.DelayParams[i].StatusRegister, this.DelayParams[i].Frame, this.DelayParams[i].GoodDelay
                        , this.DelayParams[i].RedLow, this.DelayParams[i].RedHigh, this.DelayParams[i].GreenLow, this.DelayParams[i].GreenHigh);
                }
            }
        }

        /// <summary>
        /// OFFLINE ONLY: Reset ADC DCM.
        /// </summary>
        /// <returns>True if ADC DCM is reset.</returns>
        public bool ResetDCM()
        {
            Command cmd = new Command((int)DQA.PC.PCAdcDcmCalibrate);
            cmd.AddParameter((int)DQA.AdcDcmCalibration.DCMReset, 0);

            this.m_CmdManager.Send(cmd);

            //Added timeout to avoid infinite loop.
            this.m_StatusUpdEvt.WaitOne(TimeSpan.FromMilliseconds(1000));

            // The return value comes from whatever status arrived within the second. If no update
            // came, it reflects the previous status.
            return (this.AcquisitionStatusRegister & 0x40) > 0;  //6th bit for Reset Operation
        }

        /// <summary>
        /// OFFLINE ONLY: Use DCM to add more delay time into ADC.
        /// </summary>
        /// <returns>True if ADC DCM has succeeded in increasing delay.</returns>
        public bool IncrementDCM()
        {
            Command cmd = new Command((int)DQA.PC.PCAdcDcmCalibrate);
            cmd.AddParameter((int)DQA.AdcDcmCalibration.DCMIncrement, 0);

            this.m_CmdManager.Send(cmd);

            //Added timeout to avoid infinite loop.
            this.m_StatusUpdEvt.WaitOne(TimeSpan.FromMilliseconds(1000));

            // Bit 5 (0x20) of the acquisition status register reports the step as done.
            // CalibrateDCM uses false to end a sweep.
            return (this.AcquisitionStatusRegister & 0x20) > 0; //5th bit for DCM done
        }

        /// <summary>
        /// OFFLINE ONLY: "adjust phase" of clock of ADC and CCD
        /// </summary>
        /// <returns>True if adjust phase succeeds.</returns>
        public bool AdjustPhase()
        {
            Command cmd = new Command((int)DQA.PC.PCAdcDcmCalibrate);
            cmd.AddParameter((int)DQA.AdcDcmCalibration.ADCAdjustPhase, 0);

            this.m_CmdManager.Send(cmd);

            //Added timeout to avoid infinite loop.
            this.m_StatusUpdEvt.WaitOne(TimeSpan.FromMilliseconds(1000));

            return (this.AcquisitionStatusRegister & 0x20) > 0; //5th bit for DCM done
        }

        /// <summary>
        /// OFFLINE ONLY: Use DCM to subtract delay time from ADC.
        /// </summary>
        /// <returns>True if ADC DCM has succeeded in decreasing delay.</returns>
        public bool DecrementDCM()
        {
            Command cmd = new Command((int)DQA.PC.PCAdcDcmCalibrate);
            cmd.AddParameter((int)DQA.AdcDcmCalibration.DCMDecrement, 0);

            this.m_CmdManager.Send(cmd);

            //Added timeout to avoid infinite loop.
            this.m_StatusUpdEvt.WaitOne(TimeSpan.FromMilliseconds(1000));

            return (this.AcquisitionStatusRegister & 0x20) > 0; //5th bit for DCM done
        }

        /// <summary>
        /// Overrides function in subsystem that gets all the status updates for this class.
        /// </summary>
        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();

            // Every field is written through its locking setter, so each value is read
            // consistently. Readers between two writes can still see a mix of old and new values.
            this.AcquisitionStatusRegister = (int)this.m_MyStatus.GetUInt32Value((int)DQA.AdcStatus.AdcDcmLockedAndReady);
            this.DCMIndex = this.m_MyStatus.GetIntValue((int)DQA.AdcStatus.DCMIndex);

            this.Frame = this.m_MyStatus.GetIntValue((int)DQA.AdcStatus.ADCFrameChannel);
            this.RedLow = this.m_MyStatus.GetIntValue((int)DQA.AdcStatus.RedLow);
            this.RedHigh = this.m_MyStatus.GetIntValue((int)DQA.AdcStatus.RedHigh);
            this.GreenLow = this.m_MyStatus.GetIntValue((int)DQA.AdcStatus.GreenLow);
            this.GreenHigh = this.m_MyStatus.GetIntValue((int)DQA.AdcStatus.GreenHigh);
        }

        #endregion
    }
}
