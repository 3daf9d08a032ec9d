using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using LogLib = Agilent.MicroArrayScanner.LogLib;
using CommLib = Agilent.MicroArrayScanner.CommLib;
using ActivityResult = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ActivityResult;
using LEDModes = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette.LEDModes;
using System.IO;
using DSP = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP;
using DoorLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Door;
using CassetteLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette;
using AutoFocusLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
using SimCassetteLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoaderSim.CassetteSettings;
using ActGeneral = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.General;
using OpenDoorLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.OpenDoor;
using CloseDoorLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CloseDoor;
using InitCassetteLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.InitCassette;
using InitDoorLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.InitDoor;
using LoadSlideLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.LoadSlide;

namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    /// Instrument class representing the real instrument. This class also
    /// supports the simulator by using the same interface to instantiate the
    /// real instrument and the simulator and run on a PC against a text device
    /// </summary>
    public partial class Instrument : InstrumentBase, IConfigurable
    {
        private FeedForwardParams m_FFParams;

        protected object m_StatusLock = new object();
        protected AutoResetEvent m_StatusUpdEvt = new AutoResetEvent(false);
        protected CommLib.Status m_MyStatus = new CommLib.Status();
        AutoResetEvent m_ConnectionCallbackEvt = new AutoResetEvent(false);
        private ConnectCallback m_ConnectionCallback;
        protected bool m_bDarkNoiseError = false;
        protected StatusInfoMgrClass m_StatusInfoMgr;

        #region Log messages specific to the activity methods

        /// <summary>
        /// Build static log messages. As these log messages are only used by <see cref="Instrument"/> they are
        /// generated here. See base class <see cref="SubSystem.BuildLogMsgs"/> that generates log messages used
        /// by all subsystems.
        /// </summary>
        [LogLib.ScannerMethod(LogMsgBuilder = true)]
        public static void ActivityBaseBuildLogMsgs()
        {
            LogMsg.LogScope scope = LogMsg.LogScope.Activity;
            LogMsg.LogLevel lvl = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(lvl, scope, (int)ActivityResult.ResultCodes.FailedToLockResources, "Activity '{0}' failed: Required resources '{1}' could not be locked."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)ActivityResult.ResultCodes.SubSystemError, "Activity '{0}' failed: A subsystem error occurred."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)ActivityResult.ResultCodes.ActivityError, "Activity '{0}' failed."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)ActivityResult.ResultCodes.UnexpectedError, "Activity '{0}' failed: An unexpected error occurred."));

            lvl = LogMsg.LogLevel.Warning;
            LogMsgs.Add(new LogMsg(lvl, scope, (int)ActivityResult.ResultCodes.ActivityWarning, "Activity '{0}' logged at least one warning."));
          
            lvl = LogMsg.LogLevel.Trace;
            LogMsgs.Add(new LogMsg(lvl, scope, (int)ActGeneral.Info.BeginActivity, "Begin activity '{0}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)ActGeneral.Info.SkipActivity, "Skip activity '{0}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)ActGeneral.Info.EndActivity, "End activity '{0}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)ActivityResult.ResultCodes.Success, "Activity '{0}' completed successfully."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)ActivityResult.ResultCodes.UserAbort, "Activity '{0}' cancelled by user."));
        }
        #endregion

        /// <summary>
        /// Used for activity state management. This flag can
        /// be read at any time but may only be written when no
        /// activity is running. See IdleOrFinished() in base
        /// class
        /// </summary>
        private bool m_IsConnected = false;
        private bool m_AllBoardDetected = false;
        private bool m_isDSPInitialized = false;

        /// <summary>
        /// State variables of the DSP used in ping detection. It is updated
        /// everytime during a call get_state by a valid string.
        /// Before the first successful call of get_state, these variables
        /// keep the initial values.
        /// </summary>
        private DSP.Status.CommandSync m_CmdSync = DSP.Status.CommandSync.CommandSyncBase;
        private DSP.Status.ErrorCodes m_DSPErrCode = DSP.Status.ErrorCodes.NoError;

        #region Activity methods

        /// <summary>
        /// Logs the begin of an activity and locks its subsystems. It returns Success, or
        /// FailedToLockResources after the activity has already been ended and its locks released.
        /// </summary>
        protected ActivityResult.ResultCodes BeginActivity(SS actyByteCode, List<SS> SSList = null, uint lockTimeOut = 0)
        {
            ActivityResult.ResultCodes result = ActivityResult.ResultCodes.Success;
            string fullActivityName = GetFullName(actyByteCode);
            LogLib.Logger.Instance.Log((int)ActGeneral.Info.BeginActivity, fullActivityName);
            
            // Lock all resources before attempting the new activity
            if (SSList != null && !LockSubsys(SSList, fullActivityName, lockTimeOut))
            {
                string msg = string.Empty;
                foreach (SS SS in SSList)
                {
                    // Each entry drops the first two characters of the SS name, so a name like
                    // "XXDOOR" appears as "DOOR". The leading comma added on the first pass is
                    // trimmed afterwards, giving "DOOR,LOADER" rather than ",DOOR,LOADER".
                    msg = msg + "," + SS.ToString().Substring(2);
                }
                msg = msg.Trim(new char[] { ',' });
                LogLib.Logger.Instance.Log((int)ActivityResult.ResultCodes.FailedToLockResources, fullActivityName, msg);
                result = ActivityResult.ResultCodes.FailedToLockResources;
                // A failed lock still goes through EndActivity, which unlocks every listed
                // subsystem and logs the result and end. Callers must therefore return straight
                // away and not call EndActivity a second time.
                EndActivity(actyByteCode, result, SSList);
            }
            return result;
        }

        /// <summary>
        /// When an activity is to skipped, we need log skip message
        /// but do not lock subsystems that are not involved. There is no need
        /// to call EndActivity because we do not play with subsys locks.
        /// Cannot be used to skip SAA because SAA interacts more with subsystems
        /// besides locking/unlocking subsystems. Use BeginActivity/EndActivity to
        /// skip SAA
        /// </summary>
        /// <param name="activityNameByteCode"></param>
        protected void SkipActivity(SS activityNameByteCode)
        {
            string fullActivityName = GetFullName(activityNameByteCode);
            LogLib.Logger.Instance.Log((int)ActGeneral.Info.SkipActivity, fullActivityName);
        }

        /// <summary>
        /// The result code is logged as a log id, so every ActivityResult.ResultCodes value passed
        /// here must also be a registered log message id.
        /// </summary>
        protected void EndActivity(SS activityNameByteCode, ActivityResult.ResultCodes actyResult, List<SS> SSList = null)
        {
            string fullActivityName = GetFullName(activityNameByteCode);
            if (SSList != null)
            {
                UnlockSubsys(SSList, fullActivityName);
            }
            // Logged after unlocking, so the result entry follows the release of the subsystems.
            LogLib.Logger.Instance.Log((int)actyResult, fullActivityName);
            LogLib.Logger.Instance.Log((int)ActGeneral.Info.EndActivity, fullActivityName);
        }
        #endregion

        #region Activities
        #region Door


        public bool DoReadBarcodes { get; set; }
        public bool DoOpenDoor { get; set; }
        public bool DoCloseDoor { get; set; }
        public bool IsDoorJammed { get; private set; }

        /// <summary>
        /// Performs the Open Door activity. Called by SAA. Not all modes are
        /// supported.
        /// Returns onece door opened or door open error occured.
        /// 
        /// </summary>
        /// <param name="WfMessages"></param>
        /// <param name="lockTimeOut"></param>
        /// <returns></returns>
        public override ActivityResult.ResultCodes OpenDoor(List<int> WfMessages,uint lockTimeOut)
        {
            SS activityNameByteCode = SS.SSOpenDoor; 
            ActivityResult.ResultCodes result = ActivityResult.ResultCodes.Success;
            LogLib.Logger.Instance.Log((int)OpenDoorLex.Info.OpeningDoor);

            //Skipping activity
            if (!DoOpenDoor)
            {
                SkipActivity(activityNameByteCode);
                return result;
            }

            // Define the list of subsystems to be locked. Only lock subsystems
            // if activity is not skipped.
            List<SS> SSList = new List<SS>();
            SSList.Add(Door.GetID());
            SSList.Add(Loader.GetID());
            SSList.Add(Cassette.GetID());

            result = BeginActivity(activityNameByteCode, SSList, lockTimeOut);
            if (result != ActivityResult.ResultCodes.Success)
            {
                return result;
            }

            // Perform activity
            try
            {
                if (Loader.LoadSensorInCassette)
                {
                    LogLib.Logger.Instance.Log((int)OpenDoorLex.Errs.IllegalLoaderArmPos);
                    return ActivityResult.ResultCodes.ActivityError;                
                }
                
                // The cassette goes to its open-door position before the door moves, and the
                // removal LEDs are set before opening.
                Cassette.Move(Cassette.Position((int)CassetteLex.Positions.OpenDoorPos));
                
                Cassette.SetLedMode(LEDModes.LEDModePending);

                // Cleared before every move so that only a failure in this attempt leaves the jam
                // flag set.
                IsDoorJammed = false;
                // Open the Door.
                Door.Move(Door.Position((int)DoorLex.Positions.Opened));
                // The move can return without throwing while the door sensor still reads closed,
                // so the sensor is checked as well.
                if (Door.IsDoorClosed)
                {
                    LogLib.Logger.Instance.Log((int)OpenDoorLex.Errs.FailedToDeactivateSensor);
                    return ActivityResult.ResultCodes.ActivityError;
                }
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                
                // An illegal state-machine transition here is treated as a door jam. Any other
                // subsystem error leaves IsDoorJammed false.
                if (ex.ByteCode == (int)DoorLex.Errs.IllegalModeChange)//OpenDoor -> Cassette loaded
                {
                    IsDoorJammed = true;
                }
                result = ActivityResult.ResultCodes.SubSystemError;
                LogLib.Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(activityNameByteCode));
            }
            catch (System.Exception ex)
            {
                result = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, ex, GetFullName(activityNameByteCode));
            }
            finally
            {
                EndActivity(activityNameByteCode, result, SSList);            
            }
                      
            return result;
        }

      
        /// <summary>
        /// Performs the Close Door activity. Called by SAA and OpenDoor Menu
        /// Not all modes are supported.
        ///
        /// Returns once door closed or door open error occured.
        /// 
        /// </summary>
        /// <param name="WfMessages"></param>
        /// <returns></returns>
        public override ActivityResult.ResultCodes CloseDoor(List<int> WfMessages, bool bMoveCassetteBack)
        {
            SS activityNameByteCode = SS.SSCloseDoor;
            ActivityResult.ResultCodes result = ActivityResult.ResultCodes.Success;
            LogLib.Logger.Instance.Log((int)CloseDoorLex.Info.ClosingDoor);

            //Skipping activity
            if (!DoCloseDoor)
            {
                SkipActivity(activityNameByteCode);
                return result;
            }

            // Define the list of subsystems to be locked. Only lock subsystems
            // if activity is not skipped.
            List<SS> SSList = new List<SS>();
            SSList.Add(Door.GetID());
            SSList.Add(Loader.GetID());
            SSList.Add(Cassette.GetID());

            // Lock resources. Same timeout that Loader uses.
            result = BeginActivity(activityNameByteCode, SSList, 0);
            if (result != ActivityResult.ResultCodes.Success)
            {
                return result;
            }

            // Perform activity
            try
            {
                if (Loader.LoadSensorInCassette)
                {
                    LogLib.Logger.Instance.Log((int)CloseDoorLex.Errs.IllegalLoaderArmPos);
                    return ActivityResult.ResultCodes.ActivityError;
                }
                
                IsDoorJammed = false;
                // Close the Door
                Door.Move(Door.Position((int)DoorLex.Positions.Closed));
                if (!Door.IsDoorClosed)
                {
                    LogLib.Logger.Instance.Log((int)CloseDoorLex.Errs.FailedToActivateSensor);
                    // A door that is still open does not stop the activity. The LEDs are still set
                    // and the cassette may still move, and ActivityError is returned at the end.
                    result = ActivityResult.ResultCodes.ActivityError;                
                }
                Cassette.SetLedMode(LEDModes.LEDModeActive);

                if (bMoveCassetteBack)
                {
                    // Backs the cassette 0.0005 short of its high motion limit so the move stays
                    // inside the limit.
                    Cassette.Move(Cassette.GeneralParams.HighMotionLimit - 0.0005);
                }
                
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                if (ex.ByteCode == (int)DoorLex.Errs.IllegalModeChange)//Close door -> cassette loaded
                {
                    IsDoorJammed = true;
                }
                result = ActivityResult.ResultCodes.SubSystemError;
                LogLib.Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(activityNameByteCode));
            }
            catch (System.Exception ex)
            {
                result = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, ex, GetFullName(activityNameByteCode));
            }
            finally
            {
                EndActivity(activityNameByteCode, result, SSList);
            }
            return result;
        }
            



        #endregion
        #region Initialization-related

        /// <summary>
        /// Steps the cassette LEDs through yellow, red, yellow and then green, waiting for each
        /// mode to take effect. Nothing is locked for this.
        /// </summary>
        public override ActivityResult.ResultCodes InitializeCassetteLeds()
        {
            ActivityResult.ResultCodes result = ActivityResult.ResultCodes.Success;
            SS activityNameByteCode = SS.SSInitCassetteLeds;
            result = BeginActivity(activityNameByteCode,null, 0);
            if (result != ActivityResult.ResultCodes.Success)
            {
                return result;
            }

            // Perform activity
            try
            {
               // Each wait polls every 10 ms and throws after about 52 polls, roughly 0.5 s,
               // because the post-increment check passes only once timer has gone past 50.
               int timer = 0;

               Cassette.SetLedMode(LEDModes.LEDModeActive);       // yellow
               while (Cassette.LEDMode != LEDModes.LEDModeActive)
               {
                   Thread.Sleep(10);
                   if (timer++ > 50)
                   {
                       throw new ScannerException("Cassette LED Initialization Timed out");
                   }
               }

               timer = 0;
               Cassette.SetLedMode(LEDModes.LEDModeInit); // red
               while (Cassette.LEDMode != LEDModes.LEDModeInit)
               {
                   Thread.Sleep(10);
                   if (timer++ > 50)
                   {
                       throw new ScannerException("Cassette LED Initialization Timed out");
                   }
               }
         
               timer = 0;
               // should end with the Yellow (sldie detect mode) on:
               Cassette.SetLedMode(LEDModes.LEDModeActive);   // yellow
               while (Cassette.LEDMode != LEDModes.LEDModeActive)
               {
                   Thread.Sleep(10);
                   if (timer++ > 50)
                   {
                       throw new ScannerException("Cassette LED Initialization Timed out");
                   }
               }
               // and the green should be on :
                Cassette.SetLedMode(LEDModes.LEDModePending);    //green
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                result = ActivityResult.ResultCodes.SubSystemError;
                LogLib.Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(activityNameByteCode));
            }
            catch (System.Exception ex)
            {
                result = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, ex, GetFullName(activityNameByteCode));
            }
            finally
            {
                EndActivity(activityNameByteCode, result, null);
            }

            return result;
        }

        public override ActivityResult.ResultCodes InitCassette(List<int> WfMessages)
        {
            SS activityNameByteCode = SS.SSInitCassette;
            ActivityResult.ResultCodes result = ActivityResult.ResultCodes.Success;
            LogLib.Logger.Instance.Log((int)InitCassetteLex.Info.InitCassette);            
            // define the list of subsystems to be locked
            List<SS> SSList = new List<SS>();
            SSList.Add(Cassette.GetID());

            result = BeginActivity(activityNameByteCode, SSList, 0);
            if (result != ActivityResult.ResultCodes.Success)
            {
                return result;
            }

            // Perform activity
            try
            {
                if (Loader.LoadSensorInCassette)
                {
                    LogLib.Logger.Instance.Log((int)InitCassetteLex.Errs.IllegalLoaderArmPos);
                    return ActivityResult.ResultCodes.ActivityError;
                }
                // reinitialize cassette axis upon every Scan, if needed
                Cassette.Home();
                Cassette.Hold();

                Cassette.Move(Cassette.Position((int)CassetteLex.Positions.OpenDoorPos));
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                result = ActivityResult.ResultCodes.SubSystemError;
                LogLib.Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(activityNameByteCode));
            }
            catch (System.Exception ex)
            {
                result = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, ex, GetFullName(activityNameByteCode));
            }
            finally
            {
                EndActivity(activityNameByteCode, result, SSList);
            }

            return result;           
        }

        public override ActivityResult.ResultCodes InitDoor(List<int> WfMessages)
        {
            // This logs under the close-door activity name, not a separate init-door name.
            SS activityNameByteCode = SS.SSCloseDoor;
            ActivityResult.ResultCodes result = ActivityResult.ResultCodes.Success;
            LogLib.Logger.Instance.Log((int)InitDoorLex.Info.InitDoor);            
            // define the list of subsystems to be locked
            List<SS> SSList = new List<SS>();
            SSList.Add(Door.GetID());
            
            result = BeginActivity(activityNameByteCode, SSList, 0);
            if (result != ActivityResult.ResultCodes.Success)
            {
                return result;
            }

            // Perform activity
            try
            {
                // Uninitializing before homing forces the door to home again even if it was
                // already initialized.
                Door.Uninitialize();
                Door.Home();
                Door.Hold();
                Door.Move(Door.Position((int)DoorLex.Positions.Closed));
            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                result = ActivityResult.ResultCodes.SubSystemError;
                LogLib.Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(activityNameByteCode));
            }
            catch (System.Exception ex)
            {
                result = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, ex, GetFullName(activityNameByteCode));
            }
            finally
            {
                EndActivity(activityNameByteCode, result, SSList);
            }

            return result;
        }

        #endregion


        #region Slide-related

        public override ActivityResult.ResultCodes LoadSlide(List<int> WfMessages, SlotClass slot,
                                                                    bool needReadBarcode, uint lockTimeOut)
        {
            // In this activity the slide is loaded from the cassette carrier
            // to the loading position. The endposition is defined in the XML File (config file)
            // this activity also is executed to check the presence of slides in the cassette
            // (by retrieving each slide to the loading position one by one).
            // During sensing the presence of slides the sensor will detect 
            // a slide sliding in and out the cassette beginning with position SAA._CASSETTE_LOAD
            // which is way to far back.
            //
            // Following is an explanation of each one of the subsequently 
            // checked conditions during the loading and ejecting cycle:
            //
            // 1) Perform the load cycle of the slide (move the slide to the isLoaded sensor and ajdust the position towards the
            //    _CASSETTE_EJECT position. Continue even if the slide is not sensed in the isLoaded sensor (no error).  
            //    Check if there is actually a slide sensed. Also is the slide is sensed but sensed previous to _CASSETTE_EJECT
            //    the slide is re-positioned to _CASSETTELOAD position and then balck to _CASSETTE_Eject position.
            // 2) if there is a slide present check for an error of the RP stage. If it is not positioned in the SlowStage_SlidePositionStatus
            //    sensor activate a error condition
            // 3) Switch the RP Stage on and Move the RP Stage Loading Position to >= _ROTATION_STAGE_RDTOEJECT(in this position
            //    the activity can safely return when a slide is loaded).
            // 4) Get a status to check if the slide sensor is blocked (slide is present)
            // 5) The the slide is present= Check if the slide is in the iSlideLoadPosition and remains there after the countdown.
            // 6) if It is not in the slideLoadPosition and the countdown, load the slide again and restart slide Present Sensing and issue a 
            //    error when second attempt does not succeed (this will happen when there is no slide in the cassette).
            // 7) If the slide is in the loaded postion for more than the counter reset the cassette to _CASSETTE_EJECT - 5 um   
            //    as an accumulation of the backlash is created when moving the slide forward    
            // which is always needed will not rehome the cassette upon each activity.


            SS activityNameByteCode = SS.SSLoadSlide;
            ActivityResult.ResultCodes result = ActivityResult.ResultCodes.Success;
            // Dereferences slot before any check, so a null slot throws here, outside the try
            // block and before anything is locked.
            LogLib.Logger.Instance.Log((int)LoadSlideLex.Info.LoadingSlide, slot.SlotNum);            
            // define the list of subsystems to be locked
            List<SS> SSList = new List<SS>();
            SSList.Add(SlowStage.GetID());
            SSList.Add(Cassette.GetID());
            SSList.Add(Loader.GetID());
            SSList.Add(AutoFocus.GetID());

            // Skip if not asked to load scan slide.
            if (!SAP.DoLoadSlide)
            {
                SkipActivity(activityNameByteCode);
                return result;
            }

            // Runs before the subsystem lock is taken.
            this.Cassette.SlotPosition(slot);
            result = BeginActivity(activityNameByteCode, SSList, lockTimeOut);
            if (result != ActivityResult.ResultCodes.Success)
            {
                return result;
            }

            // Perform activity
            try
            {
                // Slot numbers are 1-based while the presence index is 0-based; slot 1 checks
                // index 0.
                if (!Cassette.IsSlidePresent(slot.SlotNum - 1))
                {
                    throw new ScannerException((int)LoadSlideLex.Errs.LoadSlideEmptySlot, slot.SlotNum.ToString());
                }

                if (IsSimulator)
                {
                    // Set the slot number
                    Sim.SetIntParam((int)SimCassetteLex.Params.SlotNumberOff, slot.SlotNum - 1);
                }
                // Legacy support
                if (AutoFocus.Mode != AutoFocusLex.Modes.ModeHold)
                    AutoFocus.OpenLoop();

                MoveToSlideToLoadedPos(slot, needReadBarcode);

                // A slide still reported in its slot after the load is retried once. A second
                // failure throws.
                if (Cassette.IsSlidePresent(slot.SlotNum - 1))
                {
                    //we went too far, the slide slipped
                    LogLib.Logger.Instance.Log((int)LoadSlideLex.Info.RetryLoadingSlide);
                    MoveToSlideToLoadedPos(slot, needReadBarcode);
                    if (Cassette.IsSlidePresent(slot.SlotNum - 1))
                    {
                        throw new ScannerException((int)LoadSlideLex.Errs.LoadSlideFailedToLoad);
                    }
                }

                // in case the slide was moved forwards then an error 
                // was given long backwards
                CheckStageErrors(true);

                // Move Rotation Stage  to Rdy to Eject                
                MoveToRdyToEject();

                //If we get to this point we have a slide in the position, 
                //but we are not sure that the laser sensor eis correct
                //Move to RDY to EJECT
                if (SlowStage.SlowStageSensorSlidePosition)
                {
                    LogLib.Logger.Instance.Log((int)LoadSlideLex.Info.RetryLoadingSlide);
                    StartEject(slot);
                    MoveToSlideToLoadedPos(slot, needReadBarcode);
                    if (Cassette.IsSlidePresent(slot.SlotNum - 1))
                    {
                        throw new ScannerException((int)LoadSlideLex.Errs.LoadSlideFailedToLoad);
                    }
                    MoveToRdyToEject();
                    if (SlowStage.SlowStageSensorSlidePosition)
                    {
                        throw new ScannerException((int)LoadSlideLex.Errs.LoadSlideFailedToLoad);
                    }
                }
                // if none of these cases happen, the slide will be in
                // rt vefore Cassette Eject pos
                // reference will be:
                // && ( PresentSensePosition <= iSlideEject ) 

                //End of Position adjustment fo loading and cassette sensor

                // back off cassette so that the door can close.
                Cassette.Move(Cassette.GeneralParams.HighMotionLimit - 0.0005);

                CheckStageErrors(true);
                
                CheckSSSensors();

            }
            catch (ScannerException ex)
            {
                LastErrorByteCode = ex.ByteCode;
                result = ActivityResult.ResultCodes.SubSystemError;
                LogLib.Logger.Instance.Log((int)ActivityResult.ResultCodes.SubSystemError, GetFullName(activityNameByteCode));
            }
            catch (System.Exception ex)
            {
                result = ActivityResult.ResultCodes.UnexpectedError;
                ScannerException.Log((int)result, ex, GetFullName(activityNameByteCode));
            }
            finally
            {
                // Only failing results add the load-slide warning to the caller's workflow
                // messages, so WfMessages must not be null on any failure path. Success and any
                // other code add nothing.
                if (result == ActivityResult.ResultCodes.ActivityError ||
                    result == ActivityResult.ResultCodes.UnexpectedError ||
                    result == ActivityResult.ResultCodes.SubSystemError)
                {
                    WfMessages.Add((int)LoadSlideLex.Errs.Error);
                }
              
                EndActivity(activityNameByteCode, result, SSList);
            }
            return result;
        }

        #endregion

        #endregion  //#region Activities

    }
}
