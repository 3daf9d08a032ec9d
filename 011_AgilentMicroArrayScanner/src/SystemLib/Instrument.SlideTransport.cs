using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using EjectSlideLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.EjectSlide;
using LoadSlideLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.LoadSlide;
using ReadBarcodesLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ReadBarcodes;
using SlowStageLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage;
using CassetteLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette;
using LoaderLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Loader;
using AutoFocusLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
using SimCassetteLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoaderSim.CassetteSettings;

namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    /// Aggregates all instrument subsystems and single instances of other relative classes
    /// Implements all instrument-level actions
    /// </summary>
    public partial class Instrument : InstrumentBase, IConfigurable
    {
        #region methods
        
        /// <summary>
        /// Move slide to SourceSlot or to external whatever is subsystem status
        /// </summary>
        /// <param name="WfMessages"></param>
        /// <param name="slot"> slot to load into</param>
        /// <param name="lockTimeOut"> if not 0 then timeout for trying to lock resources</param>
        /// <returns></returns>
        public override ActivityResult.ResultCodes EjectSlide(List<int> WfMessages, SlotClass slot, uint lockTimeOut)
        {
            SS ss = SS.SSEjectSlide;
            ActivityResult.ResultCodes res = ActivityResult.ResultCodes.Success;

            Logger.Instance.Log((int)EjectSlideLex.Info.EjectingSlide);

            if (!SAP.DoEjectSlide)
            {
                SkipActivity(ss);
                return res;
            }

            // Retries forever while the lock attempt fails. Any other failure returns without
            // running the eject.
            bool bRepeat = true;
            List<SS> rsList = new List<SS>();

            rsList.Add(SlowStage.GetID());
            rsList.Add(Cassette.GetID());
            rsList.Add(Loader.GetID());
            rsList.Add(AutoFocus.GetID());

            while (bRepeat)
            {
                // block other activities from happening
                res = BeginActivity(ss, rsList, lockTimeOut);
                if (res == ActivityResult.ResultCodes.FailedToLockResources)
                {
                    continue;
                }
                else if (res != ActivityResult.ResultCodes.Success)
                {
                    return res;
                }
                else
                {
                    bRepeat = false;
                }
            }

            try
            {
                // are there any slides stuck in a slot
                if (Cassette.IsSlidePresent(slot.SlotNum - 1))
                {
                    throw new ScannerException((int)EjectSlideLex.Errs.EjectSlideSlotNotEmpty, slot.SlotNum.ToString());
                }

                // update simulator's information so it knows (from the loader's perspective) where it is
                if (IsSimulator)
                {
                    Sim.SetIntParam((int)SimCassetteLex.Params.SlotNumberOn, slot.SlotNum-1);
                }

                // remove the influence of AF (an uninitialized AF, before InitStages homes it, has none)
                if (AutoFocus.Mode != AutoFocusLex.Modes.ModeOpenLoop && AutoFocus.Mode != AutoFocusLex.Modes.ModeUninitialized)
                    AutoFocus.OpenLoop();
                StartEject(slot);

                // make sure the smooth operation of initiating a second load by accident is guarded
                if (!Cassette.IsSlidePresent(slot.SlotNum - 1) && SlowStage.SlowStageSensorSlidePosition)
                {

                    Logger.Instance.Log((int)EjectSlideLex.Info.RetryEjectingSlide);

                    // insert the slide back into the cassette
                    MoveSlideToLoaded(slot,false);

                    // to increase reliability, check the cassette for the presence of the slide again
                    if (Cassette.IsSlidePresent(slot.SlotNum - 1))
                    {
                        throw new ScannerException((int)LoadSlideLex.Errs.LoadSlideFailedToLoad);
                    }
                    // retract the slide to allow the loader to move freely
                    MoveToRdyToEject();

                    // perform the eject motion again without obstruction
                    StartEject(slot);

                    // check that the cassette is still present, stop if it isn't
                    if (!Cassette.IsSlidePresent(slot.SlotNum - 1))
                    {
                        throw new ScannerException((int)EjectSlideLex.Errs.EjectSlideNotReturned);
                    }
                }

                // don't trust the results of the exception - in some cases DArk is being called after
                // the slide was ejected. In this case we don't want to stop the eject operation but provide the
                // infomation to the user

                if (CheckDarkNoise(WfMessages) == ActivityResult.ResultCodes.ActivityError)
                    m_bDarkNoiseError = true;
                
                // make sure the sensors see nothing
                CheckSSSensors();

                CheckStageErrors(false);
                Cassette.MoveToSlotClear(slot);
                CheckStageErrors(false);

                // finish this both moves in sequence to ensure it doesn't happen in 
                // parallel, creating a certificial timeout error
                Loader.Move(Loader.Position((int)LoaderLex.Positions.ReadyToEject));
                CheckStageErrors(false);
                SlowStage.Move(SlowStage.Position((int)SlowStageLex.Positions.CassetteClear));
                // Parks 0.0005 below the high limit so the move is not rejected as out of range.
                Cassette.Move(Cassette.GeneralParams.HighMotionLimit - 0.0005);
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                res = ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(ss));
            }
            catch (Exception ex)
            {
                res = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)res, ex, GetFullName(ss));
            }
            finally
            {
                // Any error result asks for handheld input before the resources are released.
                if (res == ActivityResult.ResultCodes.ActivityError
                    || res == ActivityResult.ResultCodes.UnexpectedError
                    || res == ActivityResult.ResultCodes.SubSystemError)
                {
                    // instrument wide error in scanning, it might need to be recovered from the handhold
                    WfMessages.Add((int)EjectSlideLex.Errs.Error);
                }
                EndActivity(ss, res, rsList);
            }

            return res;
        }

        private void MoveToRdyToEject()
        {
            try
            {
                // The loader temporarily takes the slow stage's maximum velocity and acceleration
                // while the stage follows it.
                Loader.SetTempTrajectory(SlowStage.TrajectoryParams.MaxVelocity, SlowStage.TrajectoryParams.MaxAcceleration);
                SlowStage.FollowLoader();
                Loader.Move(Loader.Position((int)LoaderLex.Positions.ReadyToEject));
            }
            catch (ScannerException ex)
            {
                // The exception is rethrown with only its message, so its byte code is lost. The
                // finally block still restores the loader trajectory.
                throw new ScannerException(ex.Message);
            }
            finally
            {
                Loader.RestoreTrajectoryParams();
            }
        }

        protected void MoveToSlideToLoadedPos(SlotClass slot, bool needReadBarcode)
        {
            // are sensors clear:

            CheckSSSensors();
            CheckStageErrors(true);
            Cassette.MoveToSlotClear(slot);
            MoveSlideToLoaded(slot,needReadBarcode);
        }

        protected void MoveSlideToLoaded(SlotClass slot, bool needReadBarcode)
        {

            CheckStageErrors(true);
            SlowStage.Move(SlowStage.Position((int)SlowStageLex.Positions.CassetteLoad));
            CheckStageErrors(true);
            Loader.Move(Loader.Position((int)LoaderLex.Positions.ReadyToLoad));
            CheckStageErrors(true);
            Cassette.MoveToSlotLoad(slot);


            // A barcode read failure is only logged, and the load goes on.
            if (needReadBarcode)
            {
                try
                {
                    string sBcode = Cassette.ReadCurrentBarcode();
                    slot.UpdateBarcode(sBcode, false);
                }
                catch (ScannerException ex)
                {
                    Logger.Instance.Log((int)ReadBarcodesLex.Errs.ReadCurrentBarcodeFailed,
                        ex.Message,
                        GetFullName(SS.SSCassette));
                }
                catch (Exception ex)
                {
                    ScannerException.Log((int)ReadBarcodesLex.Errs.ReadCurrentBarcodeFailed, ex,
                        GetFullName(SS.SSCassette));
                }
            }
            CheckStageErrors(true);
            Loader.Move(Loader.Position((int)LoaderLex.Positions.LoadComplete));
            CheckStageErrors(true);

            // snaps back the carriage of the loader, allow it to move independtly
            SnapBack(-0.002);
        }

        protected void StartEject(SlotClass slot)
        {
            CheckStageErrors(false);
            Cassette.MoveToSlotLoad(slot);
            CheckStageErrors(false);
            Loader.Move(Loader.Position((int)LoaderLex.Positions.ReadyToEject));
            CheckStageErrors(false);
            SlowStage.Move(SlowStage.Position((int)SlowStageLex.Positions.CassetteLoad));
            CheckStageErrors(false);
            Loader.Move(Loader.Position((int)LoaderLex.Positions.EjectComplete));
            CheckStageErrors(false);

            // snaps back the carriage of the loader, allow it to move independtly
            SnapBack(0.002);
        }

        private void SnapBack(double distance)
        {
            Loader.MoveRelative(distance);
        }

        /// <summary>
        /// Check the status of the Slow stage sensors. If any are active an exception will be thrown.
        /// </summary>
        private void CheckSSSensors()
        {
            if (SlowStage.SlowStageSensorSlidePosition)
            {
                throw new ScannerException((int)LoadSlideLex.Errs.LoadSlideObstructedPathSlidePosition);
            }
        }

        /// <summary>
        /// Check the status of the stage motors. If any of the stage motors has an 
        /// exec error it is probably because the motor was moved to a position that is 
        /// outside the soft limits, including the following error. The slide must be returned
        /// to the safe position.
        /// </summary>
        private void CheckStageErrors(bool bLoading)
        {
            // If several motors report errors at once, the last check wins, so the loader is named
            // over the cassette and the cassette over the slow stage.
            string sMessage = "";
            if (SlowStage.DSPExecError == SlowStageLex.DSPExecErrorCodes.AverageCurrentLimitExceeded)
                sMessage = "SlowStage";

            if (Cassette.DSPExecError == CassetteLex.DSPExecErrorCodes.FollowingErrorTooLarge)
                sMessage = "Cassette";

            if (Loader.DSPExecError == LoaderLex.DSPExecErrorCodes.FollowingErrorTooLarge)
                sMessage = "Loader";

            if(!string.IsNullOrEmpty(sMessage))
            {
                // The loading and ejecting paths report different error codes so the caller can
                // tell which direction failed.
                if (bLoading)
                {
                    throw new ScannerException((int)LoadSlideLex.Errs.LoadSlideFollowingError, sMessage);
                }
                else
                {
                    throw new ScannerException((int)EjectSlideLex.Errs.EjectSlideFollowingError, sMessage);
                }
            }
        }

        /// <summary>
        /// Checks that upper and lower positition limit parameters on the cassette motor are enough to 
        /// safely allow it to move through the full range of motion.
        /// </summary>
        /// <returns></returns>
        public override ActivityResult.ResultCodes CassetteFindHighLimit(List<int> WfMessages)
        {
            SS ss = SS.SSCassetteFindHighLimit;
            ActivityResult.ResultCodes res = ActivityResult.ResultCodes.Success;

            List<SS> rsList = new List<SS>();
            rsList.Add(Cassette.GetID());
            res = BeginActivity(ss, rsList, 0);
            if (res != ActivityResult.ResultCodes.Success)
                return res;
            try
            {
                // Starts the probe 0.002 below the configured high limit and steps up by 0.001 per
                // move until the controller rejects a move. Example: a limit of 0.100 gives probes
                // at 0.098, 0.099, 0.100 and onward.
                double dNewUpperLimit = Cassette.GeneralParams.HighMotionLimit - 0.002;
                
                // uninitialize the motor to clear the motor controller memory
                Cassette.Uninitialize();

                // provide a large range for movement
                Cassette.GeneralParams.HighMotionLimit += 0.01;

                // set the changes made previously
                Cassette.SetGeneralParams();
                Cassette.Uninitialize();
                Cassette.Home();
                Cassette.Hold();


                bool bMoving = true;
                while (bMoving)
                {
                    try
                    {
                        Cassette.Move(dNewUpperLimit);
                        dNewUpperLimit += 0.001;
                    }
                    catch (ScannerException ex)
                    {
                        // Only the cassette exec error counts as reaching the end of travel. Any
                        // other ScannerException is rethrown and reported as a subsystem error.
                        if (Cassette.DSPExecError == CassetteLex.DSPExecErrorCodes.FollowingErrorTooLarge)
                        {
                            // set the new limit to stop the cassette at its current position
                            Cassette.GeneralParams.HighMotionLimit = Cassette.CurrentPosition - Cassette.MaxFollowingError;
                            // The new limit is the stop position minus the following error, less
                            // another 0.001 of margin. Example: stopping at 0.1050 with a
                            // following error of 0.0004 gives 0.1046, then 0.1036.
                            Cassette.GeneralParams.HighMotionLimit -= 0.001;
                            Cassette.SetGeneralParams();
                            Cassette.Home();
                            Cassette.Hold();
                            bMoving = false;
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                }
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                res = ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(ss));
            }
            catch (Exception ex)
            {
                res = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)res, ex, GetFullName(ss));
            }
            finally
            {
                // This runs on both success and failure, so the motor is always re-homed and held
                // with whatever limit is current.
                Cassette.Uninitialize();
                Cassette.Home();
                Cassette.Hold();
                EndActivity(ss, res, rsList);
            }

            return res;
        }

        public override ActivityResult.ResultCodes SlowStageLowerLimit(List<int> WfMessages)
        {
            SS ss = SS.SSSlowStageLowerLimit;
            ActivityResult.ResultCodes res = ActivityResult.ResultCodes.Success;

            List<SS> rsList = new List<SS>();
            // Only the cassette is locked here, although this routine moves the slow stage.
            rsList.Add(Cassette.GetID());
            res = BeginActivity(ss, rsList, 0);
            if (res != ActivityResult.ResultCodes.Success)
                return res;
            double dFE = 0.0;
            double dResetPosition = 0.0;
            bool bParamsChanged = false;
            try
            {
                double dNewLowerLimit = SlowStage.Position((int)SlowStageLex.Positions.CassetteLoad);
                dFE = SlowStage.GeneralParams.FollowingErrorTolerance;
                dResetPosition = SlowStage.GeneralParams.LowMotionLimit;
                // The tolerance is tightened to 5e-05 so the search stops on a small following
                // error. The original tolerance is saved in dFE and put back when the limit
                // is found, or in the finally block if the search fails first.
                bParamsChanged = true;
                SlowStage.GeneralParams.FollowingErrorTolerance = 5e-05;
                // The low limit is lowered by 0.01 so the descending probe can pass the old limit.
                // dResetPosition keeps the old value for the offset sum below.
                SlowStage.GeneralParams.LowMotionLimit -= 0.01;
                SlowStage.Uninitialize();
                SlowStage.SetGeneralParams();
                SlowStage.Home();
                SlowStage.Hold();

                bool bMoving = true;
                while (bMoving)
                {
                    try
                    {
                        SlowStage.Move(dNewLowerLimit);
                        // Steps down by 0.0001 from the load position. Example: a load position of
                        // 0.0200 gives probes at 0.0200, 0.0199 and so on.
                        dNewLowerLimit -= 0.0001;
                    }
                    catch (ScannerException)
                    {
                        // Exceptions with any other exec error are rethrown and reported as a
                        // subsystem error.
                        if (SlowStage.DSPExecError == SlowStageLex.DSPExecErrorCodes.AverageCurrentLimitExceeded)
                        {
                            // set the new limit that is just outside a range within which fatal E026A03 
                            // will not be thrown until the next uninitialize.
                            // Don't tighten the FE until after the reset, hit the fatal and you're doomed
                            double dNewMoveTo = SlowStage.CurrentPosition + SlowStage.MaxFollowingError;
                            // Shifts the clear position by the same amount the limit moved.
                            // Example: an old low limit of 0.0100 and dNewMoveTo of 0.0080 give a
                            // delta of 0.0020, so a clear position of 0.0500 becomes 0.0480.
                            double dResetDelta = dResetPosition - dNewMoveTo;
                            double dSLowStagePosition = SlowStage.Position((int)SlowStageLex.Positions.CassetteClear);
                            double dResetOffsetPos = dSLowStagePosition - dResetDelta;
                            // The new low limit sits 0.00025 past the stop point. The load
                            // position is placed 0.001 past it, so a later load stays inside the
                            // limit.
                            SlowStage.GeneralParams.LowMotionLimit = dNewMoveTo + 0.00025;
                            SlowStage.SetPosition((int)SlowStageLex.Positions.CassetteLoad, dNewMoveTo + 0.001);
                            SlowStage.SetPosition((int)SlowStageLex.Positions.CassetteClear, dResetOffsetPos);
                            SlowStage.GeneralParams.FollowingErrorTolerance = dFE;
                            SlowStage.Uninitialize();
                            SlowStage.SetGeneralParams();
                            bParamsChanged = false;
                            SlowStage.Home();
                            SlowStage.Hold();
                            bMoving = false;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                res = ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(ss));
            }
            catch (Exception ex)
            {
                res = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)res, ex, GetFullName(ss));
            }
            finally
            {
                SlowStage.Uninitialize();
                if (bParamsChanged)
                {
                    SlowStage.GeneralParams.FollowingErrorTolerance = dFE;
                    SlowStage.GeneralParams.LowMotionLimit = dResetPosition;
                    SlowStage.SetGeneralParams();
                }
                SlowStage.Home();
                SlowStage.Hold();
                EndActivity(ss, res, rsList);
            }

            return res;
        }

        /// <summary>
        /// Loader initiates limit search, when it hits the low limit it sets the new zero offset
        /// temorarily then homes, it will have this same zero set until the system between restarts
        /// </summary>
        /// <param name="WfMessages"></param>
        /// <returns></returns>
        public override ActivityResult.ResultCodes LoaderArmSetZero(List<int> WfMessages)
        {
            SS ss = SS.SSLoaderArmZeroPosition;
            ActivityResult.ResultCodes res = ActivityResult.ResultCodes.Success;

            List<SS> rsList = new List<SS>();
            rsList.Add(Loader.GetID());
            rsList.Add(Cassette.GetID());
            res = BeginActivity(ss, rsList, 0);
            if (res != ActivityResult.ResultCodes.Success)
                return res;
            try
            {
                // ensure there is nothing held in the cassette that may block the loader motions
                Cassette.Home();
                Cassette.Hold();

                // clear and existing zero offset position
                Loader.TemporaryZeroOffset = 0.0;


                Loader.Uninitialize();
                // A limit of -0.012 lets the arm travel below zero while the zero offset is
                // searched for.
                Loader.GeneralParams.LowMotionLimit = -0.012;
                Loader.GeneralParams.HomeFlagPosition = 0.11;
                Loader.SetGeneralParams();

                LoaderReset();
                bool bMoving = true;
                double dNewMoveTo = 0;
                while (bMoving)
                {
                    // Steps 0.00025 further negative before each move. The first failed move of
                    // any kind ends the search.
                    dNewMoveTo -= 0.00025;
                    try
                    {
                        Loader.Move(0 + dNewMoveTo);                        
                    }
                    catch (Exception)
                    {
                        // The new zero is the stop position plus the following error. Example: a
                        // stop at -0.0080 with a following error of 0.0003 gives an offset of
                        // -0.0077.
                        Loader.TemporaryZeroOffset = Loader.CurrentPosition + Loader.MaxFollowingError;
                        Loader.Home();
                        Loader.Hold();
                        bMoving = false;
                    }
                }
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                res = ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(ss));
            }
            catch (Exception ex)
            {
                res = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)res, ex, GetFullName(ss));
            }
            finally
            {
                Loader.Uninitialize();
                // The low limit is reset to zero on every outcome. The temporary zero offset is
                // not cleared here.
                Loader.GeneralParams.LowMotionLimit = 0.0;
                Loader.SetGeneralParams();
                Loader.Home();
                Loader.Hold();
                EndActivity(ss, res, rsList);
            }

            return res;
        }

        private void LoaderReset()
        {
            Loader.Home();
            Loader.Hold();
            Loader.Move(0.0);
        }


        /// <summary>
        /// Determine cassette 24-slot cassette slot positions
        /// </summary>
        /// <param name="WfMessages"></param>
        /// <returns></returns>
        public override ActivityResult.ResultCodes CalibrateCassettePositions(List<int> WfMessages)
        {
            SS ss = SS.SSCalibrateCassettePositions;
            ActivityResult.ResultCodes res = ActivityResult.ResultCodes.Success;

            List<SS> rsList = new List<SS>();
            rsList.Add(Cassette.GetID());
            rsList.Add(Loader.GetID());
            res = BeginActivity(ss, rsList, 0);
            if (res != ActivityResult.ResultCodes.Success)
                return res;
            try
            {
                // home to zero to reset everything
                Cassette.Home();
                Cassette.Hold();
                Cassette.StartCalibratePositions();
                // Drives to just under the high limit while position detection runs, then polls
                // every 100 ms until the mode changes.
                Cassette.Move(Cassette.GeneralParams.HighMotionLimit - 0.0001);
                Cassette.CalibratePositions();

                // There is no timeout, so this loop waits as long as the controller stays in
                // determination mode.
                while (Cassette.Mode == CassetteLex.Modes.ModeMoveToSensor)
                {
                    System.Threading.Thread.Sleep(100);
                }

                Cassette.Move(Cassette.GeneralParams.LowMotionLimit+0.0001);
                // Finishing without calibration gives a subsystem error but does not set
                // LastErrorByteCode.
                if (!Cassette.IsCalibrated)
                {
                    res = ActivityResult.ResultCodes.SubSystemError;
                }
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                res = ActivityResult.ResultCodes.SubSystemError;
                Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(ss));
            }
            catch (Exception ex)
            {
                res = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)res, ex, GetFullName(ss));
            }
            finally
            {
                EndActivity(ss, res, rsList);
            }

            return res;
        }

    /// <summary>
    /// Move the cassette to each of the slots. After moving to each slot, verify that the 
    /// motor has the expected position and has not lost steps.
    /// </summary>
    /// <param name="WfMessages"></param>
    /// <returns></returns>
    public override ActivityResult.ResultCodes ValidateCassettePositions(List<int> WfMessages)
    {
        SS ss = SS.SSValidateCassettePositions;
        ActivityResult.ResultCodes res = ActivityResult.ResultCodes.Success;

        List<SS> rsList = new List<SS>();
        rsList.Add(Cassette.GetID());
        res = BeginActivity(ss, rsList, 0);
        if (res != ActivityResult.ResultCodes.Success)
            return res;
        try
        {
            // home and hold the position
            Cassette.Home();
            Cassette.Hold();
            // Uses 0-based slot indexes 0 to 23 for the 24-slot cassette. A lost-step check, if
            // there is one, happens inside MoveToSlotLoad.
            for (int i = 0; i < 24; i++)
            {
                Cassette.MoveToSlotLoad(i);
            }
            // back to top
            Cassette.Move(Cassette.Position((int)CassetteLex.Positions.Park));
            Cassette.Home();
            Cassette.Hold();
        }
        catch (ScannerException ex)
        {
            LastErrorByteCode = ex.ByteCode;
            res = ActivityResult.ResultCodes.SubSystemError;
            Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(ss));
        }
        catch (Exception ex)
        {
            res = ActivityResult.ResultCodes.UnexpectedError;
            ScannerException.Log((int)res, ex, GetFullName(ss));
        }
        finally
        {
            EndActivity(ss, res, rsList);
        }

        return res;
    }

    #endregion methods
    }
}
