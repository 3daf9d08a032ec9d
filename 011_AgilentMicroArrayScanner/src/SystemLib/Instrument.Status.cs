/*
 * Builds text dumps of every subsystem's state, reads hardware status words to find out which
 * boards are present, whether the DSP is initialized, the driver revision and single Elmo error
 * bits, and locks or unlocks groups of subsystems as one unit. Create must run first: it fetches
 * the singletons and subsystem instances from their factories and subscribes GetStatusUpdate to
 * HWStatus, which then refreshes m_AllBoardDetected and m_isDSPInitialized from the shared
 * m_MyStatus. The lock and unlock overloads turn SS values into loaded SubSystem objects, skip any
 * that are not loaded, and work under the instance monitor.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.ExtDataLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor;
using InstrInfo = Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument.Info;
using InstrErrs = Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument.Errs;
using BoardInfo = Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.BoardInfo;

namespace Agilent.MicroArrayScanner.SystemLib
{
    public partial class Instrument: InstrumentBase, IConfigurable
    {
        /// <summary>
        /// Status-word addresses that GetStatusUpdate reads and compares with the matching
        /// board-present codes below; XYPresentAddress and XYBoardPresent also gate
        /// GetDriverBoardHWRevisionNum.
        /// </summary>
        private const int DriverPresentAddress = 0x7F830002;
        private const int AFPresentAddress = 0x7F840002;
        private const int AuxPresentAddress = 0x7F850002;
        private const int XYPresentAddress = 0x7F860002;
        /// <summary>
        /// Expected values at the present addresses; a board counts as detected only when its word
        /// equals its code exactly.
        /// </summary>
        private const int DriverBoardPresent = 0x7F870101;
        private const int XYBoardPresent = 0x7F870102;
        private const int AFBoardPresent = 0x7F870103;
        private const int AuxBoardPresent = 0x7F870104;
        /// <summary>
        /// Status word holding the revision number; the bit range to extract comes from this
        /// address's lexicon entry, not from a constant here.
        /// </summary>
        private const int RevNumAddress = 0x7F860283;
        /// <summary>
        /// Error-word addresses chosen by IsElmoBitSet through its isAF flag; each lexicon entry's
        /// HighBitPos and LowBitPos bound the valid bit positions.
        /// </summary>
        private const int AFElmoErrorWordAddress = 0x7F86028B;
        private const int XYElmoErrorWordAddress = 0x7F86028D;
        /// <summary>
        /// GetStatusUpdate treats any nonzero value here as DSP initialized and zero as not
        /// initialized.
        /// </summary>
        private const int InitDoneAddress = 0x7E010601;

        /// <summary>
        /// Plain value bundle: copies are independent, and ActyResult carries the outcome code next
        /// to the three numbers.
        /// </summary>
        public struct FeedForwardParams
        {
            public double SlideSlope;
            public double FocusPosition;
            public double CenterPosition;
            public ActivityResult.ResultCodes ActyResult;
        };

        /// <summary>
        /// Plain value bundle of counts, flags and fit numbers, with ActyResult holding the outcome
        /// code; being a struct, it is copied on assignment.
        /// </summary>
        public struct FindFocusQuality
        {
            public int TotalErrors;
            public int TotalWarnings;

            public bool AFLinearityError;
            public bool BaselineTooHighError;
            public bool BaselineStdDevErrors;
            public double PSDLowOffset;
            public double PSDHighOffset;
            public bool PSDLowMaxTooSmall;
            public bool PSDHighMinTooHigh;
            public bool PSDHighMaxTooSmall;
            public bool EffectiveZeroFit;

            public double SlideThickness;
            public bool SlideThicknessError;
            public double Slope;
            public double Intercept;
            public double FirstXIntercept;
            public double SecondXIntercept;
            public int LinearFitError;

            public ActivityResult.ResultCodes ActyResult;
        };

        #region Public Methods

        /// <summary>
        /// One line per subsystem, in a fixed order, each built by Utils.Prepend from the full
        /// display name and the subsystem's own ToString; CAP and SAP get fixed "Instr,..."
        /// prefixes. DumpStateSnapshot writes this text as the snapshot file, and TrimEnd drops the
        /// trailing newline.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Utils.Prepend(AutoFocus.GetFullDisplayName(), AutoFocus.ToString()));
            sb.AppendLine(Utils.Prepend(FastStage.GetFullDisplayName(), FastStage.ToString()));
            sb.AppendLine(Utils.Prepend(SlowStage.GetFullDisplayName(), SlowStage.ToString()));
            sb.AppendLine(Utils.Prepend(Cassette.GetFullDisplayName(), Cassette.ToString()));
            sb.AppendLine(Utils.Prepend(Loader.GetFullDisplayName(), Loader.ToString()));
            sb.AppendLine(Utils.Prepend(Door.GetFullDisplayName(), Door.ToString()));
            sb.AppendLine(Utils.Prepend(GreenLaser.GetFullDisplayName(), GreenLaser.ToString()));
            sb.AppendLine(Utils.Prepend(RedLaser.GetFullDisplayName(), RedLaser.ToString()));
            sb.AppendLine(Utils.Prepend(DAQ.GetFullDisplayName(), DAQ.ToString()));
            sb.AppendLine(Utils.Prepend(RedChannel.GetFullDisplayName(), RedChannel.ToString()));
            sb.AppendLine(Utils.Prepend(GreenChannel.GetFullDisplayName(), GreenChannel.ToString()));
            sb.AppendLine(Utils.Prepend(LineDataProcessor.GetFullDisplayName(), LineDataProcessor.ToString()));
            sb.AppendLine(Utils.Prepend(ScanCollator.GetFullDisplayName(), ScanCollator.ToString()));
            sb.AppendLine(Utils.Prepend(ADCDCM.GetFullDisplayName(), ADCDCM.ToString()));
            sb.AppendLine(Utils.Prepend(SDRamDCM.GetFullDisplayName(), SDRamDCM.ToString()));
            sb.AppendLine(Utils.Prepend("Instr,CalibActivitiesParams", CAP.ToString()));
            sb.AppendLine(Utils.Prepend("Instr,ScanActivitiesParams", SAP.ToString()));
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Readable counterpart of ToString: each subsystem's Display block is followed by a blank
        /// line, and the instrument's CAP, SAP and offset parameters come last, formatted by the
        /// private Display helper.
        /// </summary>
        public string Display()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(AutoFocus.Display());
            sb.AppendLine();
            sb.AppendLine(FastStage.Display());
            sb.AppendLine();
            sb.AppendLine(SlowStage.Display());
            sb.AppendLine();
            sb.AppendLine(Cassette.Display());
            sb.AppendLine();
            sb.AppendLine(Loader.Display());
            sb.AppendLine();
            sb.AppendLine(Door.Display());
            sb.AppendLine();
            sb.AppendLine(GreenLaser.Display());
            sb.AppendLine();
            sb.AppendLine(RedLaser.Display());
            sb.AppendLine();
            sb.AppendLine(DAQ.Display());
            sb.AppendLine();
            sb.AppendLine(RedChannel.Display());
            sb.AppendLine();
            sb.AppendLine(GreenChannel.Display());
            sb.AppendLine();
            sb.AppendLine(LineDataProcessor.Display());
            sb.AppendLine();
            sb.AppendLine(ScanCollator.Display());
            sb.AppendLine();
            sb.AppendLine(ADCDCM.Display());
            sb.AppendLine();
            sb.AppendLine(SDRamDCM.Display());
            sb.AppendLine();
            sb.AppendLine("Instrument");
            sb.AppendLine("==========");
            sb.AppendLine();
            sb.AppendLine(Display("", CAP));
            sb.AppendLine();
            sb.AppendLine(Display("", SAP));
            sb.AppendLine();
            // A non-empty name is passed here because the argument is a plain string, whose type
            // name would otherwise become the heading.
            sb.AppendLine(Display("Offsets", ScanProtocolClass.OffsetToString()));

            return sb.ToString().TrimEnd();
        }
        /// <summary>
        /// First prints out the columns names right justified to the 
        /// longest string. Then subsequently printout Data aligned
        /// to the columns. Very simple unimaginative representation
        /// for the time being
        /// </summary>

        private string Display(string name, object paramObject)
        {
            // Makes two passes over paramObject.ToString(): the first finds the widest key,
            // meaning the text before the first comma, and the second prints each line as a
            // right-aligned key, ": " and the second comma field. Example: lines "Gain,1.5" and
            // "Offset,2" give maxLen 6 and the rows "  Gain: 1.5" and "Offset: 2". Each line is
            // expected to contain a comma, and fields after the second are not printed.
            StringBuilder sb = new StringBuilder();
            StringReader sr = new StringReader(paramObject.ToString());
            int maxLen = 0;
            while (sr.Peek() != -1)
            {
                string[] splitStrings = sr.ReadLine().Split(',');
                maxLen = Math.Max(maxLen, splitStrings[0].Length);
            }

            // The heading and its dash underline are padded to maxLen as well; PadLeft never
            // truncates, so a heading longer than maxLen simply sticks out to the left.
            if (name == "")
            {
                sb.AppendLine(paramObject.GetType().Name.PadLeft(maxLen));
                sb.AppendLine(new string('-', paramObject.GetType().Name.Length).PadLeft(maxLen));
            }
            else
            {
                sb.AppendLine(name.PadLeft(maxLen));
                sb.AppendLine(new string('-', name.Length).PadLeft(maxLen));
            }
            // The first reader was consumed by the width pass, so a fresh one over a new ToString
            // result is needed for printing.
            sr = new StringReader(paramObject.ToString());
            while (sr.Peek() != -1)
            {
                string[] splitStrings = sr.ReadLine().Split(',');
                sb.AppendLine(splitStrings[0].PadLeft(maxLen) + ": " + splitStrings[1]);
            }

            return sb.ToString().TrimEnd();
        }

        public string DumpStateSnapshot()
        {
            // The name pairs StateSnapshotDir with a time stamp, so each snapshot gets its own
            // .csv file. The log entry is written before the file, so it appears even when writing
            // fails, and any error, such as a missing directory, is rethrown as a ScannerException
            // carrying the file name. The full path is returned on success.
            string fileName = Globals.StateSnapshotDir + "\\" + "Snapshot-" + Globals.TimeStamp() + ".csv";
            try
            {
                LogLib.Logger.Instance.Log((int)InstrInfo.SaveStateSnapshot, fileName);
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    sw.Write(ToString());
                }
                return fileName;
            }
            catch (Exception e)
            {
                throw new ScannerException((int)InstrErrs.SaveStateSnapshotFailed, e, fileName);
            }
        }


        // Method to reset Calibration warning flags.

        public void ResetCalibWarnings(Config cfg)
        {
            // Only a channel whose CalibrationError is set is logged, cleared and written back
            // through UpdateUserConfigParams(cfg); a channel without the flag is left alone. If
            // the red channel throws, the green channel is not processed, and the error is wrapped
            // in a ScannerException.
            try
            {
                if (RedChannel.CalibrationError)
                {
                    LogLib.Logger.Instance.Log((int)InstrInfo.ResetPMTCalibErrFlag, RedChannel.ChannelName);
                    RedChannel.CalibrationError = false;
                    RedChannel.UpdateUserConfigParams(cfg);

                }
                if (GreenChannel.CalibrationError)
                {
                    LogLib.Logger.Instance.Log((int)InstrInfo.ResetPMTCalibErrFlag, GreenChannel.ChannelName);
                    GreenChannel.CalibrationError = false;
                    GreenChannel.UpdateUserConfigParams(cfg);
                }
            }
            catch (Exception e)
            {
                throw new ScannerException((int)InstrErrs.ResetPMTCalibErrFlagFailed, e);
            }
        }

        public int GetDriverBoardHWRevisionNum()
        {
            // Result codes: -1 means not connected, -2 means the status read failed, -3 means the
            // XY-present word does not equal XYBoardPresent, and otherwise the result is the
            // revision bits. Every outcome is logged before it is returned.
            int driverHwRevNum = -1;

            if (IsConnected)
            {
                // Reads into a local Status, so the shared m_MyStatus that GetStatusUpdate
                // maintains is not touched.
                Status MyStatus = new Status();

                if (HWStatus.GetStatus(MyStatus) == false)
                {
                    driverHwRevNum = -2;
                }
                else if (MyStatus.GetIntValue(XYPresentAddress) != XYBoardPresent)
                {
                    driverHwRevNum = -3;
                }
                else
                {
                    int driverRevAdrs = RevNumAddress;
                    LexiconEntry driverRevEntry = ScannerLexicon.Instance[driverRevAdrs];
                    UInt32 DriverRev = MyStatus.GetUInt32Value(driverRevAdrs);
                    // Pulls out only the bit field that the lexicon entry defines for
                    // RevNumAddress and returns it as a number.
                    driverHwRevNum = Status.GetUInt16Value(DriverRev,
                                                                    driverRevEntry.Attr.HighBitPos,
                                                                    driverRevEntry.Attr.LowBitPos);
                }
            }
            LogLib.Logger.Instance.Log((int)InstrInfo.DriverBoardHWRevInfo, driverHwRevNum);
            return driverHwRevNum;
        }

        /// <summary>
        /// Returns false in three cases: not connected, bitPos outside the field, or a failed
        /// status read. A false result therefore does not show that the bit was actually read as
        /// clear.
        /// </summary>
        public bool IsElmoBitSet(bool isAF, UInt16 bitPos)
        {
            if (IsConnected == false)
            {
                return false;
            }

            int revAdrs = 0;
            if (isAF)
            {
                revAdrs = AFElmoErrorWordAddress;
            }
            else
            {
                revAdrs = XYElmoErrorWordAddress;
            }

            LexiconEntry ErrorWordEntry = ScannerLexicon.Instance[revAdrs];
            // bitPos counts from the low end of the field, so the valid range is 0 to HighBitPos
            // minus LowBitPos; for example, HighBitPos 15 and LowBitPos 0 allow positions 0 to 15.
            if (bitPos > (ErrorWordEntry.Attr.HighBitPos - ErrorWordEntry.Attr.LowBitPos))
            {
                return false;
            }

            Status MyStatus = new Status();
            if (HWStatus.GetStatus(MyStatus) == false)
            {
                return false;
            }
            int statusAdrs = revAdrs;
            UInt32 statusReg = MyStatus.GetUInt32Value(statusAdrs);
            UInt16 ErrWord = Status.GetUInt16Value(statusReg, ErrorWordEntry.Attr.HighBitPos, ErrorWordEntry.Attr.LowBitPos);
            // bits holds the extracted field, and bitPos indexes into it, within the range checked
            // above.
            System.Collections.BitArray bits = Status.GetBitFieldValue(statusReg, ErrorWordEntry.Attr.HighBitPos, ErrorWordEntry.Attr.LowBitPos);

            return bits[bitPos];
        }

        protected void GetStatusUpdate()
        {
            // Runs as the HWStatus subscription callback registered in Create. It refreshes the
            // shared m_MyStatus in place, and the result of GetStatus is not checked here.
            HWStatus.GetStatus(m_MyStatus);
            
            int DriverPresent = m_MyStatus.GetIntValue(DriverPresentAddress);
            BoardInfo.BoardStatusResult afBoardRev = (BoardInfo.BoardStatusResult)m_MyStatus.GetIntValue(AFPresentAddress);
            BoardInfo.BoardStatusResult IOBoardRev = (BoardInfo.BoardStatusResult)m_MyStatus.GetIntValue(AuxPresentAddress);
            BoardInfo.BoardStatusResult xyBoardRev = (BoardInfo.BoardStatusResult)m_MyStatus.GetIntValue(XYPresentAddress);
           
            // All four present words must equal their expected codes at once; a single mismatch or
            // missing board sets m_AllBoardDetected to false.
            if ((DriverPresent == DriverBoardPresent) &&
                  ((int)afBoardRev == AFBoardPresent) &&
                    ((int)IOBoardRev == AuxBoardPresent) &&
                      ((int)xyBoardRev == XYBoardPresent))
            {
                m_AllBoardDetected = true;
            }
            else
            {
                m_AllBoardDetected = false;
            }

            
            if (m_MyStatus.GetIntValue(InitDoneAddress) != 0)
            {
                m_isDSPInitialized = true;
            }
            else
            {
                m_isDSPInitialized = false;
            }
        }


        protected void ShutDownSubSystems()
        {
            // Does nothing when not connected. Otherwise shuts down in a fixed order: autofocus
            // and stages first, then lasers, then cassette, loader and door, and the two DSP
            // subsystems last.
            if (m_IsConnected)
            {
                AutoFocus.ShutDown();
                FastStage.ShutDown();
                SlowStage.ShutDown();
                RedLaser.ShutDown();
                GreenLaser.ShutDown();
                Cassette.ShutDown();
                Loader.ShutDown();
                Door.ShutDown();
                DSPTrace.ShutDown();
                DSPInstr.ShutDown();
            }
        }

        /// <summary>
        /// This method will try to lock the Subsystem(s) for a lockTimeOut or until
        /// the subsystem is locked.
        /// </summary>
        /// <param name="SubSysIDs">IDs of the subsystem to be locked</param>
        /// <param name="taskName">Optional string representing name of the task which is locking the subsystem</param>
        /// <returns>true if lock is successfull, false otherwise</returns>
        public bool LockSubsys(List<SS> SubSysIDs, string taskName, UInt32 lockTimeOut)
        {
            // Tries once at time 0 and then every sleepDuration ms while loopCount*500 <=
            // lockTimeOut, sleeping after each failure, including the last. Example: lockTimeOut
            // 1200 gives attempts at loopCount 0, 1 and 2, about 1500 ms of sleep, then false;
            // lockTimeOut 0 gives one attempt and a 500 ms sleep before false.
            int sleepDuration = 500;
            int loopCount = 0;    //number of times to loop in the below for statement

            //looping for lockTimeOut millisec or until the subsystem is locked
            for (loopCount = 0; loopCount * sleepDuration <= lockTimeOut; loopCount++)
            {
                if (LockSubsys(SubSysIDs, taskName))
                {
                    return true;
                }
                Thread.Sleep(sleepDuration);
            }
            return false;
        }

        /// <summary>
        /// This method locks the subsystem(s) specified by SubSysIDs paramter
        /// taskName is optional for logging purpose
        /// </summary>
        /// <param name="SubSysIDs">IDs of the subsystem to be locked</param>
        /// <param name="taskName">Optional string representing name of the task which is locking the subsystem</param>
        /// <returns>true if lock is successfull, false otherwise</returns>

        public bool LockSubsys(List<SS> SubSysIDs, string taskName)
        {
            // IDs with no entry in LoadedSubsystems are skipped without notice, so an empty list,
            // or one whose IDs are all unknown, leads to a true result.
            List<SubSystem> SubSystems = new List<SubSystem>();
            foreach (SS SubSysID in SubSysIDs)
            {
                if (SubSystemFactory.LoadedSubsystems.ContainsKey((int)SubSysID))
                {
                    SubSystems.Add(SubSystemFactory.LoadedSubsystems[(int)SubSysID]);
                }
            }

            return LockSubsys(SubSystems, taskName);

        }

        protected bool LockSubsys(List<SubSystem> SubSystems, string taskName)
        {
            // All or nothing under the instance monitor, which the unlock methods also take. On
            // the first SetLock failure, only the subsystems locked during this call are released,
            // then false is returned; an empty list returns true.
            lock (this)
            {
                bool LockSuccessful = true;
                List<SubSystem> LockedSubSys = new List<SubSystem>();
                foreach (SubSystem ss in SubSystems)
                {
                    if (ss.SetLock(taskName) == false)
                    {
                        LockSuccessful = false;
                        break;
                    }
                    LockedSubSys.Add(ss);
                }
                if (LockSuccessful)
                {
                    return true;
                }
                //couldn't lock every SubSys requested - release the lock
                foreach (SubSystem ss in LockedSubSys)
                {
                    ss.ReleaseLock();
                }
                return false;
            }
        }

        
        public void UnlockSubsys(List<SS> SubSysIDs)
        {
            // Resolves IDs the same way LockSubsys does, so IDs that are not loaded are ignored.
            List<SubSystem> SubSystems = new List<SubSystem>();
            foreach (SS SubSysID in SubSysIDs)
            {
                if (SubSystemFactory.LoadedSubsystems.ContainsKey((int)SubSysID))
                {
                    SubSystems.Add(SubSystemFactory.LoadedSubsystems[(int)SubSysID]);
                }
            }
            UnlockSubsys(SubSystems);
        }


        protected void UnlockSubsys(List<SubSystem> SubSystems)
        {
            lock (this)
            {
                // Calls ReleaseLock on every resolved subsystem without a task name, under the
                // same monitor as locking.
                foreach (SubSystem ss in SubSystems)
                {
                    ss.ReleaseLock();
                }
            }
        }
        public void UnlockSubsys(List<SS> SubSysIDs, string taskName)
        {
            // Same resolution as the overload without a task name, but taskName is passed through
            // to each subsystem's ReleaseLock.
            List<SubSystem> SubSystems = new List<SubSystem>();
            foreach (SS SubSysID in SubSysIDs)
            {
                if (SubSystemFactory.LoadedSubsystems.ContainsKey((int)SubSysID))
                {
                    SubSystems.Add(SubSystemFactory.LoadedSubsystems[(int)SubSysID]);
                }
            }
            UnlockSubsys(SubSystems, taskName);
        }
        protected void UnlockSubsys(List<SubSystem> SubSystems, string taskName)
        {
            lock (this)
            {
                foreach (SubSystem ss in SubSystems)
                {
                    // Unlike the overload without a task name, this passes taskName to
                    // ReleaseLock(taskName).
                    ss.ReleaseLock(taskName);
                }
            }
        }
        #endregion //Public Methods


        #region Private Methods

        private void Create()
        {
            // Sets up every field the other methods use, so it must run before status, display,
            // shutdown or locking code. Each factory result is cast to its concrete class, and a
            // mismatched type would throw an InvalidCastException here.
            Lex = ScannerLexicon.Instance;
            CmdMgr = CommandMgr.Instance;
            HWStatus = CommLib.HWStatus.Instance;

            this.FastStage = (FastStageClass)SubSystemFactory.Instance(SS.SSFastStage);
            this.SlowStage = (SlowStageClass)SubSystemFactory.Instance(SS.SSSlowStage);
            this.AutoFocus = (AutoFocusClass)SubSystemFactory.Instance(SS.SSAutoFocus);
            this.Cassette = (CassetteClass)SubSystemFactory.Instance(SS.SSCassette);
            this.Loader = (LoaderClass)SubSystemFactory.Instance(SS.SSLoader);
            this.Door = (DoorClass)SubSystemFactory.Instance(SS.SSDoor);
            this.RedLaser = (RedLaserClass)SubSystemFactory.Instance(SS.SSRedLaser);
            this.GreenLaser = (GreenLaserClass)SubSystemFactory.Instance(SS.SSGreenLaser);
            this.DAQ = (DAQClass)SubSystemFactory.Instance(SS.SSDAQ);
            this.RedChannel = (RedChannelClass)SubSystemFactory.Instance(SS.SSRedChannel);
            this.GreenChannel = (GreenChannelClass)SubSystemFactory.Instance(SS.SSGreenChannel);
            
            this.LineDataProcessor = (LineDataProcessorClass)SubSystemFactory.Instance(SS.SSLineDataProcessor);
            
            this.ScanCollator = (ScanCollatorClass)SubSystemFactory.Instance(SS.SSScanCollator);

            #region initialize DCM subSystems
            this.ADCDCM = (ADCDCMClass)SubSystemFactory.Instance(SS.SSAdcDCM);
            
            this.SDRamDCM = (SDRamDCMClass)SubSystemFactory.Instance(SS.SSSDRamDCM);           
            #endregion

            #region DSP Subsystems
            this.DSPTrace = (DSPTraceClass)SubSystemFactory.Instance(SS.SSDSPTrace);
           
            this.DSPInstr = (DSPInstrClass)SubSystemFactory.Instance(SS.SSDSPInstr);
            #endregion


            
            Sim = (SimClass)SubSystemFactory.Instance(SS.SSSimHostInterop);
            StatusMonitor = (StatusMonitorClass)SubSystemFactory.Instance(SS.SSStatusMonitor);

            // Registers GetStatusUpdate under SS.SSInstrument and keeps the returned handle in
            // m_StatusUpdEvt; m_MyStatus, the buffer that the callback fills, is created on the
            // next line.
            m_StatusUpdEvt = HWStatus.Subscribe(SS.SSInstrument, GetStatusUpdate);
            m_MyStatus = new Status();
            m_StatusLock = new object();
            // Starts out disconnected and unconfigured, with an empty serial number and zeroed
            // error state, until later connection and configuration steps change these values.
            IsConnected = false;
            IsConfigured = false;
            SerialNumber = String.Empty;
            IsNoSlotForEject = false;
            LastErrorByteCode = 0;
        }

        #endregion
    }  
}
