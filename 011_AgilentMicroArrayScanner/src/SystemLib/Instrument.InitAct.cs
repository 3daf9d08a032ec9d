/*
 * Runs the instrument's startup and shutdown activities: homing the three motion axes, warming up
 * and checking both lasers, and shutting down. It also picks and runs a loader startup scenario
 * and registers the log messages these steps use. Each activity first returns early if its config
 * flag is off, then calls BeginActivity with the sub-systems it affects. It runs its steps in a
 * try block that maps a ScannerException to SubSystemError and any other exception to
 * UnexpectedError. In finally it appends a workflow code to WfMessages and calls EndActivity.
 * ConfigureInitAct sets the Do flags and tolerance fields that the activities read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;

using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using InitLoaderLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.InitLoader;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader;

using SubSys = Agilent.MicroArrayScanner.SubSysLib;
using WarmupLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.WarmupLasers;
using InitStagesLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.InitStages;
using ShutdownLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.Shutdown;
using InstrErrs = Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument.Errs;
using StatusLedLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.UpdateDSPStatusLed;
using CassetteLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette;
using LoaderLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Loader;
using Comm   = Agilent.MicroArrayScanner.CommLib;

namespace Agilent.MicroArrayScanner.SystemLib
{
    public partial class Instrument : InstrumentBase
    {
        #region Activity InitStages

        /// <summary>
        /// Homes and then holds the fast stage, slow stage and autofocus, in that order, and
        /// returns the activity result; when that result is an error kind, an InitStages error code
        /// is appended to the caller's WfMessages list.
        /// </summary>
        public override ActivityResult.ResultCodes InitStages(List<int> WfMessages)
        {
            // SSiD identifies this activity to SkipActivity, BeginActivity, EndActivity and
            // GetFullName for the log text.
            SS SSiD = SS.SSHomeStages;
            ActivityResult.ResultCodes eActResult = ActivityResult.ResultCodes.Success;
            // Create the activity effected sub-systems list
            List<SS> SubSysIDs = new List<SS>();
            // When the activity is turned off in config it is reported as skipped and Success is
            // returned without touching the sub-systems or WfMessages.
            if (DoInitStages == false)
            {
                SkipActivity(SSiD);
                return eActResult;
            }
            SubSysIDs.Add(this.FastStage.GetID());
            SubSysIDs.Add(this.SlowStage.GetID());
            SubSysIDs.Add(this.AutoFocus.GetID());
            // Any BeginActivity result other than Success is returned as is; the try block is
            // never entered, so EndActivity is not called and nothing is added to WfMessages.
            eActResult = BeginActivity(SSiD, SubSysIDs);
            if (eActResult != ActivityResult.ResultCodes.Success)
                return eActResult;
            try
            {
                // Each axis is homed and then held before the next one starts; an exception from
                // any call skips the remaining axes, so a failure on the slow stage leaves
                // autofocus unhomed.
                this.FastStage.Home();
                this.FastStage.Hold();
                this.SlowStage.Home();
                this.SlowStage.Hold();
                this.AutoFocus.Home();
                this.AutoFocus.Hold();
            }
            catch (ScannerException ex)
            {
                // The sub-system's byte code is kept in LastErrorByteCode, while the log entry
                // carries only the generic SubSystemError code and the activity name.
                LastErrorByteCode = ex.ByteCode;
                eActResult = ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(SSiD));
            }
            catch (Exception ex)
            {
                // Any other exception becomes UnexpectedError and is logged together with the
                // exception object.
                eActResult = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)eActResult, ex, GetFullName(SSiD));
            }
            finally
            {
                // Maps the final result to a workflow code: a warning adds the InitStages warning
                // code, any of the three error kinds adds the InitStages error code, and Success
                // adds nothing.
                if (eActResult == ActivityResult.ResultCodes.ActivityWarning)
                    WfMessages.Add((int)InitStagesLex.Errs.Warning);
                if ((eActResult == ActivityResult.ResultCodes.ActivityError) ||
                    (eActResult == ActivityResult.ResultCodes.UnexpectedError) ||
                    (eActResult == ActivityResult.ResultCodes.SubSystemError))
                    WfMessages.Add((int)InitStagesLex.Errs.Error);
                
                // Placed in finally so the activity is closed with its result and sub-system list
                // even when homing throws.
                EndActivity(SSiD, eActResult, SubSysIDs);
            }
            return eActResult;
        }

        #endregion

        #region Activity WarmupLasers

        /// <summary>
        /// Enables both lasers at their set power and waits for each to stabilise, dropping a laser
        /// to reduced power when it does not settle. It then optionally compares each laser's
        /// external power with its target. The outcome is gathered in two flags that the finally
        /// block turns into ActivityWarning or ActivityError.
        /// </summary>
        public override ActivityResult.ResultCodes WarmupLasers(List<int> WfMessages)
        {
            SS SSiD = SS.SSWarmupLasers;
            // Set when either laser, red or green, has to run at reduced power, or when the
            // external-power check lands in the warning band; it becomes ActivityWarning only if
            // no exception occurred.
            bool reduceRedLaserPower = false;
            // Set when either laser cannot stabilise even at reduced power, or when the
            // external-power check finds an error; it forces ActivityError in finally.
            bool EPFailureRedLaser = false;

            ActivityResult.ResultCodes eActResult = ActivityResult.ResultCodes.Success;
            // create the activity effected subsystems list
            List<SS> SubSysIDs = new List<SS>();
            // A disabled warm-up is reported as skipped and returns Success without enabling
            // either laser.
            if (DoWarmupLasers == false)
            {
                SkipActivity(SSiD);
                return eActResult;
            }
            SubSysIDs.Add(this.GreenLaser.GetID());
            SubSysIDs.Add(this.RedLaser.GetID());

            // A non-Success BeginActivity result returns immediately, skipping EndActivity and
            // WfMessages.
            eActResult = BeginActivity(SSiD, SubSysIDs);
            if (eActResult != ActivityResult.ResultCodes.Success)
                return eActResult;
            // Both TEC waits finish before either laser is enabled, and red is enabled and set
            // before green. The `as` casts give null for a sub-system that is not a Lasers, and
            // the resulting NullReferenceException ends up as UnexpectedError.
            try
            {
                // Check preconditions
                Logger.Instance.Log((int)WarmupLex.Info.WarmingUpLasers);

                // Wait until TEC temperature is stable
                (GreenLaser as SubSys.Lasers).WaitForTEC();
                (RedLaser as SubSys.Lasers).WaitForTEC();

                // Turn ON Red laser
                (RedLaser as SubSys.Lasers).Enable();
                (RedLaser as SubSys.Lasers).SetPower();

                // Turn ON Green laser
                (GreenLaser as SubSys.Lasers).Enable();
                (GreenLaser as SubSys.Lasers).SetPower();
                

                // bNoErr ends up true only if the red laser settled at full or reduced power; the
                // combined check below reads it again.
                bool bNoErr = false;
                // Wait until Optical power is in between close thresholds
                bNoErr = (RedLaser as SubSys.Lasers).WaitForPowerStable();

                // The red laser is dropped to reduced power and given one more stabilisation wait.
                // A second failure is logged and marks the activity as an error, but the green
                // laser steps still run.
                if (bNoErr == false)
                {
                    Logger.Instance.Log((int)WarmupLex.Info.StabilizingLaser, "Red", "Reducing power");
                    reduceRedLaserPower = true;

                    (RedLaser as SubSys.Lasers).SetReducedPower();

                    bNoErr = (RedLaser as SubSys.Lasers).WaitForPowerStable();

                    if (bNoErr == false)
                    {
                        EPFailureRedLaser = true;
                        Logger.Instance.Log((int)WarmupLex.Info.StabilizingLaser, "Red", "Could not stabilize red laser power");
                    }
                }

                // The green laser goes through the same two-step check, whatever the red laser's
                // outcome.
                bool bNoErrG = false;
                // Wait until Green laser Optical power is in between close thresholds
                bNoErrG = (GreenLaser as SubSys.Lasers).WaitForPowerStable();

                // A green failure sets the same two flags as the red branch, so the final result
                // does not show which laser needed reduced power or failed; only the log lines
                // name the color.
                if (bNoErrG == false)
                {
                    Logger.Instance.Log((int)WarmupLex.Info.StabilizingLaser, "Green", "Reducing power");
                    reduceRedLaserPower = true;

                    (GreenLaser as SubSys.Lasers).SetReducedPower();

                    bNoErrG = (GreenLaser as SubSys.Lasers).WaitForPowerStable();

                    if (bNoErrG == false)
                    {
                        EPFailureRedLaser = true;
                        Logger.Instance.Log((int)WarmupLex.Info.StabilizingLaser, "Green", "Could not stabilize green laser power");
                    }
                }

                // The stable message is logged only when both lasers settled, whether at full or
                // reduced power.
                if ((bNoErr == true) && (bNoErrG == true))
                {
                    Logger.Instance.Log((int)WarmupLex.Info.LaserStabilized);
                }

                // This optional check runs even if a laser failed to stabilise above.
                if (DoLaserEPCheckAfterWarmup)
                {
                    // Power values are multiplied by 1000 before formatting to match the mW label;
                    // for example a TargetPower of 0.0125 is logged as '12.50' mW.
                    Logger.Instance.Log((int)WarmupLex.Info.LaserPowerAfterWarmup, "Red",
                        String.Format("Target power = '{0:0.00}' mW, External power = '{1:0.00}' mW, Internal power = '{2:0.00}' mW",
                        (RedLaser as SubSys.Lasers).TargetPower * 1000,
                        (RedLaser as SubSys.Lasers).ExternalPower * 1000,
                        (RedLaser as SubSys.Lasers).InternalPower * 1000
                        ));

                    Logger.Instance.Log((int)WarmupLex.Info.LaserPowerAfterWarmup, "Green",
                        String.Format("Target power is '{0:0.00}' mW, External power is '{1:0.00}' mW, Internal power = '{2:0.00}' mW",
                        (GreenLaser as SubSys.Lasers).TargetPower * 1000,
                        (GreenLaser as SubSys.Lasers).ExternalPower * 1000,
                        (GreenLaser as SubSys.Lasers).InternalPower * 1000
                        ));

                    // Check External Power reading on both lasers for Error and/or Warning
                    bool bErrorGreen = false;
                    bool bWarnGreen = false;
                    bool bErrorRed = false;
                    bool bWarnRed = false;
                    // A laser is in error when its shortfall (TargetPower minus ExternalPower)
                    // exceeds TargetPower times LEPToleranceLimit. It is in warning when the
                    // shortfall exceeds only TargetPower times LEPToleranceWarning. For example,
                    // with a target of 10, a limit of 0.2 and a warning tolerance of 0.1, an
                    // external power of 7.5 is an error, 8.5 a warning and 9.5 passes. With
                    // positive target and tolerances, external power above target never triggers
                    // either.
                    if ((GreenLaser as SubSys.Lasers).TargetPower - (GreenLaser as SubSys.Lasers).ExternalPower > ((GreenLaser as SubSys.Lasers).TargetPower * LEPToleranceLimit))
                    {
                        bErrorGreen = true;
                    }
                    else if ((GreenLaser as SubSys.Lasers).TargetPower - (GreenLaser as SubSys.Lasers).ExternalPower > ((GreenLaser as SubSys.Lasers).TargetPower * LEPToleranceWarning))
                    {
                        bWarnGreen = true;
                    }

                    // The red laser is classified by the same two thresholds.
                    if ((RedLaser as SubSys.Lasers).TargetPower - (RedLaser as SubSys.Lasers).ExternalPower > ((RedLaser as SubSys.Lasers).TargetPower * LEPToleranceLimit))
                    {
                        bErrorRed = true;
                    }
                    else if ((RedLaser as SubSys.Lasers).TargetPower - (RedLaser as SubSys.Lasers).ExternalPower > ((RedLaser as SubSys.Lasers).TargetPower * LEPToleranceWarning))
                    {
                        bWarnRed = true;
                    }
                    // Errors take priority over warnings: if one laser is in error and the other
                    // only in warning, just the error is logged, naming only the laser in error.
                    string colorString = String.Empty;
                    if (bErrorGreen || bErrorRed)
                    {
                        if (bErrorGreen && bErrorRed)
                        {
                            colorString = "Both Red and Green";
                        }
                        else if (bErrorRed)
                        {
                            colorString = "Red";
                        }
                        else
                        {
                            colorString = "Green";
                        }
                        // An error on either laser sets EPFailureRedLaser, which turns the result
                        // into ActivityError in finally.
                        EPFailureRedLaser = true;
                        Logger.Instance.Log((int)WarmupLex.Errs.InternalPowerMaxError, colorString);
                    }
                    else if (bWarnGreen || bWarnRed)
                    {
                        if (bWarnGreen && bWarnRed)
                        {
                            colorString = "Both Red and Green";
                        }
                        else if (bWarnRed)
                        {
                            colorString = "Red";
                        }
                        else
                        {
                            colorString = "Green";
                        }

                        // A warning on either laser sets reduceRedLaserPower, which gives
                        // ActivityWarning only if no exception occurred and no error flag was set.
                        reduceRedLaserPower = true;
                        Logger.Instance.Log((int)WarmupLex.Errs.InternalPowerMaxWarning, colorString);
                    }
                }

            }
            catch (ScannerException ex)
            {
                // As in InitStages, the byte code is kept and a generic SubSystemError entry is
                // logged.
                LastErrorByteCode = ex.ByteCode;
                eActResult = ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(SSiD));
            }
            catch (Exception ex)
            {
                eActResult = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)eActResult, ex, GetFullName(SSiD));
            }
            finally
            {
                // The error flag overrides whatever result the try or catch blocks set; the warning
                // flag applies only when no error was caught. The error flag is applied last, so it
                // wins over the warning flag, and it can also replace SubSystemError or
                // UnexpectedError from a caught exception.
                if (reduceRedLaserPower && (eActResult == ActivityResult.ResultCodes.Success))
                    eActResult = ActivityResult.ResultCodes.ActivityWarning;

                if (EPFailureRedLaser)
                    eActResult = ActivityResult.ResultCodes.ActivityError;


                // With the flags applied, the final result selects the WarmupLasers workflow code:
                // the warning code for ActivityWarning, the error code for any of the three error
                // kinds.
                if (eActResult == ActivityResult.ResultCodes.ActivityWarning)
                    WfMessages.Add((int)WarmupLex.Errs.Warning);
                if ((eActResult == ActivityResult.ResultCodes.ActivityError) ||
                    (eActResult == ActivityResult.ResultCodes.SubSystemError) ||
                    (eActResult == ActivityResult.ResultCodes.UnexpectedError))
                    WfMessages.Add((int)WarmupLex.Errs.Error);
                
                // Always closes the activity with the flag-adjusted result, even after an
                // exception.
                EndActivity(SSiD, eActResult, SubSysIDs);
            }
            return eActResult;
        }
        #endregion

        #region Activity ShutdownSystem

        /// <summary>
        /// Shutting down the instrument
        /// </summary>
        /// <param name="WfMessages">list of work-flow messages</param>
        /// <returns>activity completion result</returns>
        public override ActivityResult.ResultCodes ShutdownSystem(List<int> WfMessages, ScannerMgrClass ScannerMgr)
        {
            // Waits for the scanner manager's state machine, then shuts the instrument down; only
            // error results add a workflow code, since nothing here produces a warning.
            SS SSiD = SS.SSShutdown;
            ActivityResult.ResultCodes eActResult = ActivityResult.ResultCodes.Success;
            // Unlike the other activities, BeginActivity gets no sub-system list; a non-Success
            // result returns without shutting down and without EndActivity.
            eActResult = BeginActivity(SSiD);
            if (eActResult != ActivityResult.ResultCodes.Success)
                return eActResult;

            try
            {
                // Polls StateMachineExitStatus every 100 ms while it returns true, for at most
                // about 10 seconds. ShutDownInstrument is called whether the wait ended because
                // the status turned false or because time ran out. If the status stays true, the
                // loop gives up after roughly 100 polls.
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                while ((ScannerMgr.StateMachineExitStatus()) && (stopWatch.ElapsedMilliseconds < 10000))
                    Thread.Sleep(100);
                this.ShutDownInstrument();
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                eActResult = ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(SSiD));
            }
            catch (Exception ex)
            {
                eActResult = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)eActResult, ex, GetFullName(SSiD));
            }
            finally
            {
                // Any of the three error kinds adds the Shutdown error code; Success adds nothing.
                if ((eActResult == ActivityResult.ResultCodes.ActivityError) ||
                    (eActResult == ActivityResult.ResultCodes.UnexpectedError) ||
                    (eActResult == ActivityResult.ResultCodes.SubSystemError))
                    WfMessages.Add((int)ShutdownLex.Errs.Error);
                // Closes the activity with no sub-system list, matching the BeginActivity call.
                EndActivity(SSiD, eActResult);
            }
            return eActResult;
        }
        #endregion

        #region Build LogMsg table

        /// <summary>
        /// Registers log templates for these activities in LogMsgs, grouped by level. Each entry
        /// binds a lexicon code to a format string whose {n} placeholders are filled, by position,
        /// from the arguments given where that code is logged or thrown.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildInitActTable()
        {
            // Later entries pass LogMsg.LogScope.MethodScope directly, which is the same value as
            // this local.
            LogMsg.LogScope scope = LogMsg.LogScope.MethodScope;

            #region Debug LogMsgs
            LogMsg.LogLevel level;
            level = LogMsg.LogLevel.Debug;

            // InitLoader DIAGNOSTICS
            LogMsgs.Add(new LogMsg(level, scope, (int)InitLoaderLex.Info.OKToHome, "Initialization scenario OKToHome."));
            LogMsgs.Add(new LogMsg(level, scope, (int)InitLoaderLex.Info.SlowStageNotAtLoad, "Initialization scenario SlowStageNotAtLoad."));
            LogMsgs.Add(new LogMsg(level, scope, (int)InitLoaderLex.Info.CassetteNotAtSlot, "Initialization scenario CassetteNotAtSlot."));
            LogMsgs.Add(new LogMsg(level, scope, (int)InitLoaderLex.Info.LoaderInCassette, "Initialization scenario LoaderInCassette."));
            LogMsgs.Add(new LogMsg(level, scope, (int)InitLoaderLex.Info.LoaderNotInCassette, "Initialization scenario LoaderNotInCassette."));
            // The seven placeholders take, by position, the seven sensor values passed to
            // Logger.Instance.Log in DetermineStartupCondition.
            LogMsgs.Add(new LogMsg(level, scope, (int)InitLoaderLex.Info.SensorStates, "Loader position Sensors: SSAtLoad='{0}' CassFront='{1}' CassBack='{2}' LdrRdyEject='{3}' LdrLoadComplete='{4}' LdrAtPark='{5}' LdrInCassette='{6}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)InitLoaderLex.Info.IndeterminateScenario, "Initialization scenario IndeterminateScenario."));

            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)InitLoaderLex.Info.InitializingLoader, "Initializing loader.", LogMsg.LogRendering.CondensedMultilineText));
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)InitLoaderLex.Info.TurnOnLasers, "Turning on lasers."));
            // WarmupLasers DIAGNOSTICS
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)WarmupLex.Info.WarmingUpLasers, "Warming up Lasers.", LogMsg.LogRendering.CondensedMultilineText));
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)WarmupLex.Info.LasersWarmedUp, "Lasers ready.", LogMsg.LogRendering.CondensedMultilineText));
            // Filled by WarmupLasers with the laser color and a short status text, giving for
            // example 'Stabilizing Red laser: Reducing power.'.
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)WarmupLex.Info.StabilizingLaser, "Stabilizing {0} laser: {1}."));
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)WarmupLex.Info.LaserStabilized, "Laser power is stable."));
            // Receives the color and the formatted target, external and internal power text built
            // in WarmupLasers.
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)WarmupLex.Info.LaserPowerAfterWarmup, "{0} laser after warm-up: {1}."));
            #endregion

            #region Warning LogMsgs
            level = LogMsg.LogLevel.Warning;
            // WarmupLasers
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)WarmupLex.Errs.Warning, "Activity WarmupLasers finished with warning.", LogMsg.LogRendering.CondensedMultilineText));
            // The external-power warning and error entries use UserLog rendering, unlike the
            // activity summary entries.
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)WarmupLex.Errs.InternalPowerMaxWarning, "{0} laser external power is below its target by more than the warning tolerance.", LogMsg.LogRendering.UserLog));

            // InitLoader WARNING
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)InitLoaderLex.Errs.Warning, "Activity InitLoader finished with warning.", LogMsg.LogRendering.CondensedMultilineText));
            level = LogMsg.LogLevel.Warning;
            // InitStages
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)InitStagesLex.Errs.Warning, "Activity InitStages finished with warning.", LogMsg.LogRendering.CondensedMultilineText));

            #endregion

            #region Error LogMsgs
            // Error-level entries: activity failure summaries, board and laser failures, and the
            // loader startup errors.
            level = LogMsg.LogLevel.Error;

            // Board checking
            LogMsgs.Add(new LogMsg(level, scope, (int)InstrErrs.BoardsNotDetected, "One or more boards (DSP, Driver, AutoLoader, Laser) are not connected."));
            // Lasers
            LogMsgs.Add(new LogMsg(level, scope, (int)WarmupLex.Errs.WarmupFailed, "'{0}' laser warmup failed: {1}."));
            // {0} receives WarmupLasers' color string: 'Red', 'Green' or 'Both Red and Green'.
            LogMsgs.Add(new LogMsg(level, scope, (int)WarmupLex.Errs.InternalPowerMaxError, "{0} laser external power is below its target by more than the allowed tolerance.", LogMsg.LogRendering.UserLog));
            
            // InitLoader ERROR
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)InitLoaderLex.Errs.Error, "Activity InitLoader failed.", LogMsg.LogRendering.CondensedMultilineText));

            // InitStages ERROR
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)InitStagesLex.Errs.Error, "Activity InitStages failed.", LogMsg.LogRendering.CondensedMultilineText));

            // WarmupLasers ERROR
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)WarmupLex.Errs.Error, "Activity WarmupLasers failed.", LogMsg.LogRendering.CondensedMultilineText));

            // ShutdownSystem ERROR
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)ShutdownLex.Errs.Error, "Activity Shutdown failed.", LogMsg.LogRendering.CondensedMultilineText));
            // InitLoader
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)InitLoaderLex.Errs.UnknownScenario, "Autoloader initialization failed: Autoloader is in an illegal position Sensors: SSAtLoad='{0}' CassFront='{1}' CassBack='{2}' LdrRdyEject='{3}' LdrLoadComplete='{4}' LdrAtPark='{5}' LdrInCassette='{6}'."));
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)InitLoaderLex.Errs.NoSlotForEject, "Autoloader initialization failed: No open slots for slide ejection."));
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)InitLoaderLex.Errs.EjectSlideFailed, "Autoloader initialization failed: Failed to eject slide: {0}."));
            LogMsgs.Add(new LogMsg(level, LogMsg.LogScope.MethodScope, (int)StatusLedLex.Errs.UpdateFailed, "Update the DSP system status LED color state failed."));
            #endregion
        }
        #endregion

        #region Internal methods InitLoader

        /// <summary>
        /// Determines the startup condition
        /// </summary>
        /// <param name="bThrow">If true the method will throw, if the starting scenario is indeterminate, otherwise it'll log the debug message that describes the scenario</param>
        /// <returns>Initialization.Info</returns>
        public InitLoaderLex.Info DetermineStartupCondition(bool bThrow)
        {
            // If no sensor combination below matches, the result stays IndeterminateScenario; it
            // is returned, or thrown as UnknownScenario when bThrow is true.
            InitLoaderLex.Info eInfo = InitLoaderLex.Info.IndeterminateScenario;

            // Each sensor is read once into a local, so the log line, the classification and the
            // exception all use the same snapshot.
            bool slideInSensor = SlowStage.SlowStageSensorAtLoad;
            bool ldrRdyForEject = Loader.LoadSensorEject;
            bool ldrLoadSlide = Loader.LoadSensorLoaded;
            bool ldrAtPark = Loader.LoadSensorPark;
            bool ldrAtCass = Loader.LoadSensorInCassette;
            bool cassFront = Cassette.TabSensorBack;
            bool cassBack = Cassette.TabSensorFront;
            // cassPresence needs both tab readings asserted; with only one asserted, every
            // cassPresence test below treats the cassette as absent.
            bool cassPresence = cassFront && cassBack;

            Logger.Instance.Log((int)InitLoaderLex.Info.SensorStates
                , slideInSensor
                , cassBack
                , cassFront
                , ldrRdyForEject
                , ldrLoadSlide
                , ldrAtPark
                , ldrAtCass
                );
            // Branches are tested top to bottom and the first match wins, so their order matters.
            // For example, slideInSensor false with ldrRdyForEject true gives OKToHome even when
            // ldrLoadSlide is also true.
            if ((slideInSensor == false) && (ldrRdyForEject))
            {
                eInfo = InitLoaderLex.Info.OKToHome;
            }
            else if ((slideInSensor == false) && (ldrLoadSlide))
            {
                eInfo = InitLoaderLex.Info.SlowStageNotAtLoad;
            }
            else if ((slideInSensor == false) && (!ldrAtCass) && (!ldrAtPark) && cassPresence)
            {
                eInfo = InitLoaderLex.Info.SlowStageNotAtLoad;
            }
            else if ((slideInSensor == true) && (!cassPresence) && (!ldrAtCass))
            {
                eInfo = InitLoaderLex.Info.OKToHome;
            }
            else if ((slideInSensor == true) && (!cassFront) && (cassBack) && (ldrAtCass))
            {
                eInfo = InitLoaderLex.Info.CassetteNotAtSlot;
            }
            else if ((slideInSensor == true) && (cassPresence) && (ldrAtCass))
            {
                eInfo = InitLoaderLex.Info.LoaderInCassette;
            }
            else if ((slideInSensor == true) && (!cassFront) && (!cassBack))
            {
                // This catches both tab readings off with the loader at the cassette, which the
                // earlier no-cassette branch excluded; the result is OKToHome whatever the other
                // loader sensors show.
                eInfo = InitLoaderLex.Info.OKToHome;
            }
            else if ((slideInSensor == true) && cassPresence && ldrRdyForEject)
            {
                eInfo = InitLoaderLex.Info.OKToHome;
            }
            else if ((slideInSensor == true) && cassPresence && (!ldrAtCass) && ldrAtPark)
            {
                eInfo = InitLoaderLex.Info.LoaderInCassette;
            }
            else if ((slideInSensor == true) && cassPresence && (!ldrAtCass) && (!ldrAtPark) && (!ldrRdyForEject))
            {
                // Needs the cassette present and the in-cassette, park and eject sensors all off.
                // Unlisted combinations stay indeterminate, for example slideInSensor false with
                // only the park sensor asserted.
                eInfo = InitLoaderLex.Info.LoaderNotInCassette;
            }

            // Throws only when asked to; the exception carries the same seven sensor values that
            // were logged above.
            if (bThrow && (eInfo == InitLoaderLex.Info.IndeterminateScenario))
            {
                throw new ScannerException((int)InitLoaderLex.Errs.UnknownScenario
                    , slideInSensor
                    , cassBack
                    , cassFront
                    , ldrRdyForEject
                    , ldrLoadSlide
                    , ldrAtPark
                    , ldrAtCass
                    );
            }

            // When bThrow is false the caller gets IndeterminateScenario back and must handle it.
            return eInfo;
        }

        /// <summary>
        /// Executes the scenario
        /// </summary>
        /// <param name="scenario">desired scenario</param>
        protected void StartupScenario(InitLoaderLex.Info scenario)
        {
            // OKToHome, IndeterminateScenario and any other value fall to default, so no loader or
            // cassette motion happens for them here.
            switch (scenario)
            {
                case InitLoaderLex.Info.SlowStageNotAtLoad:	// Slide is inserted AND load sensor is not asserted
                    ScenarioSlowStageNotAtLoad();
                    break;
                case InitLoaderLex.Info.CassetteNotAtSlot:		// Cassette is inserted but not at slot
                    {
                        // Moves the cassette toward its back tab sensor, passing -1 and false.
                        Cassette.MoveToSensorPosition(CassetteLex.CassetteSensors.BackTabSensor, -1, false);
                    }
                    break;
                case InitLoaderLex.Info.LoaderInCassette:		// Ready for cassette-in-slide ejection.
                    ScenarioArmInCassette();
                    break;
                case InitLoaderLex.Info.LoaderNotInCassette:	// Ready for cassette ejection.
                    {
                        // Move loader to park position
                        Loader.MoveToSensorPosition(LoaderLex.LoaderSensors.LoaderParkSensor, +1, false);
                        // The loader is first sent to park; ScenarioArmInCassette then repeats the
                        // park move before continuing.
                        ScenarioArmInCassette();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Executes an autoloading scenario that starts when the slow stage is not found in its load sensor position.
        /// </summary>
        private void ScenarioSlowStageNotAtLoad()
        {
            // Temporarily gives the loader the slow stage's maximum velocity and acceleration,
            // makes the slow stage follow the loader, then drives the loader toward the park
            // sensor.
            try
            {
                // Engage loader homing trajectory to maintain expedient operation
                Loader.SetTempHomeTrajectory(SlowStage.TrajectoryParams.MaxVelocity, SlowStage.TrajectoryParams.MaxAcceleration);
                // Engage slow stage charging behavior
                SlowStage.FollowLoader();
                // Approach tip to physical stop size, minimize latency during initialization
                Loader.MoveToSensorPosition(LoaderLex.LoaderSensors.LoaderParkSensor, +1, true);
            }
            catch (Exception ex)
            {
                // Any exception, including a ScannerException, is rethrown as a plain Exception
                // with only its message, so its type and ByteCode do not reach the caller.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Return loader to normal trajectory settings
                Loader.RestoreTrajectoryHomeParams();
                // Return loader and slow stage to hold
                Loader.Uninitialize();
                // The trajectory restore and both uninitialize calls run in finally, so they
                // happen whether or not the move succeeded.
                SlowStage.Uninitialize();
            }
        }

        /// <summary>
        /// When the starting scenario is that the Loader is in the slide/cassette, we need to get the loader away from the
        /// cassette. Then we need to move it back to the cassette, just in case, the slide is not at the load sensor.
        /// </summary>
        private void ScenarioArmInCassette()
        {
            // Move the loader to park
            Loader.MoveToSensorPosition(LoaderLex.LoaderSensors.LoaderParkSensor, +1, false);

            // Move the loader back to cassette until tip sensor is de-asserted
            Loader.MoveToSensorPosition(LoaderLex.LoaderSensors.LoaderParkSensor, 0, true);
            // The full sequence is: park, back toward the cassette, hold, park position,
            // ReadyToLoad position, then the slow-stage scenario.
            Loader.Hold();

            // Move loader away from cassette to be 100% sure that cassette sensor is de-asserted
            Loader.Move(Loader.Position((int)LoaderLex.Positions.Park));

            // Move loader to finger-in-cassette
            Loader.Move(Loader.Position((int)LoaderLex.Positions.ReadyToLoad));

            // Ends with the slow-stage scenario, which leaves the loader and slow stage
            // uninitialized.
            ScenarioSlowStageNotAtLoad();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Configures the current activity: determines whether or not a specific activity should be executed and what the current activity's safety level is.
        /// </summary>
        /// <param name="cfg"></param>
        private void ConfigureInitAct(Config cfg)
        {
            // Each activity checks its Do flag first, so these fields must be set before
            // InitStages or WarmupLasers runs; a later call changes what the next run sees.
            DoInitLoader = cfg.GetBool((int)InitLoaderLex.Nominals.DoInitLoader);
            DoInitStages = cfg.GetBool((int)InitStagesLex.Nominals.DoInitStages);

            DoWarmupLasers = cfg.GetBool((int)WarmupLex.Nominals.DoWarmupLasers);
            DoLaserEPCheckAfterWarmup = cfg.GetBool((int)WarmupLex.Nominals.DoExtPowerCheckAfterWarmup);
            // The two tolerances come from LineDataProcessor rather than cfg, and WarmupLasers
            // multiplies them by each laser's TargetPower.
            LEPToleranceWarning = LineDataProcessor.ExternalPowerToleranceWarning;
            LEPToleranceLimit = LineDataProcessor.ExternalPowerToleranceLimit;
        }
        #endregion
    }
}
