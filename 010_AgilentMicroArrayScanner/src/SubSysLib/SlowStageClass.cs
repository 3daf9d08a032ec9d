using System;
using System.Text;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using SlowStage = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage;


namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// The slow stage (aka transport stage) subsystem class.
    /// </summary>
    public sealed class SlowStageClass : MotionStage
    {
        private const int SS_SLOWLOADERCLEARPARAM = 33690953;

        private double m_CurrentPosition;
        private double m_MotorPosition;
        private double m_TargetPosition;
        private double m_MaxFollowingError;
        private uint m_MotionSystemFlags;
        private bool m_BelowReferenceFlag;
        private bool m_AboveLowMotionLimit;
        private bool m_BelowHighMotionLimit;
        private bool m_SlowStageEncoderError;
        private bool m_SlowStageSensorAtLoad;
        private bool m_SlowStageSensorSlidePosition;
        private SlowStage.Modes m_Mode;
        private SlowStage.SubStates m_SubState;
        private SSScanParamsClass m_ScanParams = new SSScanParamsClass();
        private SlowStage.DSPExecErrorCodes m_DSPExecError = SlowStage.DSPExecErrorCodes.NoError;

        /// <summary>
        /// Scan parameters for the slow stage.  Values are sent to the subsystem at the start of each scan.
        /// </summary>
        public SSScanParamsClass ScanParams
        {
            get { return m_ScanParams; } 
        }

        /// <summary>
        /// The low motion soft limit for the subsystem in meters.
        /// </summary>
        public double LowMotionLimit
        {
            get { return GeneralParams.LowMotionLimit; }
            private set { GeneralParams.LowMotionLimit = value; }
        }

        /// <summary>
        /// The high motion soft limit for the subsystem in meters.
        /// </summary>
        public double HighMotionLimit
        {
            get { return GeneralParams.HighMotionLimit; }
            private set { GeneralParams.HighMotionLimit = value; }
        }

        /// <summary>
        /// Position of the subsystem determined by optical encoder (if available) or step counter.
        /// </summary>
        public double CurrentPosition
        {
            get { lock (m_StatusLock) { return m_CurrentPosition; } }
            private set { lock (m_StatusLock) { m_CurrentPosition = value; } }
        }

        /// <summary>
        /// Position of the subsystem determined by step counter.
        /// </summary>
        public double MotorPosition
        {
            get { lock (m_StatusLock) { return m_MotorPosition; } 
            } 
            private set { lock (m_StatusLock) { m_MotorPosition = value; } 
            }
        }

        /// <summary>
        /// The current commanded position of the motor.
        /// </summary>
        public double TargetPosition
        {
            get { lock (m_StatusLock) { return m_TargetPosition; } }
            private set { lock (m_StatusLock) { m_TargetPosition = value; } }
        }

        /// <summary>
        /// The current maximum error in following the ramp trajectory for the duration of the move.
        /// </summary>
        public double MaxFollowingError
        {
            get { lock (m_StatusLock) { return m_MaxFollowingError; } }
            private set { lock (m_StatusLock) { m_MaxFollowingError = value; } }
        }

        /// <summary>
        /// Set of flags which determine status bits 
        /// </summary>
        public uint MotionSystemFlags
        {
            get { lock (m_StatusLock) { return m_MotionSystemFlags; } }
            private set { lock (m_StatusLock) { m_MotionSystemFlags = value; } }
        }

        /// <summary>
        /// Flag that determines if the current position is below the reference mark
        /// </summary>
        public bool BelowReferenceFlag
        {
            get { lock (m_StatusLock) { return m_BelowReferenceFlag; } }
            private set { lock (m_StatusLock) { m_BelowReferenceFlag = value; } }
        }

        /// <summary>
        /// Flag that determines if the motor is above the low motion limit.
        /// </summary>
        public bool AboveLowMotionLimit
        {
            get { lock (m_StatusLock) { return m_AboveLowMotionLimit; } }
            private set { lock (m_StatusLock) { m_AboveLowMotionLimit = value; } }
        }

        /// <summary>
        /// Flag that determines if the motor is below the high motion limit
        /// </summary>
        public bool BelowHighMotionLimit
        {
            get { lock (m_StatusLock) { return m_BelowHighMotionLimit; } }
            private set { lock (m_StatusLock) { m_BelowHighMotionLimit = value; } }
        }

        /// <summary>
        /// The DSP detected an encoder problem
        /// </summary>
        public bool SlowStageEncoderError
        {
            get { lock (m_StatusLock) { return m_SlowStageEncoderError; } }
            private set { lock (m_StatusLock) { m_SlowStageEncoderError = value; } }
        }

        /// <summary>
        /// Read the current state of the load position sensor.
        /// </summary>
        public bool SlowStageSensorAtLoad
        {
            get { lock (m_StatusLock) { return m_SlowStageSensorAtLoad; } }
            private set { lock (m_StatusLock) { m_SlowStageSensorAtLoad = value; } }
        }

        /// <summary>
        /// Read the current state of the home position sensor.
        /// </summary>
        public bool SlowStageSensorSlidePosition
        {
            get { lock (m_StatusLock) { return m_SlowStageSensorSlidePosition; } }
            private set { lock (m_StatusLock) { m_SlowStageSensorSlidePosition = value; } }
        }
            
        /// <summary>
        /// The slow stage mode.
        /// </summary>
        public SlowStage.Modes Mode
        {
            get { lock (m_StatusLock) { return m_Mode; } }
            private set { lock (m_StatusLock) { m_Mode = value; } }
        }

        /// <summary>
        /// The current state of the slow stage motion control algorithm
        /// </summary>
        public SlowStage.SubStates SubState
        {
            get { lock (m_StatusLock) { return m_SubState; } }
            private set { lock (m_StatusLock) { m_SubState = value; } }
        }

        /// <summary>
        /// The current slow stage error code.
        /// </summary>
        public SlowStage.DSPExecErrorCodes DSPExecError
        {
            get { lock (m_StatusLock) { return m_DSPExecError; } }
            private set { lock (m_StatusLock) { m_DSPExecError = value; } }
        }

        /// <summary>
        /// Initialize the slow stage.
        /// </summary>
        public override void  Init()
        {
 	 	    // m_IsInitialized is set before Uninitialize so that a later ShutDown will put the
 	 	    // stage back into Uninitialized.
 	 	    base.Init();
            m_IsInitialized = true;

            // SetGeneralParams throws unless Mode is Uninitialized, so this mode change has to
            // come first. Mode is only refreshed by a status update; the one that acknowledges the
            // mode command has already been applied when Uninitialize returns.
            Uninitialize();

            SetGeneralParams();
            SetTrajectoryParams();
            SetTrajectoryHomeParams();
            SetMoveParams();
        }

        /// <summary>
        /// Shutdown the subsystem
        /// </summary>
        public override void ShutDown()
        {
 	        base.ShutDown();
        
            // Uninitialize is skipped when Init never ran, since that mode change needs the stage
            // to be configured.
            if (m_IsInitialized)
                Uninitialize();

            m_IsInitialized = false;
        }

        /// <summary>
        /// Configures the slow stage subsystem parameters with the contents of the configuration file.
        /// </summary>
        /// <param name="cfg">Configuration object containing the slow stage subsystem parameters.</param>
        public override void  Configure(Config cfg)
        {
            // Every key must be present in the configuration; m_IsConfigured is only set at the
            // end, so a failing read leaves the stage unable to change mode.
            GeneralParams.StepResolution = cfg.GetDouble((int)SlowStage.GeneralParams.StepResolution);
            GeneralParams.EncoderResolution = cfg.GetDouble((int)SlowStage.GeneralParams.EncoderResolution);
            GeneralParams.LowMotionLimit = cfg.GetDouble((int)SlowStage.GeneralParams.LowMotionLimit);
            GeneralParams.HighMotionLimit = cfg.GetDouble((int)SlowStage.GeneralParams.HighMotionLimit);
            GeneralParams.HomeFlagPosition = cfg.GetDouble((int)SlowStage.GeneralParams.HomeFlagPosition);
            GeneralParams.FollowingErrorTolerance = cfg.GetDouble((int)SlowStage.GeneralParams.FollowingErrorTolerance);
            GeneralParams.FollowingErrorTimeConstant = cfg.GetDouble((int)SlowStage.GeneralParams.FollowingErrorTimeConstant);
            GeneralParams.LoaderClear = cfg.GetDouble((int)SlowStage.Positions.CassetteClear);
            ScanParams.ScanBaseVelocity = cfg.GetDouble((int)SlowStage.ScanModeParams.ScanBaseVelocity);
            ConfigureTrajectoryParams(cfg);
            ConfigureTrajectoryHomeParams(cfg);
            MoveParams.MoveCompletionTolerance = cfg.GetDouble((int)SlowStage.MoveParams.MoveCompletionTolerance);
            
            // Load the transport position values.
            m_Positions.Clear();
            m_Positions.Add((int)SlowStage.Positions.CassetteLoad, cfg.GetDouble((int)SlowStage.Positions.CassetteLoad));
            m_Positions.Add((int)SlowStage.Positions.CassetteClear, cfg.GetDouble((int)SlowStage.Positions.CassetteClear));
            m_Positions.Add((int)SlowStage.Positions.Datum, cfg.GetDouble((int)SlowStage.Positions.Datum));
            m_Positions.Add((int)SlowStage.Positions.FOVCenter, cfg.GetDouble((int)SlowStage.Positions.FOVCenter));

            // CheckStateTransition refuses every mode change until this flag is set.
            m_IsConfigured = true;
        }

        /// <summary>
        /// Configres the trajectory params.
        /// </summary>
        /// <param name="cfg">The configuration file</param>
        public override void  ConfigureTrajectoryParams(Config cfg)
        {
            TrajectoryParams.MaxVelocity = cfg.GetDouble((int)SlowStage.TrajectoryParams.V);
            TrajectoryParams.MaxAcceleration = cfg.GetDouble((int)SlowStage.TrajectoryParams.A);
        }

        /// <summary>
        /// Configres the trajectory home params.
        /// </summary>
        /// <param name="cfg">The configuration file</param>
        public override void  ConfigureTrajectoryHomeParams(Config cfg)
        {
            TrajectoryHomeParams.MaxVelocity = cfg.GetDouble((int)SlowStage.TrajectoryHomeParams.VHome);
            TrajectoryHomeParams.MaxAcceleration = cfg.GetDouble((int)SlowStage.TrajectoryHomeParams.AHome);
        }

        /// <summary>
        /// Sends the goneral params to the subsystem in a command.
        /// </summary>
        public override void  SetGeneralParams()
        {
            CheckLock();
            // The instrument accepts general params only while uninitialized; in any other mode
            // this throws before anything is sent.
            if (Mode != SlowStage.Modes.ModeUninitialized)
                throw new ScannerException((int)SlowStage.Errs.GeneralParamsSetWhenInitialized, new object[] { });


            Command cmd = new Command((int)SlowStage.PC.PCGeneralParams);
            cmd.AddParameter((int)SlowStage.GeneralParams.StepResolution, (float)GeneralParams.StepResolution);
            cmd.AddParameter((int)SlowStage.GeneralParams.EncoderResolution, (float)GeneralParams.EncoderResolution);
            cmd.AddParameter((int)SlowStage.GeneralParams.LowMotionLimit, (float)GeneralParams.LowMotionLimit);
            cmd.AddParameter((int)SlowStage.GeneralParams.HighMotionLimit, (float)GeneralParams.HighMotionLimit);
            cmd.AddParameter((int)SlowStage.GeneralParams.HomeFlagPosition, (float)GeneralParams.HomeFlagPosition);
            cmd.AddParameter((int)SlowStage.GeneralParams.FollowingErrorTolerance, (float)GeneralParams.FollowingErrorTolerance);
            cmd.AddParameter((int)SlowStage.GeneralParams.FollowingErrorTimeConstant, (float)GeneralParams.FollowingErrorTimeConstant);
            // The loader clear value goes out under a local parameter id instead of a lexicon id.
            cmd.AddParameter(SS_SLOWLOADERCLEARPARAM, (float)GeneralParams.LoaderClear);

            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Not supported by slow stage.
        /// </summary>
        public override void SetPIDParams()
        {
        }

        /// <summary>
        /// Not supported by slow stage.
        /// </summary>
        public override void SetPIDHomeParams()
        {
        }

        /// <summary>
        /// Sends the trajectory params to the subsystem in a command.
        /// </summary>
        public override void  SetTrajectoryParams()
        {
            CheckLock();
            Command cmd = new Command((int)SlowStage.PC.PCTrajectoryParams);
            cmd.AddParameter((int)SlowStage.TrajectoryParams.V, (float)TrajectoryParams.MaxVelocity);
            cmd.AddParameter((int)SlowStage.TrajectoryParams.A, (float)TrajectoryParams.MaxAcceleration);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Sends the trajectory home params to the subsystem in a command.
        /// </summary>
        public override void  SetTrajectoryHomeParams()
        {
            CheckLock();
            Command cmd = new Command((int)SlowStage.PC.PCTrajectoryHomeParams);
            cmd.AddParameter((int)SlowStage.TrajectoryHomeParams.AHome, (float)TrajectoryHomeParams.MaxAcceleration);
            cmd.AddParameter((int)SlowStage.TrajectoryHomeParams.VHome, (float)TrajectoryHomeParams.MaxVelocity);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Sends the move params to the subsystem in a command.
        /// </summary>
        public override void  SetMoveParams()
        {
            CheckLock();
            Command cmd = new Command((int)SlowStage.PC.PCMoveParams);
            cmd.AddParameter((int)SlowStage.MoveParams.TargetPosition, (float)MoveParams.TargetPosition);
            cmd.AddParameter((int)SlowStage.MoveParams.MoveCompletionTolerance, (float)MoveParams.MoveCompletionTolerance);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Sets the ScanParams.ScanBaseVelocity and other scan params.
        /// Checks if the ScanVelocity is in limits.
        /// Checks the increment direction.
        /// </summary>
        /// <param name="slotInfo">Contains the ScanProtocol.ScanVelocityRatio value.</param>
        public override void  SetScanParams(SlotClass slotInfo)
        {
            slotInfo.ScanProtocol.IncrementDirection = 1;
            ScanParams.NumScanLines = slotInfo.ScanProtocol.NumScanLines;
            ScanParams.IncrementDistance = slotInfo.ScanProtocol.IncrementDistance;
            ScanParams.LowScanRegionEdge = slotInfo.ScanProtocol.LowScanRegionEdgeX;

            // The increment direction flips to -1 when the stage sits farther from the low scan
            // edge than half the scan width, except for FLSH scans. Example: 1000 lines at a pixel
            // size of 5e-6 m give a half width of 0.0025 m, so a stage 3 mm from the edge
            // reverses.
            if (Math.Abs(ScanParams.LowScanRegionEdge - m_CurrentPosition) > (slotInfo.ScanProtocol.NumScanLines * slotInfo.ScanProtocol.PixelSizeX / 2.0) && slotInfo.CurScanType != ScanType.SCANTYPE_DEPTHSCAN)
            {
                slotInfo.ScanProtocol.IncrementDirection = -1;
                
                // These reread the same protocol values as before the check, so after the flip
                // they hold whatever the protocol now returns for the new direction.
                ScanParams.IncrementDistance = slotInfo.ScanProtocol.IncrementDistance;
                ScanParams.LowScanRegionEdge = slotInfo.ScanProtocol.LowScanRegionEdgeX;
            }
            // Scan velocity is the configured base velocity scaled by the protocol ratio; e.g.
            // 0.01 m/s * 0.5 = 0.005 m/s.
            ScanParams.ScanVelocity = ScanParams.ScanBaseVelocity * slotInfo.ScanProtocol.ScanVelocityRatio;
            // Sends the computed params to the instrument right away, before any scan begins.
            SetScanParams();
        }

        /// <summary>
        /// Sends the scan params to the subsystem in a command.
        /// </summary>
        public override void  SetScanParams()
        {
            CheckLock();
            Command cmd = new Command((int)SlowStage.PC.PCScanParams);
            cmd.AddParameter((int)SlowStage.ScanModeParams.IncrementDistance, (float)ScanParams.IncrementDistance);
            cmd.AddParameter((int)SlowStage.ScanModeParams.ScanVelocity, (float)ScanParams.ScanVelocity);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Sends the sensor move params to the subsystem in a command.
        /// </summary>
        public void SetMoveToSensorParams()
        {
            CheckLock();
            Command cmd = new Command((int)SlowStage.PC.PCMoveParams);
            cmd.AddParameter((int)SlowStage.MoveParams.SensorByteCode, (int)MoveParams.SensorByteCode);
            cmd.AddParameter((int)SlowStage.MoveParams.SensorDirection, MoveParams.SensorDirection);
            cmd.AddParameter((int)SlowStage.MoveParams.SensorState, MoveParams.SensorState);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Move the slow stage to a sensor position.
        /// </summary>
        /// <param name="sensor">The sensor to move to.</param>
        /// <param name="dir">The expected direction of travel when moving to the sensor.</param>
        /// <param name="state">The sensor state to move to.</param>
        public void MoveToSensorPosition(SlowStage.SlowStageSensors sensor, int dir, bool state)
        {
            CheckLock();
            MoveParams.SensorByteCode = (uint)sensor;
            // Any positive dir is sent as 1; zero and negative are both sent as 0. The sensor
            // state is sent as 1 or 0 in the same way.
            MoveParams.SensorDirection = (dir > 0) ? 1 : 0;
            MoveParams.SensorState = (state) ? 1 : 0;
            SetMoveToSensorParams();

            // MoveToSensor is accepted from any configured mode by CheckStateTransition.
            ChangeMode(SlowStage.Modes.ModeMoveToSensor);
            WaitOnSensor(sensor, state);
        }

        /// <summary>
        /// Wait for the slow stage to reach a sensor position.
        /// </summary>
        private void WaitOnSensor(SlowStage.SlowStageSensors sensor, bool state)
        {
            // The timeout is at least the time to cross the full travel range twice at the homing
            // velocity, and never shorter than the configured loader-move timeout. Example: limits
            // 0.000 to 0.060 m at 0.02 m/s give 2 * 0.060 / 0.02 = 6 s, so a 10 s loader timeout
            // would be used instead.
            HWTimeOut to = new HWTimeOut(Math.Max(2 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit) / TrajectoryHomeParams.MaxVelocity, m_ScannerTimeOut.LoaderMove), (int)SlowStage.Errs.MoveMethodTimedOut);
            
            bool retVal = true;

            // Only the loader and slide sensors are checked here; for any other sensor retVal
            // stays true and the loop ends only when the timeout throws.
            while (retVal)
            {
                if (sensor == SlowStage.SlowStageSensors.SSSensorAtLoad)
                {
                    retVal = (state != SlowStageSensorAtLoad);
                }
                else if (sensor == SlowStage.SlowStageSensors.SSSensorSlideLocation)
                {
                    retVal = (state != SlowStageSensorSlidePosition);
                }
                // The loop does not wait on the status event, so it polls SlowStageSensorAtLoad as
                // fast as it can until the state matches or the timeout fires.
                to.CheckTimeOut();
            }
        }

        /// <summary>
        /// Let the slow stage follow the loader.
        /// </summary>
        public void FollowLoader()
        {
            ChangeMode(SlowStage.Modes.ModeFollowLoader);
        }

        /// <summary>
        /// Moves the subsystem with the current MoveParams.
        /// </summary>
        public override void Move()
        {
            CheckLock();
            // The target is checked against the soft limits before any timeout or mode change, so
            // an out-of-range target never puts the stage into Move. The value is logged in
            // millimetres.
            if (MoveParams.TargetPosition > GeneralParams.HighMotionLimit || MoveParams.TargetPosition < GeneralParams.LowMotionLimit)
                throw new ScannerException((int)SlowStage.Errs.TargetPositionOutsideLimits, new object[] { MoveParams.TargetPosition * 1000 });

            // Same rule as the sensor wait, but scaled by the normal trajectory velocity and
            // floored at the configured slow stage move timeout.
            HWTimeOut to = new HWTimeOut(Math.Max(2 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit) / TrajectoryParams.MaxVelocity, m_ScannerTimeOut.SSMove), (int)SlowStage.Errs.MoveMethodTimedOut);
            Logger.Instance.Log((int)SlowStage.Info.BeginMove, new object[] { MoveParams.TargetPosition * 1000 });

            ChangeMode(SlowStage.Modes.ModeMove);
            
            // The stage must pass through Move and land in ClosedLoop; any other mode seen on a
            // status update aborts the move. ClosedLoop is accepted inside the loop because the
            // instrument may report it before Move is ever observed.
            do
            {
                // Waits up to one second for a status update, so the mode and timeout are
                // rechecked at least once a second even when no update arrives.
                m_StatusUpdEvt.WaitOne(1000);
                to.CheckTimeOut();
                if (Mode != SlowStage.Modes.ModeMove && Mode != SlowStage.Modes.ModeHold)
                    throw new ScannerException((int)SlowStage.Errs.MoveUnexpectedModeChange, new object[] { Mode });
            } while (Mode != SlowStage.Modes.ModeHold);

            Logger.Instance.Log((int)SlowStage.Info.EndMove, new object[] { });
        }

        /// <summary>
        /// Moves the subsystem to the target position by setting and sending MoveParams.
        /// </summary>
        /// <param name="targetPosition">Target position.</param>
        public override void Move(double targetPosition)
        {
            CheckLock();
            MoveParams.TargetPosition = targetPosition;
            SetMoveParams();
            Move();
        }

        /// <summary>
        /// Moves the subsystem a distance with respect to the current position.
        /// </summary>
        /// <param name="distance">Distance to move.</param>
        public override void MoveRelative(double distance)
        {
            CheckLock();
            // The target is based on the last reported position, which may lag the true stage
            // position until the next status update.
            MoveParams.TargetPosition = CurrentPosition + distance;
            SetMoveParams();
            Move();                
        }

        /// <summary>
        /// Stars the scan.
        /// </summary>
        public override void BeginScan()
        {
            CheckLock();
            // The scan params are resent and then checked against the limits before any motion
            // starts, so a scan that does not fit throws without moving.
            SetScanParams();
            CheckScanTrajectory();
            // The move ends in ClosedLoop, which is the only mode ClosedLoopScan may be entered
            // from.
            Move(ScanParams.LowScanRegionEdge);
            ChangeMode(SlowStage.Modes.ModeScan);
        }

        /// <summary>
        /// Ends the scan
        /// </summary>
        public void EndScan()
        {
            CheckLock();
            ChangeMode(SlowStage.Modes.ModeHold);
        }


        /// <summary>
        /// Updates the service config params in the config object
        /// </summary>
        public override void UpdateServiceConfigParams(Config cfg)
        {
            cfg.SetDouble((int)SlowStage.Positions.FOVCenter, this.Position((int)SlowStage.Positions.FOVCenter));
        }

        /// <summary>
        /// Update the calibration parameters.
        /// </summary>
        /// <param name="cfg">The configuration file</param>
        public void UpdateSSPositionParams(Config cfg)
        {
            cfg.SetDouble((int)SlowStage.Positions.Datum, this.Position((int)SlowStage.Positions.Datum));
            cfg.SetDouble((int)SlowStage.Positions.CassetteClear, this.Position((int)SlowStage.Positions.CassetteClear));
            cfg.SetDouble((int)SlowStage.GeneralParams.LowMotionLimit, this.GeneralParams.LowMotionLimit);
        }

        /// <summary>
        /// Sends the home command to the subsystem.
        /// </summary>
        public override void Home()
        {
            CheckLock();
            HWTimeOut to = new HWTimeOut(m_ScannerTimeOut.SSHome, (int)SlowStage.Errs.HomeMethodTimedOut);
            Logger.Instance.Log((int)SlowStage.Info.BeginHome, new object[] { });

            ChangeMode(SlowStage.Modes.ModeHome);
            
            // Homing is complete when the instrument reports OpenLoop; no intermediate mode is
            // treated as a failure here, only the timeout.
            do 
            {
                m_StatusUpdEvt.WaitOne(1000);
                to.CheckTimeOut();
            } while (Mode != SlowStage.Modes.ModeOpenLoop);

            Logger.Instance.Log((int)SlowStage.Info.EndHome, new object[] { });
        }

        /// <summary>
        /// Uninitializes the board.
        /// </summary>
        public override void Uninitialize()
        {
            CheckLock();
            ChangeMode(SlowStage.Modes.ModeUninitialized);
        }

        /// <summary>
        /// Change to hold mode.
        /// </summary>
        public override void Hold()
        {
            CheckLock();
            ChangeMode(SlowStage.Modes.ModeHold);
        }

        /// <summary>
        /// Change to open loop mode.
        /// </summary>
        public override void OpenLoop()
        {
            CheckLock();
            ChangeMode(SlowStage.Modes.ModeOpenLoop);
        }

        /// <summary>
        /// Returns the subsystem ID.
        /// </summary>
        /// <returns>The subsystem id.</returns>
        public override SS GetID()
        {
            return SS.SSSlowStage;
        }

        /// <summary>
        /// Returns the position for the given ID.
        /// </summary>
        /// <param name="byteCode">Lexicon ID of the position.</param>
        /// <returns>Position for the given ID.</returns>
        public override double Position(int byteCode)
        {
            // Only the four ids loaded in Configure exist; any other id, or any id before
            // Configure, throws.
            if (!m_Positions.ContainsKey(byteCode))
                throw new ScannerException((int)SlowStage.Errs.UnknownPosition, new object[] { m_Lex[byteCode].FQName });

            return m_Positions[byteCode];
        }

        /// <summary>
        /// Sets the position for the given ID.
        /// </summary>
        /// <param name="byteCode">Lexicon ID of the position.</param>
        /// <param name="position">Position to update</param>
        public override void SetPosition(int byteCode, double position)
        {
            // SetPosition can update only positions that were loaded, never add new ones.
            if (!m_Positions.ContainsKey(byteCode))
                throw new ScannerException((int)SlowStage.Errs.UnknownPosition, new object[] { m_Lex[byteCode].FQName });

            m_Positions[byteCode] = position;
        }

        /// <summary>
        /// Returns a string representation of the subsystem.
        /// </summary>
        /// <returns>A string.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(Utils.Prepend("FSScanParams", ScanParams.ToString()));
            sb.AppendLine(Utils.Prepend("TrajectoryParams", TrajectoryParams.ToString()));
            sb.AppendLine(Utils.Prepend("TrajectoryHomeParams", TrajectoryHomeParams.ToString()));
            sb.AppendLine(Utils.Prepend("GeneralParams", GeneralParams.ToString()));
            sb.AppendLine(Utils.Prepend("MoveParams", MoveParams.ToString()));
            

            foreach (int id in m_Positions.Keys)
            {
                sb.AppendLine(string.Format("Positions,{0},{1}", m_Lex[id].ParamName, m_Positions[id].ToString()));
            }

            sb.AppendLine("Status,Mode," + Mode.ToString());
            sb.AppendLine("Status,SubState," + SubState.ToString());
            sb.AppendLine("Status,CurrentPosition," + CurrentPosition.ToString());
            sb.AppendLine("Status,MotorPosition," + MotorPosition.ToString());
            sb.AppendLine("Status,LowMotionLimit," + LowMotionLimit.ToString());
            sb.AppendLine("Status,HighMotionLimit," + HighMotionLimit.ToString());
            sb.AppendLine("Status,MaxFollowingError," + MaxFollowingError.ToString());
            sb.AppendLine("Status,BelowReferenceFlag," + BelowReferenceFlag.ToString());
            sb.AppendLine("Status,AboveLowMotionLimit," + AboveLowMotionLimit.ToString());
            sb.AppendLine("Status,BelowHighMotionLimit," + BelowHighMotionLimit.ToString());
            sb.AppendLine("Status,DSPExecError," + DSPExecError.ToString());

            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Updates the subsystem status properties.
        /// </summary>
        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();

            // These setters each take the status lock separately, so a reader can see a mix of old
            // and new values during an update.
            Mode = (SlowStage.Modes)m_MyStatus.GetIntValue((int)SlowStage.Mode.Mode);
            SubState = (SlowStage.SubStates)m_MyStatus.GetIntValue((int)SlowStage.SubState.SubState);
            CurrentPosition = m_MyStatus.GetFloatValue((int)SlowStage.MoveParams.EncoderPosition);
            MotorPosition = m_MyStatus.GetFloatValue((int)SlowStage.MoveParams.MotorCurrentPosition);
            TargetPosition = m_MyStatus.GetFloatValue((int)SlowStage.MoveParams.TargetPosition);
            MaxFollowingError = m_MyStatus.GetFloatValue((int)SlowStage.Monitors.MaxFollowingError);

            MotionSystemFlags = m_MyStatus.GetUInt32Value((int)SlowStage.Monitors.BelowReferenceFlag);
            // The below-reference bit is read from the position given by the flags word's own
            // lexicon entry.
            int hbp = m_Lex[(int)SlowStage.Monitors.BelowReferenceFlag].Attr.HighBitPos;
            BelowReferenceFlag = Status.GetBit(MotionSystemFlags, hbp);

            hbp = m_Lex[(int)SlowStage.Monitors.AboveLowMotionLimit].Attr.HighBitPos;
            AboveLowMotionLimit = Status.GetBit(MotionSystemFlags, hbp);

            hbp = m_Lex[(int)SlowStage.Monitors.BelowHighMotionLimit].Attr.HighBitPos;
            BelowHighMotionLimit = Status.GetBit(MotionSystemFlags, hbp);
            
            hbp = m_Lex[(int)SlowStage.Monitors.SlowStageEncoderError].Attr.HighBitPos;
            SlowStageEncoderError = Status.GetBit(MotionSystemFlags, hbp);

            // Update the at load sensor state from the sensor input bits.
            hbp = m_Lex[(int)SlowStage.SlowStageSensors.SSSensorAtLoad].Attr.HighBitPos;
            uint ioinputstate = m_MyStatus.GetUInt32Value((int)SlowStage.SlowStageSensors.SSSensorAtLoad);

            // The load and slide sensor bits are both taken from the single input word read under
            // the loader sensor id.
            SlowStageSensorAtLoad = Status.GetBit(ioinputstate, hbp);

            //get the home position sensor bit
            hbp = m_Lex[(int)SlowStage.SlowStageSensors.SSSensorSlideLocation].Attr.HighBitPos;
            SlowStageSensorSlidePosition = Status.GetBit(ioinputstate, hbp);

            DSPExecError = (SlowStage.DSPExecErrorCodes)m_MyStatus.GetIntValue((int)SlowStage.DSPExecErrors.LastErrorCode);
        }

        /// <summary>
        /// Check if the change is legal
        /// </summary>
        /// <param name="newMode"></param>
        private void CheckStateTransition(SlowStage.Modes newMode)
        {
            bool retVal = true;
            if (!m_IsConfigured)
            {
                throw new ScannerException((int)SlowStage.Errs.ModeChangeWhenNotConfigured, new object[] { });
            }
            switch (newMode)
            {
                case SlowStage.Modes.ModeOpenLoop:
                    // OpenLoop may be entered only from ClosedLoop or OpenLoop itself.
                    if (Mode != SlowStage.Modes.ModeHold && Mode != SlowStage.Modes.ModeOpenLoop)
                    {
                        retVal = false;
                    }
                    break;
                case SlowStage.Modes.ModeHold:
                    // ClosedLoop is refused while uninitialized or homing, so a hold during a home
                    // throws.
                    if (Mode == SlowStage.Modes.ModeUninitialized || Mode == SlowStage.Modes.ModeHome)
                    {
                        retVal = false;
                    }
                    break;
                case SlowStage.Modes.ModeHome:
                    if (Mode != SlowStage.Modes.ModeUninitialized && Mode != SlowStage.Modes.ModeOpenLoop && Mode != SlowStage.Modes.ModeHold)
                    {
                        retVal = false;
                    }
                    break;
                case SlowStage.Modes.ModeMove:
                    // Move and ClosedLoopScan both require the stage to be holding in ClosedLoop.
                    if (Mode != SlowStage.Modes.ModeHold)
                    {
                        retVal = false;
                    }
                    break;
                case SlowStage.Modes.ModeScan:
                    if (Mode != SlowStage.Modes.ModeHold)
                    {
                        retVal = false;
                    }
                    break;
                // Uninitialized, MoveToSensor and FollowLoader are allowed from any mode, and so
                // is any mode not listed.
                case SlowStage.Modes.ModeUninitialized:
                    break;
                case SlowStage.Modes.ModeMoveToSensor:
                    break;
                case SlowStage.Modes.ModeFollowLoader:
                    break;
                default:
                    break;
            }
            if (!retVal)
                throw new ScannerException((int)SlowStage.Errs.IllegalModeChange, new object[] { Mode, newMode });
        }

        /// <summary>
        /// Change the mode to the given mode.
        /// </summary>
        /// <param name="newMode">the new mode.</param>
        private void ChangeMode(SlowStage.Modes newMode)
        {
            CheckStateTransition(newMode);
            // The mode value itself is used as the lexicon id to look up the name that is logged.
            Logger.Instance.Log((int)SlowStage.Info.ChangeMode, new object[] { m_Lex[(int)newMode].ParamName });
            Command cmd = new Command((int)SlowStage.PC.PCMode);
            cmd.AddParameter((int)SlowStage.Mode.Mode, (int)newMode);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// check if the scan params puts the scan trajectory inside the travel limits.
        /// </summary>
        private void CheckScanTrajectory()
        {
            // Check that scan trajectory is inside of the motion limits.
            if (ScanParams.LowScanRegionEdge < LowMotionLimit || ScanParams.LowScanRegionEdge > HighMotionLimit)
            {
                // Values are reported in millimetres and the increment in micrometres.
                throw new ScannerException((int)SlowStage.Errs.IllegalScanParams, new object[] {string.Format("Start scan point '{0:F4} mm' is outside the motion limits '{1:F4} mm - {2:F4} mm', NumScanLines '{3}',IncrementDistance '{4} um'",
                    ScanParams.LowScanRegionEdge * 1000, LowMotionLimit * 1000, HighMotionLimit * 1000, ScanParams.NumScanLines, ScanParams.IncrementDistance * 1e6)});
            }
            // The end point is the start plus NumScanLines times IncrementDistance; e.g. 0.010 m +
            // 1000 * 5e-6 m = 0.015 m must also lie within the limits. A negative increment gives
            // an end below the start, which is why both limits are checked.
            if (ScanParams.LowScanRegionEdge + ScanParams.NumScanLines * ScanParams.IncrementDistance < LowMotionLimit || ScanParams.LowScanRegionEdge + ScanParams.NumScanLines * ScanParams.IncrementDistance > HighMotionLimit)
            {
                throw new ScannerException((int)SlowStage.Errs.IllegalScanParams, new object[] {string.Format("End scan point '{0:F4} mm' is outside the motion limits '{1:F4} mm - {2:F4} mm',Start scan point '{3:F4}',NumScanLines '{4}',IncrementDistance '{5} um'",
                    (ScanParams.LowScanRegionEdge + ScanParams.NumScanLines * ScanParams.IncrementDistance) * 1000, LowMotionLimit * 1000, HighMotionLimit * 1000,ScanParams.LowScanRegionEdge*1000 ,ScanParams.NumScanLines, ScanParams.IncrementDistance * 1e6)});
            }
        }

        #region LogMsgs

        /// <summary>
        /// Builds the slow stage log messages.
        /// </summary>
        [ScannerMethod(LogMsgBuilder=true)]
        public static void BuildLogMsgs()
        {
            // These entries give the text for the log ids used above; the {0} placeholders take
            // the arguments passed at each call.
            LogMsg.LogScope scope = LogMsg.LogScope.Instrument;
            LogMsg.LogLevel lvl = LogMsg.LogLevel.Info;
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Info.BeginMove, "Begin slow stage move to target position '{0:F4}' mm."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Info.EndMove, "End slow stage move."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Info.ChangeMode, "Placing slow stage into mode '{0}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Info.BeginHome, "Begin slow stage home."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Info.EndHome, "End slow stage home."));

            lvl = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Errs.TargetPositionOutsideLimits, "Slow stage move failed: Target position {0:F4} mm is outside motion limits."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Errs.MoveMethodTimedOut, "Slow stage move failed: Method timed out."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Errs.MoveUnexpectedModeChange, "Slow stage move failed: Mode unexpectedly changed to '{0}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Errs.HomeMethodTimedOut, "Slow stage home failed: Method timed out."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Errs.HomeUnexpectedModeChange, "Slow stage home failed: Mode unexpectedly changed to '{0}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Errs.IllegalScanParams, "Scan trajectory cannot be executed: '{0}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Errs.ModeChangeWhenNotConfigured, "Illegal slow stage mode change: Stage is not configured."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Errs.IllegalModeChange, "Illegal slow stage mode change: Current mode '{0}'; requested mode '{1}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Errs.GeneralParamsSetWhenInitialized, "Cannot set general params: Mode != ModeUnitialized."));
            LogMsgs.Add(new LogMsg(lvl, scope, (int)SlowStage.Errs.UnknownPosition, "Error retrieving position: '{0}' was not loaded from the configuration file."));
        }

        #endregion LogMsgs
    }
}
