/*
 * Implements part of the scanner's top-level Instrument: one routine reduces a PMT reference-light
 * sweep to an intensity set point, and the rest are workflow activities for collating a scan,
 * connecting to the DSP, setting the status LED, turning on both lasers, and initializing or
 * clearing the slide loader. Most activities lock their subsystems with BeginActivity, run the
 * hardware calls inside try, and release the locks through EndActivity in finally. A
 * ScannerException becomes SubSystemError, and its byte code is kept in LastErrorByteCode; any
 * other exception becomes UnexpectedError. InitLoader calls ClearLoader, and ClearLoader calls
 * EjectSlide. Several activities also append workflow message codes to the caller's WfMessages
 * list.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host;
using ActEvt = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using System.Security.Principal;
using System.Diagnostics;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Display;
using SS = Agilent.MicroArrayScanner.UtilLib.Lexicon.SS;
using InstrErrs = Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument.Errs;
using StatusLedLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.UpdateDSPStatusLed;
using InitLoaderLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.InitLoader;
using ClearLoaderLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ClearLoader;
using DoorLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Door;
using LoaderLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Loader;
using CassetteLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

namespace Agilent.MicroArrayScanner.SystemLib
{
    // Top-level class, represents the complete hardware system
    public partial class Instrument : InstrumentBase, IConfigurable
    {
        /// <summary>
        /// Picks the reference-light intensity set point from per-step PMT readings. It averages
        /// each step, finds a knee on the high-gain curves, and fits a line to the points up to
        /// that knee. The set point starts at 80% of the knee level. It is lowered if the brighter
        /// PMT would pass 30000 counts, and it is set to -1 if the dimmer PMT would fall below
        /// 2000. Results and diagnostics go back into calibParams, and raw data is written to CSV
        /// when an output folder is set.
        /// </summary>
        private void AnalyzeData(PMTRefLightCalibParamsClass calibParams)
        {
            // The loop count comes from MeanRedHighSteps, so the other three step lists need at
            // least as many entries. Averages are appended, so the *StepAve lists must start
            // empty; otherwise their indexes would not line up with RefLightIntensityLevels.
            for (int i = 0; i < calibParams.MeanRedHighSteps.Count; i++)
            {
                calibParams.MeanRedHighStepAve.Add(Stats.Mean(calibParams.MeanRedHighSteps[i]));
                calibParams.MeanRedLowStepAve.Add(Stats.Mean(calibParams.MeanRedLowSteps[i]));
                calibParams.MeanGrnHighStepAve.Add(Stats.Mean(calibParams.MeanGrnHighSteps[i]));
                calibParams.MeanGrnLowStepAve.Add(Stats.Mean(calibParams.MeanGrnLowSteps[i]));
            }

            // The knee is searched on the high-gain averages only, and a negative index means no
            // knee was found.
            int kneePointRedIdx = GetRefLightControlSettingKneePointIdx(calibParams.MeanRedHighStepAve);
            int kneePointGrnIdx = GetRefLightControlSettingKneePointIdx(calibParams.MeanGrnHighStepAve);
            Logger.Instance.Log(153485827, kneePointRedIdx, kneePointGrnIdx);
            calibParams.CalibStatusInfo = string.Format("DiagInfo: kneePointRedIdx = {0}, kneePointGrnIdc = {1}", kneePointRedIdx, kneePointGrnIdx);
            // If either channel has no knee, the method returns early and SelectedIntensitySetPt
            // keeps whatever value it held before.
            if ((kneePointRedIdx < 0) || (kneePointGrnIdx < 0))
            {
                Logger.Instance.Log(153485571);
                return;
            }
            // Using the smaller index keeps both channels inside their rising region. For example,
            // red 5 and green 3 select 3.
            calibParams.SelectedkneePointIdx = kneePointRedIdx; // Take the lesser of the two
            if (calibParams.SelectedkneePointIdx > kneePointGrnIdx)
                calibParams.SelectedkneePointIdx = kneePointGrnIdx;

            Logger.Instance.Log(153485828,
                calibParams.RefLightIntensityLevels[calibParams.SelectedkneePointIdx],
                calibParams.MeanRedHighStepAve[calibParams.SelectedkneePointIdx],
                calibParams.MeanGrnHighStepAve[calibParams.SelectedkneePointIdx],
                calibParams.SelectedkneePointIdx);
            calibParams.CalibStatusInfo = string.Format("DiagInfo: Ref Light control setting at Knee point = {0:F2}", calibParams.RefLightIntensityLevels[calibParams.SelectedkneePointIdx]);
            calibParams.CalibStatusInfo = string.Format("DiagInfo: Measured PMT output counts at Knee point: Red = {0:F2}, Green = {1:F2}", calibParams.MeanRedHighStepAve[calibParams.SelectedkneePointIdx], calibParams.MeanGrnHighStepAve[calibParams.SelectedkneePointIdx]);

            // Linear function parameters, rising - high gain
            List<double> RL_Rising_C1 = calibParams.RefLightIntensityLevels.GetRange(0, calibParams.SelectedkneePointIdx + 1);
            // GetRange(0, idx + 1) includes the knee point itself. With idx 3, points 0 to 3 feed
            // the fits, so each list needs at least idx + 1 entries.
            List<double> RD_Rising_A1 = calibParams.MeanRedHighStepAve.GetRange(0, calibParams.SelectedkneePointIdx + 1);
            List<double> RD_Rising_B1 = calibParams.MeanGrnHighStepAve.GetRange(0, calibParams.SelectedkneePointIdx + 1);

            // Red PMT details:
            double InterceptA1 = 0;
            // Returns the slope and writes the intercept through ref. Light level is x and counts
            // are y, so the slope is counts per unit of light setting.
            double RedPMT_HiGain_Rising = Stats.SlopeAndIntercept(RL_Rising_C1, RD_Rising_A1, ref InterceptA1);

            double InterceptB1 = 0;
            double GreenPMT_HiGain_Rising = Stats.SlopeAndIntercept(RL_Rising_C1, RD_Rising_B1, ref InterceptB1);
            Logger.Instance.Log(153485832, "Red", RedPMT_HiGain_Rising, InterceptA1);
            Logger.Instance.Log(153485832, "Green", GreenPMT_HiGain_Rising, InterceptB1);
            calibParams.CalibStatusInfo = string.Format("DiagInfo: RedPMT_HiGain_Rising: Slope = {0:F2}, Intercept = {1:F2} ", RedPMT_HiGain_Rising, InterceptA1);
            calibParams.CalibStatusInfo = string.Format("DiagInfo: GreenPMT_HiGain_Rising: Slope = {0:F2}, Intercept = {1:F2} ", GreenPMT_HiGain_Rising, InterceptB1);

            // Check which PMT has the higher output at the knee point
            double pmt1HighGain_Rising, pmt1Intercept, pmt2HighGain_Rising, pmt2Intercept;
            pmt1HighGain_Rising = pmt1Intercept = pmt2HighGain_Rising = pmt2Intercept = 0.0;
            // pmt1 is whichever PMT reads higher at the knee. On an exact tie the else branch
            // runs, and green becomes pmt1.
            bool redPMTHigher = true;
            if (calibParams.MeanRedHighStepAve[calibParams.SelectedkneePointIdx] > calibParams.MeanGrnHighStepAve[calibParams.SelectedkneePointIdx])
            {
                pmt1HighGain_Rising = RedPMT_HiGain_Rising;
                pmt1Intercept = InterceptA1;
                pmt2HighGain_Rising = GreenPMT_HiGain_Rising;
                pmt2Intercept = InterceptB1;
            }
            else
            {
                redPMTHigher = false;
                pmt1HighGain_Rising = GreenPMT_HiGain_Rising;
                pmt1Intercept = InterceptB1;
                pmt2HighGain_Rising = RedPMT_HiGain_Rising;
                pmt2Intercept = InterceptA1;
            }

            // Worked case: a knee level of 0.5 gives a set point of 0.4. With a pmt1 slope of
            // 70000 and intercept 500, the predicted output is 0.4 * 70000 + 500 = 28500, which is
            // under the limit, so the set point stays at 0.4.
            calibParams.SelectedIntensitySetPt = calibParams.RefLightIntensityLevels[calibParams.SelectedkneePointIdx] * 0.8; // 80% of the knee point setting; the higher PMT output is limited to 30000

            double higherOutput = calibParams.SelectedIntensitySetPt * pmt1HighGain_Rising + pmt1Intercept;
            // With a slope of 80000 instead, 0.4 gives 32500. The output is then clamped to 30000,
            // and the set point is solved back from the line: (30000 - 500) / 80000 = 0.36875.
            if (higherOutput > 30000)
            {
                Logger.Instance.Log(153485831, redPMTHigher ? "Red" : "Green", higherOutput);
                higherOutput = 30000;
                // A flat fit cannot be inverted, so the set point drops to 0 instead of dividing
                // by zero.
                if (pmt1HighGain_Rising == 0)
                {
                    calibParams.SelectedIntensitySetPt = 0;
                }
                else
                {
                    calibParams.SelectedIntensitySetPt = (higherOutput - pmt1Intercept) / pmt1HighGain_Rising;
                }
            }

            double lowerOutput = calibParams.SelectedIntensitySetPt * pmt2HighGain_Rising + pmt2Intercept;
            // The int cast truncates, so 1999.7 becomes 1999 and is rejected. The value -1 is the
            // failure marker tested below.
            if (((int)lowerOutput) < 2000)
            {
                Logger.Instance.Log(153485570, redPMTHigher ? "Green" : "Red", lowerOutput);
                calibParams.SelectedIntensitySetPt = -1;
            }

            calibParams.CalibStatusInfo = string.Format("DiagInfo: selectedIntensitySetPt = {0:F2}", calibParams.SelectedIntensitySetPt);

            // This branch is reached only when lowerOutput was at least 2000, so the ratio below
            // never divides by zero.
            if (calibParams.SelectedIntensitySetPt >= 0)
            {
                Logger.Instance.Log(153485829, calibParams.SelectedIntensitySetPt,
                    (int)(calibParams.SelectedIntensitySetPt * (ushort.MaxValue)));
                // Uses higherOutput after any clamp to 30000, so the ratio reflects the outputs
                // actually predicted at the chosen set point.
                calibParams.HiLoPMTOutputRatio = higherOutput / lowerOutput;
                calibParams.PMTOutputAtSelSetPtRed = redPMTHigher ? higherOutput : lowerOutput;
                calibParams.PMTOutputAtSelSetPtGreen = redPMTHigher ? lowerOutput : higherOutput;
                Logger.Instance.Log(153485830, calibParams.PMTOutputAtSelSetPtRed,
                    calibParams.PMTOutputAtSelSetPtGreen, calibParams.HiLoPMTOutputRatio);
                calibParams.CalibStatusInfo = string.Format("DiagInfo: highPMTOutput = {0:F2}, lowPMTOutput = {1:F2}, HigherLowerPMTOutputRatio = {2:F2} ", higherOutput, lowerOutput, calibParams.HiLoPMTOutputRatio);
                // A ratio outside 0.25 to 4.0 is only logged, and the set point is kept.
                if ((calibParams.HiLoPMTOutputRatio < 0.25) || (calibParams.HiLoPMTOutputRatio > 4.0))
                {
                    Logger.Instance.Log(153486083);
                }
            }
            // An empty OutputFolder skips all file output.
            if (calibParams.OutputFolder != string.Empty)
            {
                // Now save the measurement to a CVS file for Data Analysis:
                string fileName = "";
                System.IO.TextWriter textWriter = null;
                for (int stepCnt = 0; stepCnt < calibParams.MeanRedHighSteps.Count; stepCnt++)
                {
                    // For folder "Cal" and step 2, the name becomes
                    // Cal\PMT_RefLight_Output_Data_Step2.csv, and a file with that name is
                    // overwritten.
                    fileName = string.Format("{0}PMT_RefLight_Output_Data_Step{1}.csv", (calibParams.OutputFolder + @"\"), stepCnt);
                    textWriter = new System.IO.StreamWriter(fileName);
                    textWriter.WriteLine(string.Format("R_High,R_Low,G_High,G_Low"));
                    // The row count follows the red high-gain list for that step, so the red low,
                    // green high and green low lists must be at least as long.
                    for (int measCnt = 0; measCnt < calibParams.MeanRedHighSteps[stepCnt].Count; measCnt++)
                    {
                        textWriter.WriteLine(string.Format("{0:F2},{1:F2},{2:F2},{3:F2}",
                            calibParams.MeanRedHighSteps[stepCnt][measCnt], calibParams.MeanRedLowSteps[stepCnt][measCnt], calibParams.MeanGrnHighSteps[stepCnt][measCnt], calibParams.MeanGrnLowSteps[stepCnt][measCnt]));
                    }
                    // Each step's file is closed before the next step's writer is opened.
                    textWriter.Close();
                    calibParams.CalibStatusInfo = string.Format("- PMT Reference Light output step {0} measurements dumped to file: '{1}'", stepCnt, fileName);
                }
                // The step-average file is written under Globals.TestOutputDir, not under
                // calibParams.OutputFolder.
                fileName = string.Format(@"{0}PMT_RefLight_Output_Data_StepAve.csv", (Globals.TestOutputDir + @"\"));
                textWriter = new System.IO.StreamWriter(fileName);
                textWriter.WriteLine(string.Format("RL_Lev,R_High,R_Low,G_High,G_Low"));
                // Each row pairs a step's averages with RefLightIntensityLevels at the same index,
                // so there must be one level per step.
                for (int aveCnt = 0; aveCnt < calibParams.MeanRedHighStepAve.Count; aveCnt++)
                {
                    textWriter.WriteLine(string.Format("{0:F2},{1:F2},{2:F2},{3:F2},{4:F2}",
                        calibParams.RefLightIntensityLevels[aveCnt], calibParams.MeanRedHighStepAve[aveCnt], calibParams.MeanRedLowStepAve[aveCnt], calibParams.MeanGrnHighStepAve[aveCnt], calibParams.MeanGrnLowStepAve[aveCnt]));
                }
                textWriter.Close();
            }
        }

        #region CollateScan

        /// <summary>
        /// Builds the raw and collated image paths for a scan, copies the channel calibration-error
        /// flags and scan settings into the collator, and then runs collation. This all happens
        /// under a lock on the collator alone.
        /// </summary>
        public override ActEvt.ActivityResult.ResultCodes CollateScan(ScanClass scan, uint lockTimeOut)
        {
            SS actID = SS.SSCollateSlot;
            ActEvt.ActivityResult.ResultCodes result = ActEvt.ActivityResult.ResultCodes.Success;
            List<SS> mutexes = new List<SS>();
            // Only the collator is locked. lockTimeOut is passed to BeginActivity, so a busy
            // collator can make this return a non-success result without collating.
            mutexes.Add(ScanCollator.GetID());

            Logger.Instance.Log(152961537);

            // If the activity cannot begin, the method returns before the try block, so
            // EndActivity is not called for it.
            result = BeginActivity(actID, mutexes, lockTimeOut);
            if (result != ActEvt.ActivityResult.ResultCodes.Success)
            {
                return result;
            }

            try
            {

                //Set file names.
                ScanCollator.SCollatorParams.RedChannelFileName = Globals.RawImageDir + @"\" + scan.RawImageBaseFileName + @"\Red.tif";
                // Both channel images are read from a per-scan subfolder. Base name S1 reads
                // RawImageDir\S1\Red.tif and RawImageDir\S1\Green.tif, and writes
                // CollatedImageDir\S1.tif.
                ScanCollator.SCollatorParams.GreenChannelFileName = Globals.RawImageDir + @"\" + scan.RawImageBaseFileName + @"\Green.tif";
                ScanCollator.SCollatorParams.CollatedFileName = Globals.CollatedImageDir + @"\" + scan.RawImageBaseFileName + ".tif";

                // A split red-green scan replaces the single output with two files. S1 becomes
                // S1_Red.tif and S1_Green.tif.
                if ((scan.ScanProtocol.SplitImage == ScanConfig.BoolExtType.True) &&
                    (scan.ScanProtocol.DyeChannel == ScanConfig.DyeChannelType.RedGreen))
                {
                    ScanCollator.SCollatorParams.CollatedFileName = Globals.CollatedImageDir + @"\" + scan.RawImageBaseFileName + "_Red.tif";
                    ScanCollator.SCollatorParams.CollatedFileNameGreen = Globals.CollatedImageDir + @"\" + scan.RawImageBaseFileName + "_Green.tif";
                }

                //Set PMT Calibration errors.
                ScanCollator.SCollatorParams.GreenPMTCalibError = this.GreenChannel.CalibrationError ? 1: (uint)0;
                // Each channel's CalibrationError flag is passed on as 1 when set and 0 otherwise.
                ScanCollator.SCollatorParams.RedPMTCalibError = this.RedChannel.CalibrationError ? 1 : (uint)0;

                //Set PMT Calibration errors.
                ScanCollator.SCollatorParams.GreenPMTCalibError = this.GreenChannel.CalibrationError ? 1 : (uint)0;
                ScanCollator.SCollatorParams.RedPMTCalibError = this.RedChannel.CalibrationError ? 1 : (uint)0;

                //Set scan parameters
                ScanCollator.SetScanParams(scan);

                //Run actual collation.
                ScanCollator.PerformCollation();
            }

            catch (ScannerException se)
            {
                // The subsystem byte code is kept in LastErrorByteCode so it can still be read
                // after this activity ends.
                LastErrorByteCode = se.ByteCode;
                result = ActEvt.ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActEvt.ActivityResult.ResultCodes.SubSystemError, GetFullName(actID));
            }

            catch (Exception e)
            {
                // Any other exception is logged with the activity's full name and reported as
                // UnexpectedError.
                result = ActEvt.ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, e, GetFullName(actID));
            }

            finally
            {
                // Runs on success and on failure alike, so the collator lock is always handed back
                // to EndActivity.
                EndActivity(actID, result, mutexes);
            }

            return result;
        }


        #endregion

        #region BuildCollateActTable
        /// <summary>
        /// This implementation builds the list of resources used by the collate scan activity.
        /// </summary>
		[ScannerMethod(LogMsgBuilder = true)]
        public static void BuildCollateActTable()
        {
            // Registers the message texts for the collate and clear-loader codes. The collating
            // message is rendered in the status bar. The ClearFailed text carries a {0}
            // placeholder for a detail string, such as the one ClearLoader passes with that code.
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Debug, LogMsg.LogScope.Activity, (int)ActEvt.CollateSlot.Info.CollatingScan, "Collating scan.", LogMsg.LogRendering.StatusBar));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Activity, (int)ClearLoaderLex.Errs.NoEmptySlot, "Clear loader failed: No empty slot to eject the slide into."));
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Error, LogMsg.LogScope.Activity, (int)ClearLoaderLex.Errs.ClearFailed, "Clear loader failed: {0}"));
        }
        #endregion

        #region Config

        /// <summary>
        /// Should the loader be initialized during InitLoader?
        /// </summary>
        public bool DoInitLoader { get; set; }
        /// <summary>
        /// Should the stages be initialized?
        /// </summary>
        public bool DoInitStages { get; set; }
        /// <summary>
        /// Should the lasers be warmed up?
        /// </summary>
        public bool DoWarmupLasers { get; set; }
        /// <summary>
        /// Should the laser emission point be checked at the end of warmup?
        /// </summary>
        public bool DoLaserEPCheckAfterWarmup { get; set; }
        /// <summary>
        /// LEP check warning limit
        /// </summary>
        public double LEPToleranceWarning { get; set; }
        /// <summary>
        /// LEP check error limit
        /// </summary>
        public double LEPToleranceLimit { get; set; }
        #endregion

        #region ConnectToInstrument
        /// <summary>
        /// This implementation actually connects to the instrument
        /// </summary>
        /// <param name="WfMessages"> maintains outcome of the Activity.</param>
        public override ActEvt.ActivityResult.ResultCodes ConnectToInstrument(List<int> WfMessages, HostConfigClass appConfig)
        {
            // Reads the DSP host and port from the host configuration and connects to them inside
            // a connect activity. Any failure is reported to the workflow as ConnectFailed.
            SS actID = SS.SSConnect;
            ActEvt.ActivityResult.ResultCodes result = ActEvt.ActivityResult.ResultCodes.Success;

            // Host Configuration params
            string dspHost = appConfig.GetString(HostConfigClass.HostConfigParams.DSP_HOST);
            // The port is parsed before BeginActivity and outside try, so a non-numeric DSP_PORT
            // throws to the caller instead of becoming a result code.
            int dspPort = int.Parse(appConfig.GetString(HostConfigClass.HostConfigParams.DSP_PORT));

            result = BeginActivity(actID);
            if (result != ActEvt.ActivityResult.ResultCodes.Success)
            {
                return result;
            }

            try
            {
                Connect(dspHost, dspPort);
            }

            catch (ScannerException se)
            {
                LastErrorByteCode = se.ByteCode;
                result = ActEvt.ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActEvt.ActivityResult.ResultCodes.SubSystemError, GetFullName(actID));
            }

            catch (Exception e)
            {
                result = ActEvt.ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, e, GetFullName(actID));
            }

            finally
            {
                // Both a warning and every error result add ConnectFailed. Success adds nothing.
                if (result == ActEvt.ActivityResult.ResultCodes.ActivityWarning)
                    WfMessages.Add((int)InstrErrs.ConnectFailed);
                if ((result == ActEvt.ActivityResult.ResultCodes.ActivityError)
                    || (result == ActEvt.ActivityResult.ResultCodes.SubSystemError)
                    || (result == ActEvt.ActivityResult.ResultCodes.UnexpectedError))
                    WfMessages.Add((int)InstrErrs.ConnectFailed);

                EndActivity(actID, result);
            }

            return result;
        }
        #endregion

        #region Update DSP Status LED
        /// <summary>
        /// Turn the Status LED on the instrument to normal or error color or to an off state.
        /// </summary>
        public override ActEvt.ActivityResult.ResultCodes UpdateDSPStatusLed(StatusLEDStates ledState)
        {
            // Sends the LED state to the DSP first and only then checks board detection. On
            // hardware with missing boards the LED command has therefore already been issued, yet
            // the result is ActivityError. In the simulator, missing boards are not treated as an
            // error.
            SS actID = SS.SSInstrument;
            ActEvt.ActivityResult.ResultCodes result = ActEvt.ActivityResult.ResultCodes.Success;

            try
            {
                DSPInstr.SetStatusLedState(ledState);

                if (!AllBoardDetected && (!IsSimulator)) // if there is no board detected
                {
                    Logger.Instance.Log((int)StatusLedLex.Errs.UpdateFailed);
                    result = ActEvt.ActivityResult.ResultCodes.ActivityError;
                }
            }

            catch (ScannerException se)
            {
                LastErrorByteCode = se.ByteCode;
                result = ActEvt.ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActEvt.ActivityResult.ResultCodes.SubSystemError, GetFullName(actID));
            }

            catch (Exception e)
            {
                result = ActEvt.ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, e, GetFullName(actID));
            }

            finally
            {
                EndActivity(actID, result);
            }

            return result;

        }

        #endregion

        #region  TurnOnLasers
       /// <summary>
        /// This implementation turns on both lasers
        /// </summary>
        public override ActEvt.ActivityResult.ResultCodes TurnOnLasers(List<int> WfMessages)
        {
            // Locks both lasers, then enables each one and sets its power, red first and then
            // green.
            SS actID = SS.SSStartLasers;
            ActEvt.ActivityResult.ResultCodes result = ActEvt.ActivityResult.ResultCodes.Success;

            Logger.Instance.Log(151585289);

            List<SS> mutexes = new List<SS>();
            mutexes.Add(RedLaser.GetID());
            mutexes.Add(GreenLaser.GetID());

            result = BeginActivity(actID, mutexes);
            if (result != ActEvt.ActivityResult.ResultCodes.Success)
            {
                return result;
            }

            try
            {
                // If the red laser throws, the green laser is never enabled or powered, and the
                // result is SubSystemError.
                RedLaser.Enable();

                RedLaser.SetPower();

                GreenLaser.Enable();

                GreenLaser.SetPower();
            }

            catch (ScannerException se)
            {
                LastErrorByteCode = se.ByteCode;
                result = ActEvt.ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActEvt.ActivityResult.ResultCodes.SubSystemError, GetFullName(actID));
            }

            catch (Exception e)
            {
                result = ActEvt.ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, e, GetFullName(actID));
            }

            finally
            {
                EndActivity(actID, result, mutexes);
            }

            return result;

        }
        #endregion

		#region InitLoader
        // This implementation handles initialization of loader and stages.
        public override ActEvt.ActivityResult.ResultCodes InitLoader(List<int> WfMessages, bool isInDiagMode)
        {
            // Brings the loader, door, cassette and stages to a known state. Any slide left in the
            // loader is ejected into an empty cassette slot. On success the loader, slow stage and
            // cassette are parked at their final positions.
            SS actID = SS.SSInitLoader;
            ActEvt.ActivityResult.ResultCodes result = ActEvt.ActivityResult.ResultCodes.Success;

            Logger.Instance.Log(151585288);

            // When the configuration disables loader initialization, the activity is marked
            // skipped without locking anything, and the method returns Success.
            if (!DoInitLoader)  // reading from Config file.
            {
                SkipActivity(actID);
                return result;
            }

            // Six subsystems are locked together so that no other activity can move them during
            // initialization.
            List<SS> mutexes = new List<SS>();
            mutexes.Add(Door.GetID());
            mutexes.Add(Cassette.GetID());
            mutexes.Add(Loader.GetID());
            mutexes.Add(SlowStage.GetID());
            mutexes.Add(FastStage.GetID());
            mutexes.Add(AutoFocus.GetID());
            result = BeginActivity(actID, mutexes);
            if (result != ActEvt.ActivityResult.ResultCodes.Success)
            {
                return result;
            }

            // Every return inside this try still passes through finally, so EndActivity runs and
            // WfMessages is updated even on an early exit.
            try
            {
                // The simulator path only homes the axes and opens the door. It clears the loader
                // only when at least one slot reads as empty.
                if (IsSimulator)
                {
                    Door.Home();
                    Door.Hold();
                    Door.Move(Door.Position((int)DoorLex.Positions.Opened));

                    SlowStage.Home();
                    SlowStage.Hold();

                    Loader.Home();
                    Loader.Hold();
                    Cassette.Home();
                    Cassette.Hold();
                    Cassette.IsCalibrated = true;

                    // The loop stops at the first empty slot, so bSlidePresent stays true only
                    // when every one of the NumSlots slots reads occupied.
                    bool bSlidePresent = true;				// true if every slot holds a slide
                    for (int i = 0; i < CassetteClass.NumSlots; i++)
                    {
                        if (!Cassette.IsSlidePresent(i))
                        {
                            bSlidePresent = false;
                            break;
                        }
                    }
                    // ClearLoader is called only when an empty slot exists, because it throws
                    // NoEmptySlot when every slot is full.
                    if (!bSlidePresent)
                    {
                        result = ClearLoader(WfMessages);
                    }
                    return result;
                }

                // The hardware sequence runs in this order: cassette LEDs, door (skipped in
                // diagnostic mode), slot-sensor check, startup scenario, homing, cassette
                // calibration, loader clearing and final parking. Any non-success result stops the
                // sequence.
                result = InitializeCassetteLeds();
                if (result != ActEvt.ActivityResult.ResultCodes.Success)
                {
                    return result;
                }

                if (!isInDiagMode)
                {
                    result = InitDoor(WfMessages);
                    if (result != ActEvt.ActivityResult.ResultCodes.Success)
                    {
                        return result;
                    }
                }

                // Invalid slot sensors raise UnknownScenario, which the catch below turns into
                // SubSystemError.
                if (!Cassette.SlotSensorsValid)
                {
                    throw new ScannerException((int)InitLoaderLex.Errs.UnknownScenario);
                }

                // The detected startup condition is logged and then handed to StartupScenario, so
                // recovery is chosen from the state actually found.
                ActEvt.InitLoader.Info condition = DetermineStartupCondition(true);	// reinitLoader= true

                Logger.Instance.Log((int)condition);

                StartupScenario(condition);

                SlowStage.Home();
                SlowStage.Hold(); // this is to take care of situation when slow stage is in transition

                SlowStage.Move(SlowStage.Position(33688899));

                Loader.Home();
                Loader.Hold();				// this is to take care of situation when loader is in transition

                // Cassette positions are calibrated before ClearLoader moves any slide into a
                // slot.
                result = CalibrateCassettePositions(WfMessages);
                if (result != ActEvt.ActivityResult.ResultCodes.Success)
                {
                    return result;
                }

                // Clear loader - check if anything is in loader; eject it
                result = ClearLoader(WfMessages);
                if (result != ActEvt.ActivityResult.ResultCodes.Success)
                {
                    return result;
                }

                // The final parking moves run only after calibration and clearing both succeed.
                Loader.Move(Loader.Position((int)LoaderLex.Positions.EjectComplete));
                SlowStage.Move(SlowStage.Position(33688898));
                Cassette.Move(Cassette.Position((int)CassetteLex.Positions.Slot1Load));
            }

            catch (ScannerException se)
            {
                LastErrorByteCode = se.ByteCode;
                result = ActEvt.ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActEvt.ActivityResult.ResultCodes.SubSystemError, GetFullName(actID));
            }

            catch (Exception e)
            {
                result = ActEvt.ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, e, GetFullName(actID));
            }

            finally
            {
                // A warning adds the InitLoader warning code. ActivityError, SubSystemError and
                // UnexpectedError add the error code. Success adds nothing.
                if (result == ActEvt.ActivityResult.ResultCodes.ActivityWarning)
                {
                    WfMessages.Add((int)InitLoaderLex.Errs.Warning);
                }

                if ((result == ActEvt.ActivityResult.ResultCodes.ActivityError)
                    || (result == ActEvt.ActivityResult.ResultCodes.SubSystemError)
                    || (result == ActEvt.ActivityResult.ResultCodes.UnexpectedError))
                {
                    WfMessages.Add((int)InitLoaderLex.Errs.Error);
                }

                EndActivity(actID, result, mutexes);
            }

            return result;
        }
        #endregion
		

		#region ClearLoader
        /// <summary>
        /// Clears the existing slide that are if present in the loader.
        /// </summary>
        public override ActEvt.ActivityResult.ResultCodes ClearLoader(List<int> WfMessages)
        {
            // Finds the lowest-numbered empty cassette slot and ejects whatever the loader holds
            // into it. The door, cassette, loader and slow stage are locked while this runs.
            SS actID = SS.SSClearLoader;
            ActEvt.ActivityResult.ResultCodes result = ActEvt.ActivityResult.ResultCodes.Success;

            List<SS> mutexes = new List<SS>();
            mutexes.Add(Door.GetID());
            mutexes.Add(Cassette.GetID());
            mutexes.Add(Loader.GetID());
            mutexes.Add(SlowStage.GetID());
            result = BeginActivity(actID, mutexes);
            if (result != ActEvt.ActivityResult.ResultCodes.Success)
            {
                return result;
            }
            try
            {
                // The search scans slots from index 0 upward. With slots 0 and 1 full and slot 2
                // empty, firstEmptySlot is 2.
                int firstEmptySlot = -1;
                for (int i = 0; i < CassetteClass.NumSlots; i++)
                {
                    if (!Cassette.IsSlidePresent(i))
                    {
                        firstEmptySlot = i;
                        break;
                    }
                }
                // IsNoSlotForEject is set before the throw, so the flag stays true after this
                // activity ends. The exception becomes SubSystemError in the catch below.
                if (firstEmptySlot == -1) // if no slots are empty
                {
                    IsNoSlotForEject = true;
                    throw new ScannerException((int)ClearLoaderLex.Errs.NoEmptySlot);
                }

				// eject any slide in the loader into the first empty slot
                uint timeout = 10000;
                // SlotClass receives the index plus one, so index 2 becomes 3. EjectSlide is given
                // a 10000 timeout.
                SlotClass SlotForEject = new SlotClass(firstEmptySlot + 1);
                ActEvt.ActivityResult.ResultCodes err = EjectSlide(WfMessages, SlotForEject, timeout);
                // Any non-success result from EjectSlide is turned into ClearFailed with a pathway
                // detail string, and it ends as SubSystemError.
                if (ActEvt.ActivityResult.ResultCodes.Success != err )
				{		
					throw new ScannerException((int)ClearLoaderLex.Errs.ClearFailed,"Slide may be in pathway.");	
				}
            }

            catch (ScannerException se)
            {
                LastErrorByteCode = se.ByteCode;
                result = ActEvt.ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActEvt.ActivityResult.ResultCodes.SubSystemError, GetFullName(actID));
            }

            catch (Exception e)
            {
                result = ActEvt.ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, e, GetFullName(actID));
            }

            finally
            {
                // Passes the final result and the four locks to EndActivity on every path after a
                // successful BeginActivity.
                EndActivity(actID, result, mutexes);
            }

            return result;
        }
        #endregion
    }
}
