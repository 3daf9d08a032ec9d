/*
 * Runs the autoloader and ADC calibration activities of the instrument and defines the log
 * messages they use. Each activity that drives hardware follows one pattern: it builds a list of
 * the subsystems it needs, calls BeginActivity and gives up at once if that fails, does its work
 * inside a try block, maps a ScannerException to SubSystemError and any other exception to
 * UnexpectedError, and calls EndActivity in the finally block. ReadBarcodes and CalibrateADC can
 * be switched off through flags, and they then call SkipActivity instead. The LED updates only
 * talk to the cassette, and the single-slot update runs without Begin/EndActivity.
 * ConfigureAutoloaderAct loads the autoloader flags from the configuration, and
 * BuildAutoLoaderActTable fills the shared LogMsgs table whose message ids the activities log.
 */
namespace Agilent.MicroArrayScanner.SystemLib
{
	using Agilent.MicroArrayScanner.UtilLib;
	using Agilent.MicroArrayScanner.LogLib;
	using Agilent.MicroArrayScanner.SubSysLib;
	using Agilent.MicroArrayScanner.CommLib;
	using System.Collections.Generic;
	using System;

	using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
	using LexSS = Agilent.MicroArrayScanner.UtilLib.Lexicon.SS;
	using LexDAQ = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
	using LexActRslt = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ActivityResult.ResultCodes;
	using CloseDoorLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CloseDoor;
	using OpenDoorLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.OpenDoor;
	using InitDoorLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.InitDoor;
	using InitCassetteLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.InitCassette;
	using LoadSlideLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.LoadSlide;
	using EjectSlideLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.EjectSlide;
	using ReadBarcodesLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ReadBarcodes;
	using CalibCassetteLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CalibrateCassettePositions;
	using UpdateSlotLedLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.UpdateDSPSlotLed;
	using CassetteLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette;

	// Class to setup and run the Instrument
	public partial class Instrument : InstrumentBase, IConfigurable
	{
        #region AutoloaderAct

        /// <summary>
        /// Read barcodes activity.
        /// </summary>
        public override LexActRslt ReadBarcodes(List<int> WfMessages)
        {

            // The same SS value is used for BeginActivity, EndActivity or SkipActivity, and for
            // the activity name in error logs, so the three always refer to the same activity.
            LexSS ssLexVal = LexSS.SSReadBarcodes;
            LexActRslt ret = LexActRslt.Success;

            Logger.Instance.Log((int)ReadBarcodesLex.Info.ReadingBarcodes);

            // DoReadBarcodes comes from ConfigureAutoloaderAct. When it is false no hardware is
            // touched and the method returns Success after SkipActivity.
            if (DoReadBarcodes)
            {

                // Door, loader and cassette are all claimed for the activity, because the checks
                // below read the door and loader state while the cassette moves.
                List<LexSS> allActSubSystems = new List<LexSS>();

                allActSubSystems.Add(Door.GetID());
                allActSubSystems.Add(Loader.GetID());
                allActSubSystems.Add(Cassette.GetID());

                ret = BeginActivity(ssLexVal, allActSubSystems);
                // If BeginActivity fails, the method returns before the try block, so EndActivity
                // is never called for an activity that never began.
                if (ret != LexActRslt.Success)
                    return ret;

                // The finally block calls EndActivity on every path after a successful
                // BeginActivity, including the two early returns from the position checks.
                try
                {
                    // check for slide or other obstruction in cassette
                    if (Loader.LoadSensorInCassette)
                    {
                        // The check stops the read while the loader sensor reports something
                        // inside the cassette, before the cassette is moved.
                        Logger.Instance.Log((int)ReadBarcodesLex.Errs.IllegalLoaderArmPos);
                        return LexActRslt.ActivityError;
                    }

                    // check for closed door
                    if (!Door.IsDoorClosed)
                    {
                        Logger.Instance.Log((int)ReadBarcodesLex.Errs.IllegalDoorPos);
                        return LexActRslt.ActivityError;
                    }

                    // move to barcode read position
                    if (Math.Abs(Cassette.CurrentPosition - Cassette.Position((int)CassetteLex.Positions.Park)) > 1.0 / 2000)
                    {
                        Cassette.Move(Cassette.Position((int)CassetteLex.Positions.Park));
                    }

                    // The reader mode is set and the reader switched on before the read, and it is
                    // switched off right after the read. If ReadBarcodes throws, the switch-off
                    // step is skipped.
                    Cassette.SetBarcodeReaderMode(true);
                    Cassette.SetBarcodeReaderOnOff(true);
                    Cassette.ReadBarcodes();
                    Cassette.SetBarcodeReaderOnOff(false);

                    // move back just inside the high motion limit
                    Cassette.Move(Cassette.GeneralParams.HighMotionLimit - 1.0 / 2000);
                }
                catch (ScannerException ex)
                {
                    // The byte code of the subsystem exception is saved in LastErrorByteCode so
                    // that it can be read after the activity has ended. Other exceptions leave it
                    // unchanged.
                    LastErrorByteCode = ex.ByteCode;
                    ret = LexActRslt.SubSystemError;

                    Logger.Instance.Log((int)LexActRslt.SubSystemError, GetFullName(ssLexVal));
                }
                catch (Exception ex)
                {
                    ret = LexActRslt.UnexpectedError;

                    ScannerException.Log((int)ret, ex, GetFullName(ssLexVal));
                }
                finally
                {
                    EndActivity(ssLexVal, ret, allActSubSystems);
                }
            }
            else
            {
                SkipActivity(ssLexVal);

            }

            return ret;
        }

        /// <summary>
        /// Update the DSP cassette slot status LED's in both the system application and the DSP.
        /// </summary>
        public override LexActRslt UpdateDSPSlotLed(SlotClass slot)
        {

            // This SS value only names the operation in error logs, because no Begin/EndActivity
            // is done for a single LED update.
            LexSS ssLexVal = LexSS.SSUpdateDSPSlotLED;
            LexActRslt ret = LexActRslt.Success;

            // Unlike the other activities, this update claims no subsystems and always runs. It is
            // not gated by a configuration flag.
            try
            {
                // update the led
                Cassette.UpdateLED(slot);
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                ret = LexActRslt.SubSystemError;

                Logger.Instance.Log((int)LexActRslt.SubSystemError, GetFullName(ssLexVal));
            }
            catch (Exception ex)
            {
                ret = LexActRslt.UnexpectedError;

                ScannerException.Log((int)ret, ex, GetFullName(ssLexVal));
            }
            finally
            {
                // On any failure a second message names the slot. For example, slot 3 fills the
                // {0} of the UpdateFailed text defined in BuildAutoLoaderActTable, giving
                // "...cassette slot '3' status LED...".
                if (ret != LexActRslt.Success)
                {
                    Logger.Instance.Log((int)UpdateSlotLedLex.Errs.UpdateFailed, slot.SlotNum);
                }
            }

            return ret;
        }

        /// <summary>
        /// Resync the DSP cassette slot status LED's in both the system application and the DSP.
        /// </summary>
        public override LexActRslt ResyncDSPSlotLeds(SlotsClass slots)
        {

            // Resyncs every slot in one activity. Begin/EndActivity are called without a subsystem
            // list, unlike ReadBarcodes.
            LexSS ssLexVal = LexSS.SSResyncDSPSlotLEDs;
            LexActRslt ret = LexActRslt.Success;

            ret = BeginActivity(ssLexVal);
            if (ret != LexActRslt.Success)
                return ret;
            // slotnum records the slot currently being updated, so the failure message in finally
            // names the slot whose update threw. With an empty slots collection the loop does
            // nothing, the result is Success, and slotnum stays 0.
            int slotnum = 0;

            try
            {
                // The slots are updated in the collection's order, and the first exception stops
                // the loop, so slots after the failing one are not updated.
                foreach (SlotClass slot in slots)
                {
                    slotnum = slot.SlotNum;
                    Cassette.UpdateLED(slot);
                }
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                ret = LexActRslt.SubSystemError;

                Logger.Instance.Log((int)LexActRslt.SubSystemError, GetFullName(ssLexVal));
            }
            catch (Exception ex)
            {
                ret = LexActRslt.UnexpectedError;

                ScannerException.Log((int)ret, ex, GetFullName(ssLexVal));
            }
            finally
            {
                // Failure is logged with the last slot number tried before EndActivity reports the
                // result.
                if (ret != LexActRslt.Success)
                {
                    Logger.Instance.Log((int)UpdateSlotLedLex.Errs.UpdateFailed, slotnum);
                }
                EndActivity(ssLexVal, ret);
            }

            return ret;
        }

        /// <summary>
        /// Build the Autoloader activity error table.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildAutoLoaderActTable()
        {
            // Registers the text, level, scope and rendering for each autoloader message id in the
            // static LogMsgs table. The Logger calls elsewhere pass only the id plus the values
            // for the {n} placeholders.
            LogMsg.LogScope scope = LogMsg.LogScope.Activity;
            // Progress messages are added at Debug level, and some are shown in the status bar.
            LogMsg.LogLevel level = LogMsg.LogLevel.Debug;

            // The entries that give no rendering argument use the LogMsg default rendering.
            LogMsgs.Add(new LogMsg(level, scope, (int)CloseDoorLex.Info.ClosingDoor, "Closing door.", LogMsg.LogRendering.StatusBar));
            LogMsgs.Add(new LogMsg(level, scope, (int)InitDoorLex.Info.InitDoor, "Initializing door."));
            LogMsgs.Add(new LogMsg(level, scope, (int)InitCassetteLex.Info.InitCassette, "Initializing cassette."));
            LogMsgs.Add(new LogMsg(level, scope, (int)OpenDoorLex.Info.OpeningDoor, "Opening door.", LogMsg.LogRendering.StatusBar));
            LogMsgs.Add(new LogMsg(level, scope, (int)LoadSlideLex.Info.LoadingSlide, "Loading slide from slot {0}.", LogMsg.LogRendering.StatusBar));
            LogMsgs.Add(new LogMsg(level, scope, (int)LoadSlideLex.Info.RetryLoadingSlide, "Retry:loading slide.", LogMsg.LogRendering.StatusBar));
            LogMsgs.Add(new LogMsg(level, scope, (int)EjectSlideLex.Info.EjectingSlide, "Ejecting slide.", LogMsg.LogRendering.StatusBar));
            LogMsgs.Add(new LogMsg(level, scope, (int)EjectSlideLex.Info.RetryEjectingSlide, "Retry: Ejecting slide.", LogMsg.LogRendering.StatusBar));
            LogMsgs.Add(new LogMsg(level, scope, (int)ReadBarcodesLex.Info.ReadingBarcodes, "Reading barcodes.", LogMsg.LogRendering.StatusBar));

            // Failure message definitions
            LogMsg.LogLevel failLevel = LogMsg.LogLevel.Error;

            LogMsgs.Add(new LogMsg(failLevel, scope, (int)CloseDoorLex.Errs.IllegalLoaderArmPos, "Door close failed: Illegal loader arm position (arm in cassette)."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)CloseDoorLex.Errs.IllegalCassettePos, "Door close failed: Illegal cassette position."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)CloseDoorLex.Errs.IllegalDoorPos, "Door close failed: Illegal door position."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)OpenDoorLex.Errs.IllegalLoaderArmPos, "Door open failed: Illegal loader arm position (arm in cassette)."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)OpenDoorLex.Errs.IllegalCassettePos, "Door open failed: Illegal cassette position."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)OpenDoorLex.Errs.Error, "Door open failed."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)ReadBarcodesLex.Errs.IllegalLoaderArmPos, "Barcode read failed: Illegal loader arm position."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)ReadBarcodesLex.Errs.IllegalCassettePos, "Barcode read failed: Illegal cassette position."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)ReadBarcodesLex.Errs.IllegalDoorPos, "Barcode read failed: Illegal door position."));
            // This entry takes two placeholder values, {0} and {1}, so a log call for it must
            // supply two arguments.
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)ReadBarcodesLex.Errs.ReadCurrentBarcodeFailed, "Reading the barcode of the loaded slide failed: {0} ({1})."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)InitCassetteLex.Errs.IllegalLoaderArmPos, "Cassette initialization failed: Illegal loader arm position (arm in cassette)."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)OpenDoorLex.Errs.FailedToDeactivateSensor, "Door open failed: Door closed sensor still activated."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)CloseDoorLex.Errs.FailedToActivateSensor, "Door close failed: Door sensor not activated."));

            // Slot calibration failures carry three values: the slot and both tab readings.
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)CalibCassetteLex.Errs.SlotCalibrationFailed, "Cassette calibration failed: Slot '{0}' failed to calibrate; Front Tab = '{1}'; Rear Tab = '{2}'."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)LoadSlideLex.Errs.LoadSlideObstructedPathSlidePosition, "Load failed: A slide is obstructing the cassette."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)LoadSlideLex.Errs.LoadSlideFollowingError, "Load failed: Following error on stage '{0}' during slide load."));
            // Only the overall LoadSlide and EjectSlide failures (Errs.Error) render as a dialog
            // (shown to the user); the detailed causes only go to the log.
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)LoadSlideLex.Errs.Error, "Activity LoadSlide failed.", LogMsg.LogRendering.Dialog));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)LoadSlideLex.Errs.LoadSlideEmptySlot, "Load failed: Slot '{0}' is empty."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)LoadSlideLex.Errs.LoadSlideBadPosition, "Load failed: Cassette not at correct position to load slide from slot '{0}'."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)LoadSlideLex.Errs.LoadSlideFailedToLoad, "Load failed: unable to retrieve slide from cassette."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)EjectSlideLex.Errs.EjectSlideObstructedPath, "Eject failed: A slide is obstructing the cassette."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)EjectSlideLex.Errs.EjectSlideFollowingError, "Eject failed: Following error on stage '{0}' during slide eject."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)EjectSlideLex.Errs.Error, "Activity EjectSlide failed.", LogMsg.LogRendering.Dialog));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)EjectSlideLex.Errs.EjectSlideSlotNotEmpty, "Eject failed: Slot '{0}' occupied before slide eject."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)EjectSlideLex.Errs.EjectSlideBadPosition, "Eject failed: Cassette not at correct position to eject slide to slot '{0}'."));
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)EjectSlideLex.Errs.EjectSlideNotReturned, "Eject failed: unable to move slide into cassette."));
            // This message is logged by UpdateDSPSlotLed and ResyncDSPSlotLeds with a slot number
            // as {0}.
            LogMsgs.Add(new LogMsg(failLevel, scope, (int)UpdateSlotLedLex.Errs.UpdateFailed, "Update the DSP cassette slot '{0}' status LED color state failed."));
        }

        /// <summary>
        /// Configure the Autoloader activities settings.
        /// </summary>
        private void ConfigureAutoloaderAct(Config cfg)
        {
            // Each flag is read by its lexicon nominal id from the configuration. DoReadBarcodes
            // decides whether ReadBarcodes runs or is skipped.
            DoReadBarcodes = cfg.GetBool((int)ReadBarcodesLex.Nominals.DoReadBarcodes);
            DoOpenDoor = cfg.GetBool((int)OpenDoorLex.Nominals.DoOpenDoor);
            DoCloseDoor = cfg.GetBool((int)CloseDoorLex.Nominals.DoCloseDoor);
        }

        #endregion AutoloaderAct

        #region ADCAct

        /// <summary>
        /// Calibrate the ADC activity.
        /// </summary>
        public override LexActRslt CalibrateADC(List<int> WfMessages)
        {
            // ret starts as Success so that the skip path and a clean run both return Success
            // unless the checks or an exception change it.
            LexActRslt ret = LexActRslt.Success;
            LexSS ssLexVal = LexSS.SSCalibADC;
            // The check methods set these flags through ref parameters. They are resolved into the
            // result in finally, not at the moment of the check.
            bool bWarning = false;
            bool bError = false;

            // Message ids in this activity are passed as raw integers rather than as lexicon enum
            // values.
            Logger.Instance.Log(152109319);

            // Results are collected in a new parameter object, so the current calibration is only
            // replaced once the outcome is known.
            ScanCalibParamsClass newParams = new ScanCalibParamsClass();

            // When ADC calibration is disabled, the activity is skipped before any subsystem is
            // claimed, and CurScanCalibParams and WfMessages are left untouched.
            if (!CAP.DoADCCal)
            {
                SkipActivity(ssLexVal);
                return ret;
            }

            List<LexSS> allActSubSystems = new List<LexSS>();
            allActSubSystems.Add(DAQ.GetID());

            // If BeginActivity fails, the method returns without EndActivity and without adding
            // any workflow message.
            ret = BeginActivity(ssLexVal, allActSubSystems);
            if (ret != LexActRslt.Success)
                return ret;

            try
            {
                // The first acquisition uses the offset input. The mean of each channel becomes
                // its offset, and the binned standard deviation becomes its noise.
                DAQ.SetInputSwitch(LexDAQ.InputSwitchPositions.ISPOffset);

                // acquire high pmt and high ref channel
                DAQADCData Data = new DAQADCData();
                DAQ.AcquireCalibration(Data);
                newParams.RedHighOffset = Data.RedHigh.Mean;
                newParams.RedLowOffset = Data.RedLow.Mean;
                newParams.GreenHighOffset = Data.GreenHigh.Mean;
                newParams.GreenLowOffset = Data.GreenLow.Mean;
                Logger.Instance.Log(152109313, newParams.RedHighOffset, newParams.RedLowOffset, newParams.GreenHighOffset, newParams.GreenLowOffset);

                // The offsets are checked before the noise values are filled in. The check can
                // only raise the warning or error flags, and it does not stop the sequence.
                CheckOffsets(newParams, ref bWarning, ref bError);

                // get noise at high pmt offset and high ref channel
                newParams.RedHighNoise = Data.RedHigh.BinnedStdDev;
                newParams.RedLowNoise = Data.RedLow.BinnedStdDev;
                newParams.GreenHighNoise = Data.GreenHigh.BinnedStdDev;
                newParams.GreenLowNoise = Data.GreenLow.BinnedStdDev;
                Logger.Instance.Log(152109314, newParams.RedHighNoise, newParams.RedLowNoise, newParams.GreenHighNoise, newParams.GreenLowNoise);

                // Dark noise reuses the high-channel noise from the offset acquisition, and the
                // point counts come from the high channels of that same acquisition.
                newParams.RedDarkNoise = newParams.RedHighNoise;
                newParams.GreenDarkNoise = newParams.GreenHighNoise;
                newParams.GreenNoOfPts = (uint)Data.GreenHigh.Data.Count;
                newParams.RedNoOfPts = (uint)Data.RedHigh.Data.Count;

                // get offsets with pmt disconnected and gain ratios
                DAQ.SetInputSwitch(LexDAQ.InputSwitchPositions.ISPReference);
                // The same Data object is refilled by the reference acquisition, so the offset
                // readings are only available through newParams from here on.
                DAQ.AcquireCalibration(Data);

                // Each gain ratio is the offset-corrected high mean divided by the
                // offset-corrected low mean. For example, a red high mean of 1010 with offset 10
                // gives 1000, a red low mean of 60 with offset 10 gives 50, and RedGainRatio is
                // then 1000 / 50 = 20.
                double redHigh = Data.RedHigh.Mean - newParams.RedHighOffset;
                double redLow = Data.RedLow.Mean - newParams.RedLowOffset;

                double greenHigh = Data.GreenHigh.Mean - newParams.GreenHighOffset;
                double greenLow = Data.GreenLow.Mean - newParams.GreenLowOffset;

                Logger.Instance.Log(152109315, redHigh, redLow, greenHigh, greenLow);

                newParams.RedGainRatio = redHigh / redLow;
                newParams.GreenGainRatio = greenHigh / greenLow;
                Logger.Instance.Log(152109316, newParams.RedGainRatio, newParams.GreenGainRatio);

                // Like CheckOffsets, this can only set the flags, so the input switch is still
                // returned to the PMT position below.
                CheckGainRatios(newParams, ref bWarning, ref bError);

                // disconnect from reference voltages
                DAQ.SetInputSwitch(LexDAQ.InputSwitchPositions.ISPPMT);
                DAQ.AcquireCalibration(Data);

            }
            catch (ScannerException ex)
            {
                // If an exception occurs partway through, the input switch is not returned to the
                // PMT position by this method.
                LastErrorByteCode = ex.ByteCode;
                ret = LexActRslt.SubSystemError;

                Logger.Instance.Log((int)LexActRslt.SubSystemError, GetFullName(ssLexVal));
            }
            catch (Exception ex)
            {
                ret = LexActRslt.UnexpectedError;

                ScannerException.Log((int)ret, ex, GetFullName(ssLexVal));
            }
            finally
            {
                // The flags set by the checks override a Success result from the try block, but
                // not exception results. An error flag gives ActivityError, otherwise a warning flag
                // gives ActivityWarning.
                if (bError && ret == LexActRslt.Success)
                { ret = LexActRslt.ActivityError; }
                else if (bWarning && ret == LexActRslt.Success)
                { ret = LexActRslt.ActivityWarning; }

                // The new parameters are stored and marked valid only on Success or
                // ActivityWarning. On any failure, the previous CurScanCalibParams stays in place.
                if (ret == LexActRslt.Success || ret == LexActRslt.ActivityWarning)
                {
                    CurScanCalibParams = newParams;
                    CurScanCalibParams.IsValid = true;
                }

                // WfMessages receives at most one message per run: one id for a warning and
                // another for any failure. The list must be non-null whenever one of these results
                // is possible.
                if (ret == LexActRslt.ActivityWarning)
                {
                    //activity was executed with warnings; set scan warning message
                    WfMessages.Add(152109058);
                }

                if (ret == LexActRslt.ActivityError || ret == LexActRslt.SubSystemError
                    || ret == LexActRslt.UnexpectedError)
                {
                    //scan cal activity failed; set scan warning message
                    WfMessages.Add(152109057);
                }

                // EndActivity receives the final result after the flags have been applied, so a
                // check failure is reported as ActivityError even though no exception occurred.
                EndActivity(LexSS.SSCalibADC, ret, allActSubSystems);
            }

            return ret;
        }
        #endregion ADCAct
	}
}
