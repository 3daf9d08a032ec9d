/*
 * Drives the autoloader's motion axis by sending mode and parameter commands through m_CmdManager
 * and reading back the status that GetStatusUpdate copies into lock-protected properties.
 * Configure fills local parameter objects and a table of named positions from a Config, and it
 * must run before any mode change because CheckStateTransition throws until then. Init then puts
 * the axis into ModeUninitialized and pushes those values to the controller. Every mode request
 * goes through ChangeMode, which checks it against the last known Mode before sending. Move, Home
 * and the sensor moves block, polling status until the controller reports the end mode, a timer
 * fires or an open door stops the motion; positions multiplied by 1000 give the millimetre figures
 * in the log messages.
 */
using System;
using System.Linq;
using System.Text;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.LogLib;
using Loader = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Loader;
using Lxc = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Msgs = Agilent.MicroArrayScanner.UtilLib.LogMsgs;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    #region AutoLoaderClass
    /// <summary>
    /// Help Agilent.MicroArrayScanner.SubSysLib.LoaderClass Class
    /// </summary>
    public sealed class LoaderClass : AutoLoaderMotors
    {
        #region Properties
        /// <summary>
        /// Velocity and acceleration saved by SetTempTrajectory or SetTempHomeTrajectory and sent
        /// back by the matching Restore method. Both temporary setters share this one pair, so
        /// calling one after the other before restoring replaces the first saved values.
        /// </summary>
        private double m_tempV;
        private double m_tempA;
        public double TemporaryZeroOffset { get; set; }

        /// <summary>
        /// Passes straight through to GeneralParams, so it returns what Configure loaded, the same
        /// bound Move checks targets against and the travel used in the timeout estimates.
        /// </summary>
        public double LowMotionLimit
        {
            get { return GeneralParams.LowMotionLimit; }
            private set { GeneralParams.LowMotionLimit = value; }
        }

        public double HighMotionLimit
        {
            get { return GeneralParams.HighMotionLimit; }
            private set { GeneralParams.HighMotionLimit = value; }
        }

        /// <summary>
        /// Holds NoError until the first GetStatusUpdate replaces it with the controller's last
        /// reported error code.
        /// </summary>
        private Loader.DSPExecErrorCodes m_DSPExecError = Loader.DSPExecErrorCodes.NoError;
        /// <summary>
        /// Each status property below reads and writes its backing field under the one shared
        /// m_StatusLock, so the polling loops in Move, Home and WaitOnSensor take turns with
        /// GetStatusUpdate, which assigns them. The setters are private, so only this class changes
        /// them.
        /// </summary>
        public double CurrentPosition
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_CurrentPosition;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_CurrentPosition = value;
                }
            }
        }

        public double EncoderPosition
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_EncoderPosition;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_EncoderPosition = value;
                }
            }
        }

        /// <summary>
        /// Refreshed from the monitor value on each status update and shown in ToString.
        /// </summary>
        public double MaxFollowingError
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_MaxFollowingError;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_MaxFollowingError = value;
                }
            }
        }

        /// <summary>
        /// Normally the last mode reported by the controller, except that CheckStateTransition sets
        /// it to ModeUninitialized at once when that mode is requested, before any status confirms
        /// it.
        /// </summary>
        public Loader.Modes Mode
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_Mode;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_Mode = value;
                }
            }
        }

        public Loader.DSPExecErrorCodes DSPExecError
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_DSPExecError;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_DSPExecError = value;
                }
            }
        }

        /// <summary>
        /// The four load sensor flags are bits of one status word; GetStatusUpdate shows how each
        /// is split out.
        /// </summary>
        public bool LoadSensorEject
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_LoadSensorEject;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_LoadSensorEject = value;
                }
            }
        }
        public bool LoadSensorLoaded
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_LoadSensorLoaded;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_LoadSensorLoaded = value;
                }
            }
        }
        public bool LoadSensorPark
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_LoadSensorPark;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_LoadSensorPark = value;
                }
            }
        }
        public bool LoadSensorInCassette
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_LoadSensorInCassette;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_LoadSensorInCassette = value;
                }
            }
        }
        /// <summary>
        /// When true, Move and Home watch IsDoorSensorClosed and stop the axis if the door reads
        /// open; the constructor starts it as false.
        /// </summary>
        public bool NeedCheckDoorPosition { get; set; }
        /// <summary>
        /// Refreshed from the door sensor bit on each GetStatusUpdate.
        /// </summary>
        private bool IsDoorSensorClosed { get; set; }
        #endregion

        #region Private Properties
        /// <summary>
        /// Gets or sets a value indicating whether CurrentPosition
        /// </summary>
        private double m_CurrentPosition;
        /// <summary>
        /// Gets or sets a value indicating whether EncoderPosition
        /// </summary>
        private double m_EncoderPosition;

        /// <summary>
        /// Gets or sets a value indicating whether MaxFollowingError.
        /// </summary>
        private double m_MaxFollowingError;
        /// <summary>
        /// Gets or sets a value indicating whether Mode
        /// </summary>
        private Loader.Modes m_Mode;
        /// <summary>
        /// Gets or sets a value indicating whether LoadSensorEject
        /// </summary>
        private bool m_LoadSensorEject;
        /// <summary>
        /// Gets or sets a value indicating whether LoadSensorLoaded
        /// </summary>
        private bool m_LoadSensorLoaded;
        /// <summary>
        /// Gets or sets a value indicating whether LoadSensorPark
        /// </summary>
        private bool m_LoadSensorPark;
        /// <summary>
        /// Gets or sets a value indicating whether LoadSensorInCassette
        /// </summary>
        private bool m_LoadSensorInCassette;
        #endregion

        #region Public Methods
        public LoaderClass()
        {
            NeedCheckDoorPosition = false;
        }

        /// <summary>
        /// Help Agilent.MicroArrayScanner.SubSysLib.LoaderClass.ShutDown Method
        /// </summary>
        public override void ShutDown()
        {
            // The base shutdown runs first; the axis is then put into ModeUninitialized only if
            // Init had run, and the flag is cleared either way so a second ShutDown skips
            // Uninitialize.
            base.ShutDown();
            if (m_IsInitialized)
            {
                Uninitialize();
            }
            m_IsInitialized = false;
        }

        /// <summary>
        /// Help Agilent.MicroArrayScanner.SubSysLib.LoaderClass.GetID Method
        /// </summary>
        public override Lxc.SS GetID() { return Lxc.SS.SSLoader; }

        /// <summary>
        /// Help Agilent.MicroArrayScanner.SubSysLib.LoaderClass.Configure Method
        /// </summary>
        public override void Configure(Config cfg)
        {
            // Only the local parameter objects are filled here; nothing reaches the controller
            // until Init or one of the Set methods sends them.
            GeneralParams.StepResolution = cfg.GetDouble((int)Loader.GeneralParams.StepResolution);
            GeneralParams.EncoderResolution = cfg.GetDouble((int)Loader.GeneralParams.EncoderResolution);
            GeneralParams.LowMotionLimit = cfg.GetDouble((int)Loader.GeneralParams.LowMotionLimit);
            GeneralParams.HighMotionLimit = cfg.GetDouble((int)Loader.GeneralParams.HighMotionLimit);
            GeneralParams.HomeFlagPosition = cfg.GetDouble((int)Loader.GeneralParams.HomeFlagPosition);
            GeneralParams.FollowingErrorTolerance = cfg.GetDouble((int)Loader.GeneralParams.FollowingErrorTolerance);
            GeneralParams.FollowingErrorTimeConstant = cfg.GetDouble((int)Loader.GeneralParams.FollowingErrorTimeConstant);
            GeneralParams.AlternateHomeFlagPosition = cfg.GetDouble((int)Loader.GeneralParams.AlternateHomeFlagPosition);
            ConfigureTrajectory(cfg);

            TrajectoryParams.MaxVelocity = cfg.GetDouble((int)Loader.TrajectoryParams.V);
            TrajectoryParams.MaxAcceleration = cfg.GetDouble((int)Loader.TrajectoryParams.A);

            TrajectoryHomeParams.MaxVelocity = cfg.GetDouble((int)Loader.TrajectoryHomeParams.VHome);
            TrajectoryHomeParams.MaxAcceleration = cfg.GetDouble((int)Loader.TrajectoryHomeParams.AHome);

            MoveParams.MoveCompletionTolerance = cfg.GetDouble((int)Loader.MoveParams.MoveCompletionTolerance);

            // Cleared first so a repeated Configure starts from an empty table instead of adding
            // the same keys again; afterwards only these six keys exist, and Position and
            // SetPosition reject any other.
            m_Positions.Clear();
            m_Positions.Add((int)Loader.Positions.EjectComplete, cfg.GetDouble((int)Loader.Positions.EjectComplete));
            m_Positions.Add((int)Loader.Positions.ReadyToEject, cfg.GetDouble((int)Loader.Positions.ReadyToEject));
            m_Positions.Add((int)Loader.Positions.ReadyToEjectSensorOffset, cfg.GetDouble((int)Loader.Positions.ReadyToEjectSensorOffset));
            m_Positions.Add((int)Loader.Positions.LoadComplete, cfg.GetDouble((int)Loader.Positions.LoadComplete));
            m_Positions.Add((int)Loader.Positions.Park, cfg.GetDouble((int)Loader.Positions.Park));
            m_Positions.Add((int)Loader.Positions.ReadyToLoad, cfg.GetDouble((int)Loader.Positions.ReadyToLoad));
            // CheckStateTransition refuses every mode change until this flag is set, so Configure
            // must come before Init, Home, Move, EndScan or ShutDown's Uninitialize.
            m_IsConfigured = true;
        }
        /// <summary>
        /// Writes back into cfg only the home flag position and the ready-to-eject sensor offset,
        /// the latter as currently held in the position table; other positions changed with
        /// SetPosition are not written.
        /// </summary>
        public void UpdateConfigParams(Config cfg)
        {
            cfg.SetDouble((int)Loader.GeneralParams.HomeFlagPosition, GeneralParams.HomeFlagPosition);
            cfg.SetDouble((int)Loader.Positions.ReadyToEjectSensorOffset, Position((int)Loader.Positions.ReadyToEjectSensorOffset));
        }
        /// <summary>
        /// Help Agilent.MicroArrayScanner.SubSysLib.LoaderClass.ConfigureTrajectory Method
        /// </summary>
        public override void ConfigureTrajectory(Config cfg)
        {
            TrajectoryParams.MaxVelocity = cfg.GetDouble((int)Loader.TrajectoryParams.V);
            TrajectoryParams.MaxAcceleration = cfg.GetDouble((int)Loader.TrajectoryParams.A);

            TrajectoryHomeParams.MaxVelocity = cfg.GetDouble((int)Loader.TrajectoryHomeParams.VHome);
            TrajectoryHomeParams.MaxAcceleration = cfg.GetDouble((int)Loader.TrajectoryHomeParams.AHome);
        }
        /// <summary>
        /// Help Agilent.MicroArrayScanner.SubSysLib.LoaderClass.Init Method
        /// </summary>
        public override void Init()
        {
            // The order matters: m_IsInitialized is set first so a later ShutDown will
            // uninitialize, then Uninitialize sets Mode to ModeUninitialized locally, which
            // SetGeneralParams requires before it sends anything. The remaining three sends have
            // no mode check.
            base.Init();
            m_IsInitialized = true;
            Uninitialize();
            SetGeneralParams();
            SetTrajectoryParams();
            SetTrajectoryHomeParams();
            SetMoveParams();
        }

        /// <summary>
        /// Puts the axis into ModeHold; CheckStateTransition throws if the last known mode is
        /// ModeUninitialized or ModeHome.
        /// </summary>
        public void EndScan()
        {
            Hold();
        }

        /// <summary>
        /// SetGeneralParams
        /// </summary>
        public override void SetGeneralParams()
        {
            CheckLock();
            // General parameters can only be sent while the axis is in ModeUninitialized; in any
            // other mode this throws before a command is built.
            if (Mode != Loader.Modes.ModeUninitialized)
            {
                throw new ScannerException(0x03020709);
            }
            Command cmd = new Command(0x030211);

            // Every value is cast to float, so the controller receives single-precision copies of
            // the double settings.
            cmd.AddParameter((int)Loader.GeneralParams.StepResolution, (float)(GeneralParams.StepResolution));
            cmd.AddParameter((int)Loader.GeneralParams.EncoderResolution, (float)(GeneralParams.EncoderResolution));
            cmd.AddParameter((int)Loader.GeneralParams.LowMotionLimit, (float)(GeneralParams.LowMotionLimit));
            cmd.AddParameter((int)Loader.GeneralParams.HighMotionLimit, (float)(GeneralParams.HighMotionLimit));
            cmd.AddParameter((int)Loader.GeneralParams.HomeFlagPosition, (float)(GeneralParams.HomeFlagPosition));
            cmd.AddParameter((int)Loader.GeneralParams.FollowingErrorTolerance, (float)(GeneralParams.FollowingErrorTolerance));
            cmd.AddParameter((int)Loader.GeneralParams.FollowingErrorTimeConstant, (float)(GeneralParams.FollowingErrorTimeConstant));
            cmd.AddParameter((int)Loader.GeneralParams.AlternateHomeFlagPosition, (float)(GeneralParams.AlternateHomeFlagPosition));

            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// SetTrajectoryParams
        /// </summary>
        public override void SetTrajectoryParams()
        {
            CheckLock();

            Command cmd = new Command(0x030208);
            cmd.AddParameter((int)Loader.TrajectoryParams.V, (float)(TrajectoryParams.MaxVelocity));
            cmd.AddParameter((int)Loader.TrajectoryParams.A, (float)(TrajectoryParams.MaxAcceleration));

            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Saves the current normal trajectory into m_tempV and m_tempA, then sends the new pair at
        /// once. Example: with MaxVelocity 0.05 saved, SetTempTrajectory(0.01, 0.02) sends 0.01,
        /// and RestoreTrajectoryParams later sends 0.05 again.
        /// </summary>
        public void SetTempTrajectory(double velocity, double acceleration)
        {
            m_tempV = TrajectoryParams.MaxVelocity;
            m_tempA = TrajectoryParams.MaxAcceleration;
            TrajectoryParams.MaxVelocity = velocity;
            TrajectoryParams.MaxAcceleration = acceleration;
            SetTrajectoryParams();
        }

        /// <summary>
        /// Same save-and-send pattern for the homing trajectory, using the same m_tempV and m_tempA
        /// pair as SetTempTrajectory.
        /// </summary>
        public void SetTempHomeTrajectory(double velocity, double acceleration)
        {
            m_tempV = TrajectoryHomeParams.MaxVelocity;
            m_tempA = TrajectoryHomeParams.MaxAcceleration;
            TrajectoryHomeParams.MaxVelocity = velocity;
            TrajectoryHomeParams.MaxAcceleration = acceleration;
            SetTrajectoryHomeParams();
        }

        /// <summary>
        /// Sends back whatever m_tempV and m_tempA hold, whichever setter saved them; before any
        /// temporary call both are 0.
        /// </summary>
        public void RestoreTrajectoryHomeParams()
        {
            TrajectoryHomeParams.MaxVelocity = m_tempV;
            TrajectoryHomeParams.MaxAcceleration = m_tempA;
            SetTrajectoryHomeParams();
        }

        /// <summary>
        /// Counterpart of SetTempTrajectory; like the home version it restores the last saved pair,
        /// whichever setter saved it.
        /// </summary>
        public void RestoreTrajectoryParams()
        {
            TrajectoryParams.MaxVelocity = m_tempV;
            TrajectoryParams.MaxAcceleration = m_tempA;
            SetTrajectoryParams();
        }

        /// <summary>
        /// SetTrajectoryHomeParams
        /// </summary>
        public override void SetTrajectoryHomeParams()
        {
            CheckLock();

            Command cmd = new Command(0x030209);
            cmd.AddParameter((int)Loader.TrajectoryHomeParams.AHome, (float)(TrajectoryHomeParams.MaxAcceleration));
            cmd.AddParameter((int)Loader.TrajectoryHomeParams.VHome, (float)(TrajectoryHomeParams.MaxVelocity));

            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// SetMoveParams
        /// </summary>
        public override void SetMoveParams()
        {
            CheckLock();

            // Sends the target position stored in MoveParams; Move(double) and MoveRelative set it
            // just before calling this so the following Move() runs to the new target.
            Command cmd = new Command(0x03020A);
            cmd.AddParameter((int)Loader.MoveParams.TargetPosition, (float)(MoveParams.TargetPosition));
            cmd.AddParameter((int)Loader.MoveParams.MoveCompletionTolerance, (float)(MoveParams.MoveCompletionTolerance));

            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// SetMoveToSensorParams
        /// </summary>
        public void SetMoveToSensorParams()
        {
            CheckLock();

            // Uses the same command number as SetMoveParams but carries the sensor code, direction
            // and wanted state in place of target and tolerance.
            Command cmd = new Command(0x03020A);
            cmd.AddParameter((int)Loader.MoveParams.SensorByteCode, (int)(MoveParams.SensorByteCode));
            cmd.AddParameter((int)Loader.MoveParams.SensorDirection, MoveParams.SensorDirection);
            cmd.AddParameter((int)Loader.MoveParams.SensorState, MoveParams.SensorState);

            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// CalibratePositions
        /// </summary>
        public override void CalibratePositions()
        {
        }

        /// <summary>
        /// MoveToSensorPosition
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="dir"></param>
        public void MoveToSensorPosition(Loader.LoaderSensors sensor, int dir, bool state)
        {
            CheckLock();
            MoveParams.SensorByteCode = (uint)(sensor);
            // Any positive dir maps to 1, while zero and negative values both map to 0; the wanted
            // state is sent as 1 for true and 0 for false.
            MoveParams.SensorDirection = (dir > 0) ? 1 : 0;
            MoveParams.SensorState = (state) ? 1 : 0;
            SetMoveToSensorParams();

            // ModeMoveToSensor has no entry condition in CheckStateTransition, so it is accepted
            // from any mode once configured; the call then blocks in WaitOnSensor until the chosen
            // sensor reads the wanted state.
            ChangeMode(Loader.Modes.ModeMoveToSensor);
            WaitOnSensor(sensor, state);
        }

        private void WaitOnSensor(Loader.LoaderSensors sensor, bool state)
        {
            // The timeout is the larger of twice the full travel at homing speed and the
            // configured loader move timeout. Example: limits 0 and 0.1 with VHome 0.02 give 2 ×
            // 0.1 / 0.02 = 10, and against a LoaderMove of 5 the loop gets 10.
            var timeOut = new HWTimeOut(Math.Max(2 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit) / TrajectoryHomeParams.MaxVelocity, m_ScannerTimeOut.LoaderMove), 0x03020702);
            bool loopSensor = true;
            // The loop only reads the sensor properties and checks the timer, without waiting on
            // m_StatusUpdEvt, so it ends only when GetStatusUpdate sets the sensor to the wanted
            // state or the timer throws. A sensor value outside the four cases leaves loopSensor
            // true, so only the timer ends such a call.
            while (loopSensor)
            {
                switch (sensor)
                {
                    case (Loader.LoaderSensors.InCassetteSensor):
                        loopSensor = (state != LoadSensorInCassette);
                        break;
                    case (Loader.LoaderSensors.LoadCompleteSensor):
                        loopSensor = (state != LoadSensorLoaded);
                        break;
                    case (Loader.LoaderSensors.LoaderParkSensor):
                        loopSensor = (state != LoadSensorPark);
                        break;
                    case (Loader.LoaderSensors.ReadyToEjectSensor):
                        loopSensor = (state != LoadSensorEject);
                        break;
                }
                timeOut.CheckTimeOut();
            }
        }

        /// <summary>
        /// LoaderClass Move
        /// </summary>
        protected override void Move()
        {
            CheckLock();
            // Rejects targets outside the configured limits before any mode change; the error
            // carries the target × 1000, so 0.25 against a high limit of 0.2 reports '250.00' mm.
            if (MoveParams.TargetPosition > GeneralParams.HighMotionLimit
                || MoveParams.TargetPosition < GeneralParams.LowMotionLimit)
            {
                throw new ScannerException(0x03020701, (MoveParams.TargetPosition * 1000));
            }
            // Unlike WaitOnSensor and MoveRelativeModeless, this takes the smaller of the
            // full-travel estimate and the configured LoaderMove timeout; with 10 and 5 the move
            // gets 5.
            var timeOut = new HWTimeOut(Math.Min(2 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit) / TrajectoryParams.MaxVelocity, m_ScannerTimeOut.LoaderMove), 0x03020702);
            Logger.Instance.Log(0x03020D01, (MoveParams.TargetPosition * 1000));
            // ModeMove is accepted only when the last known Mode is ModeHold; the loop below then
            // treats a return to ModeHold as the end of the move.
            ChangeMode(Loader.Modes.ModeMove);
            bool doorNotClosed = false;
            do
            {
                // When door checking is on and the door reads open, the axis is sent to ModeHold
                // once and the position is logged in mm; doorNotClosed keeps later passes from
                // repeating this.
                if (NeedCheckDoorPosition && !IsDoorSensorClosed && !doorNotClosed)
                {
                    Logger.Instance.Log(0x03020D06, (CurrentPosition * 1000));
                    ChangeMode(Loader.Modes.ModeHold);
                    doorNotClosed = true;
                }
                // Each pass waits at most 200 for a status update, then checks the timer; any mode
                // other than ModeMove or ModeHold means the controller left the move by itself and
                // is thrown as an error.
                m_StatusUpdEvt.WaitOne(200);
                timeOut.CheckTimeOut();
                if ((Mode != Loader.Modes.ModeMove) && (Mode != Loader.Modes.ModeHold))
                {
                    throw new ScannerException(0x03020703, Mode);
                }
            } while (Mode != Loader.Modes.ModeHold);
            Logger.Instance.Log(0x03020D02);
            // A move stopped by the open door still throws after the end log, with the stop
            // position in mm, so callers cannot mistake it for reaching the target.
            if (doorNotClosed)
            {
                throw new ScannerException(0x0302070B, string.Format("moving at position '{0:F2}' mm", (CurrentPosition * 1000)));
            }
        }

        /// <summary>
        /// LoaderClass Move
        /// </summary>
        /// <param name="targetPosition">double</param>
        public override void Move(double targetPosition)
        {
            // Stores and sends the target, then blocks in Move(), which applies the limit check,
            // timeout and door handling.
            CheckLock();
            MoveParams.TargetPosition = targetPosition;
            SetMoveParams();
            Move();
        }

        public void MoveRelativeModeless(double distance)
        {
            CheckLock();
            // The target is relative to the last CurrentPosition from GetStatusUpdate: at 0.030
            // with distance 0.005 it becomes 0.035.
            MoveParams.TargetPosition = CurrentPosition + distance;
            SetMoveParams();

            // Sends ModeOpenLoop directly through m_CmdManager, without CheckStateTransition or
            // the mode log, before ChangeMode requests ModeMove.
            var cmd = new Command(0x030201);
            cmd.AddParameter((int)Loader.Mode.Mode, (int)Lxc.AutoLoader.Loader.Modes.ModeOpenLoop);
            m_CmdManager.Send(cmd);
            // wait for move end
            var timeOut = new HWTimeOut(Math.Max(2 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit) / TrajectoryParams.MaxVelocity, m_ScannerTimeOut.LoaderMove), 0x03020702);
            ChangeMode(Loader.Modes.ModeMove);
            // Finishes when the reported position is within 0.0002 of the target, 0.2 mm at the
            // ×1000 scale, rather than on a mode report; there is no door or mode check here, and
            // the axis is left in ModeUninitialized at the end.
            while (Math.Abs(MoveParams.TargetPosition - CurrentPosition) > 0.0002)
            {
                m_StatusUpdEvt.WaitOne(200);
                timeOut.CheckTimeOut();
            }
            ChangeMode(Loader.Modes.ModeUninitialized);
        }

        /// <summary>
        /// LoaderClass MoveRelative
        /// </summary>
        /// <param name="distance">double</param>
        public override void MoveRelative(double distance)
        {
            // Same as Move(double) with the target taken as CurrentPosition + distance, so the
            // limit check in Move() applies to the resulting absolute position.
            CheckLock();
            MoveParams.TargetPosition = CurrentPosition + distance;
            SetMoveParams();
            Move();
        }

        /// <summary>
        /// Help Agilent.MicroArrayScanner.SubSysLib.LoaderClass.Home Method
        /// </summary>
        public override void Home()
        {
            CheckLock();

            // Homing uses the DoorHome timeout from m_ScannerTimeOut, not a travel-based estimate.
            var timeOut = new HWTimeOut(m_ScannerTimeOut.DoorHome, 0x03020702);

            Logger.Instance.Log(0x03020D04);

            // ModeHome is accepted from ModeUninitialized, ModeOpenLoop or ModeHold; the loop ends
            // when the controller reports ModeOpenLoop.
            ChangeMode(Loader.Modes.ModeHome);
            bool doorNotClosed = false;
            do
            {
                // On an open door the axis is sent to ModeUninitialized once and polled every 200;
                // with the door closed or checking off, each pass waits up to 1000 for a status
                // update.
                if(NeedCheckDoorPosition && !IsDoorSensorClosed)
                {
                    if (!doorNotClosed)
                    {
                        Logger.Instance.Log(0x03020D07);
                        ChangeMode(Loader.Modes.ModeUninitialized);
                        doorNotClosed = true;
                    }
                    m_StatusUpdEvt.WaitOne(200);
                }
                else
                {
                    m_StatusUpdEvt.WaitOne(1000);
                }
                timeOut.CheckTimeOut();
                // Leaving ModeHome for anything but ModeOpenLoop is an error, except the
                // ModeUninitialized this method requested for the door, which breaks out of the
                // loop. ChangeMode sets Mode to ModeUninitialized locally, so that break happens
                // on the next check unless a status update has replaced Mode in between.
                if ((Mode != Loader.Modes.ModeHome) && (Mode != Loader.Modes.ModeOpenLoop))
                {
                    if (doorNotClosed && Mode == Loader.Modes.ModeUninitialized)
                    {
                        break;
                    }
                    else 
                    {
                        throw new ScannerException(0x03020705, Mode);
                    }
                }
            } while (Mode != Loader.Modes.ModeOpenLoop);
            Logger.Instance.Log(0x03020D05);
            // Homing interrupted by the door ends in an exception after the end log.
            if (doorNotClosed)
            {
                throw new ScannerException(0x0302070B, "homing");
            }
        }

        /// <summary>
        /// Help Agilent.MicroArrayScanner.SubSysLib.LoaderClass.Uninitialize Method
        /// </summary>
        public override void Uninitialize()
        {
            // Once configured, CheckStateTransition accepts this from any mode, and Mode becomes
            // ModeUninitialized before the command is sent.
            CheckLock();
            ChangeMode(Loader.Modes.ModeUninitialized);
        }

        /// <summary>
        /// Help Agilent.MicroArrayScanner.SubSysLib.LoaderClass.Hold Method
        /// </summary>
        public override void Hold()
        {
            CheckLock();
            ChangeMode(Loader.Modes.ModeHold);
        }

        /// <summary>
        /// Help Agilent.MicroArrayScanner.SubSysLib.LoaderClass.OpenLoop Method
        /// </summary>
        public override void OpenLoop()
        {
            // Accepted only when the last known mode is ModeHold or ModeOpenLoop.
            CheckLock();
            ChangeMode(Loader.Modes.ModeOpenLoop);
        }

        /// <summary>
        /// LoaderClass Position
        /// </summary>
        /// <param name="byteCode">int</param>
        public override double Position(int byteCode)
        {
            // Only byte codes added by Configure are present, so any other code, or any code
            // before Configure has run, throws with its lexicon name.
            if (!m_Positions.ContainsKey(byteCode))
            {
                throw new ScannerException(0x0302070A, m_Lex[byteCode].FQName);
            }
            return m_Positions[byteCode];
        }

        /// <summary>
        /// LoaderClass SetPosition
        /// </summary>
        /// <param name="byteCode">int</param>
        /// <param name="position">double</param>
        public override void SetPosition(int byteCode, double position)
        {
            // Only overwrites an existing entry; a position cannot be added here.
            if (!m_Positions.ContainsKey(byteCode))
            {
                throw new ScannerException(0x0302070A, m_Lex[byteCode].FQName);
            }
            m_Positions[byteCode] = position;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// GetStatusUpdate
        /// </summary>
        protected override void GetStatusUpdate()
        {
            // Runs the base update first, then reads m_MyStatus to set mode, positions, following
            // error and DSP error through the locked setters.
            base.GetStatusUpdate();
            Mode = (Loader.Modes)m_MyStatus.GetIntValue((int)Loader.Mode.Mode);
            CurrentPosition = m_MyStatus.GetFloatValue((int)Loader.MoveParams.CurrentPosition);
            EncoderPosition = m_MyStatus.GetFloatValue((int)Loader.MoveParams.EncoderPosition);
            MaxFollowingError = m_MyStatus.GetFloatValue((int)Loader.Monitors.MaxFollowingError);
            DSPExecError = (Loader.DSPExecErrorCodes)m_MyStatus.GetIntValue((int)Loader.DSPExecErrors.LastErrorCode);

            // All four load sensors are read from the single word stored under ReadyToEjectSensor,
            // each at the HighBitPos its own lexicon entry gives; the door sensor is then read
            // from its own word the same way.
            int bitPos = m_Lex[(int)Loader.LoaderSensors.ReadyToEjectSensor].Attr.HighBitPos;
            uint byteval = m_MyStatus.GetUInt32Value((int)Loader.LoaderSensors.ReadyToEjectSensor);
            LoadSensorEject = Status.GetBit(byteval, bitPos);
            bitPos = m_Lex[(int)Loader.LoaderSensors.LoadCompleteSensor].Attr.HighBitPos;
            LoadSensorLoaded = Status.GetBit(byteval, bitPos);
            bitPos = m_Lex[(int)Loader.LoaderSensors.LoaderParkSensor].Attr.HighBitPos;
            LoadSensorPark = Status.GetBit(byteval, bitPos);
            bitPos = m_Lex[(int)Loader.LoaderSensors.InCassetteSensor].Attr.HighBitPos;
            LoadSensorInCassette = Status.GetBit(byteval, bitPos);

            byteval = m_MyStatus.GetUInt32Value((int)Loader.StageDoorSensors.DoorClosedSensor);
            bitPos = m_Lex[(int)Loader.StageDoorSensors.DoorClosedSensor].Attr.HighBitPos;
            IsDoorSensorClosed = Status.GetBit(byteval, bitPos);
        }

        /// <summary>
        /// CheckStateTransition
        /// </summary>
        /// <param name="newMode">scanner mode</param>
        private void CheckStateTransition(Loader.Modes newMode)
        {
            bool valid = true;
            if (!m_IsConfigured)
            {
                throw new ScannerException(0x03020708);
            }

            // Allowed sources: ModeUninitialized from any mode, and Mode is set to it at once;
            // ModeOpenLoop from Hold or OpenLoop; ModeHold from any mode but Uninitialized or
            // Home; ModeHome from Uninitialized, OpenLoop or Hold; ModeMove only from Hold;
            // ModeMoveToSensor and any other value are not checked.
            switch (newMode)
            {
                case (Loader.Modes.ModeUninitialized):
                    Mode = Loader.Modes.ModeUninitialized;
                    break;
                case (Loader.Modes.ModeOpenLoop):
                    if ((Mode != Loader.Modes.ModeHold) && (Mode != Loader.Modes.ModeOpenLoop))
                    {
                        valid = false;
                    }
                    break;
                case (Loader.Modes.ModeHold):
                    if ((Mode == Loader.Modes.ModeUninitialized) || (Mode == Loader.Modes.ModeHome))
                    {
                        valid = false;
                    }
                    break;
                case (Loader.Modes.ModeHome):
                    if ((Mode != Loader.Modes.ModeUninitialized) && (Mode != Loader.Modes.ModeOpenLoop) && (Mode != Loader.Modes.ModeHold))
                    {
                        valid = false;
                    }
                    break;
                case (Loader.Modes.ModeMove):
                    if ((Mode != Loader.Modes.ModeHold))
                    {
                        valid = false;
                    }
                    break;

                case (Loader.Modes.ModeMoveToSensor):
                    break;
                default:
                    break;
            }
            if (!valid)
            {
                // The error names both the current and the requested mode, for example a request
                // for ModeMove while in ModeHome.
                throw new ScannerException(0x03020707, Mode, newMode);
            }
        }

        /// <summary>
        /// ChangeMode
        /// </summary>
        /// <param name="newMode">Loader mode</param>
        private void ChangeMode(Loader.Modes newMode)
        {
            // Each request is checked against the last known Mode, logged by its lexicon parameter
            // name, then sent; a rejected transition throws before anything is sent.
            CheckStateTransition(newMode);
            Logger.Instance.Log(0x03020D03, m_Lex[((int)newMode)].ParamName);
            Command cmd = new Command(0x030201);

            cmd.AddParameter((int)Loader.Mode.Mode, ((int)(newMode)));

            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// CheckScanTrajectory
        /// </summary>
        private void CheckScanTrajectory()
        {
        }
        #endregion

        #region ToString
        /// <summary>
        /// Output lines are comma-separated section, name and value, with one Positions line per
        /// configured position; TrimEnd drops the final line break.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder( );
            sb.AppendLine(Utils.Prepend("TrajectoryParams", TrajectoryParams.ToString()));
            sb.AppendLine(Utils.Prepend("TrajectoryHomeParams", TrajectoryHomeParams.ToString()));
            sb.AppendLine(Utils.Prepend("GeneralParams", GeneralParams.ToString()));
            sb.AppendLine(Utils.Prepend("MoveParams", MoveParams.ToString()));
            foreach (int bytecode in m_Positions.Keys)
            {
                sb.AppendLine(string.Format("Positions,{0},{1}", m_Lex[bytecode].ParamName, m_Positions[bytecode]));
            }
            sb.AppendLine("Status,Mode," + Mode.ToString());
            sb.AppendLine("Status,CurrentPosition," + CurrentPosition.ToString());
            sb.AppendLine("Status,LowMotionLimit," + LowMotionLimit.ToString());
            sb.AppendLine("Status,HighMotionLimit," + HighMotionLimit.ToString());
            sb.AppendLine("Status,MaxFollowingError," + MaxFollowingError.ToString());
            sb.AppendLine("Status,DSPExecError," + DSPExecError.ToString());

            return sb.ToString( ).TrimEnd( );
        }
        #endregion

        #region LogMsgs
        /// <summary>
        /// Registers the text for the log and error codes this class uses. The F2 values these
        /// messages receive are already multiplied by 1000 to give millimetres, and 0x0302070B
        /// takes a phrase, either "homing" or the moving-position text built in Move.
        /// </summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            LogMsg.LogScope lvlScope = LogMsg.LogScope.Subsystem;
            LogMsg.LogLevel lvlDebug = LogMsg.LogLevel.Debug;

            Msgs.Add(new LogMsg(lvlDebug, lvlScope, 0x03020D01, "Begin loader move to target position '{0:F2}' mm."));
            Msgs.Add(new LogMsg(lvlDebug, lvlScope, 0x03020D02, "End loader move."));
            Msgs.Add(new LogMsg(lvlDebug, lvlScope, 0x03020D03, "Placing loader into mode '{0}'."));
            Msgs.Add(new LogMsg(lvlDebug, lvlScope, 0x03020D04, "Begin loader home."));
            Msgs.Add(new LogMsg(lvlDebug, lvlScope, 0x03020D05, "End loader home."));
            Msgs.Add(new LogMsg(lvlDebug, lvlScope, 0x03020D06, "Detected the door is not at closed position. Loader will try to stop the moving around position '{0:F2}' mm."));
            Msgs.Add(new LogMsg(lvlDebug, lvlScope, 0x03020D07, "Detected the door is not at closed position during Loader homing."));
            LogMsg.LogLevel lvlErr = LogMsg.LogLevel.Error;

            Msgs.Add(new LogMsg(lvlErr, lvlScope, 0x03020701, "Loader move failed: Target position '{0:F2}' mm is outside motion limits"));
            Msgs.Add(new LogMsg(lvlErr, lvlScope, 0x03020702, "Loader move failed: Method timed out."));
            Msgs.Add(new LogMsg(lvlErr, lvlScope, 0x03020704, "Loader home failed: Method timed out."));
            Msgs.Add(new LogMsg(lvlErr, lvlScope, 0x03020703, "Loader move failed: Illegal change to mode {0}."));
            Msgs.Add(new LogMsg(lvlErr, lvlScope, 0x03020705, "Loader home failed: Illegal change to mode {0}."));
            Msgs.Add(new LogMsg(lvlErr, lvlScope, 0x03020708, "Loader mode change failed: Stage is not configured."));
            Msgs.Add(new LogMsg(lvlErr, lvlScope, 0x03020707, "Loader mode change failed: Illegal transition requested from '{0}' to '{1}'."));
            Msgs.Add(new LogMsg(lvlErr, lvlScope, 0x03020709, "Set general params failed: Mode != ModeUnitialized."));
            Msgs.Add(new LogMsg(lvlErr, lvlScope, 0x0302070A, "Get loader position failed: Position '{0}' was not loaded from the configuration file."));
            Msgs.Add(new LogMsg(lvlErr, lvlScope, 0x0302070B, "Detected the door is not at closed position.  Loader stopped {0}."));
        }
        #endregion

    }
    #endregion

}
