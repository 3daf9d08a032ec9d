using System;
using System.Text;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor;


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
        private SlowStage.DSPExecErrorCodes m_DSPExecError = SlowStage.DSPExecErrorCodes.None;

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
            // come first. Mode is only refreshed by a status update, so the check relies on that
            // update having already arrived.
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
            GeneralParams.StepResolution = cfg.GetDouble(InstLexicon.SS_SLOWSTEPSIZE);
            GeneralParams.EncoderResolution = cfg.GetDouble(InstLexicon.SS_SLOWENCRES);
            GeneralParams.LowMotionLimit = cfg.GetDouble(InstLexicon.SS_SLOWSOFTMINPOS);
            GeneralParams.HighMotionLimit = cfg.GetDouble(InstLexicon.SS_SLOWSOFTMAXPOS);
            GeneralParams.HomeFlagPosition = cfg.GetDouble(InstLexicon.SS_SLOWHOMEPOS);
            GeneralParams.FollowingErrorTolerance = cfg.GetDouble(InstLexicon.SS_SLOWPOSERRTOL);
            GeneralParams.FollowingErrorTimeConstant = cfg.GetDouble(InstLexicon.SS_SLOWPOSERRTIME);
            GeneralParams.LoaderClear = cfg.GetDouble(InstLexicon.SS_LOADERCLEAR);
            ScanParams.ScanBaseVelocity = cfg.GetDouble(InstLexicon.SS_SLOWSCANVELOBASE);
            ConfigureTrajectoryParams(cfg);
            ConfigureTrajectoryHomeParams(cfg);
            MoveParams.MoveCompletionTolerance = cfg.GetDouble(InstLexicon.SS_SLOWAPCMOVETOL);
            
            // Load the transport position values.
            m_Positions.Clear();
            m_Positions.Add(InstLexicon.SS_SLOWLOADPOS, cfg.GetDouble(InstLexicon.SS_SLOWLOADPOS));
            m_Positions.Add(InstLexicon.SS_LOADERCLEAR, cfg.GetDouble(InstLexicon.SS_LOADERCLEAR));
            m_Positions.Add(InstLexicon.SS_SLOWPOS, cfg.GetDouble(InstLexicon.SS_SLOWPOS));
            m_Positions.Add(InstLexicon.SS_SLOWENDPOS, cfg.GetDouble(InstLexicon.SS_SLOWENDPOS));

            // CheckStateTransition refuses every mode change until this flag is set.
            m_IsConfigured = true;
        }

        /// <summary>
        /// Configres the trajectory params.
        /// </summary>
        /// <param name="cfg">The configuration file</param>
        public override void  ConfigureTrajectoryParams(Config cfg)
        {
            TrajectoryParams.MaxVelocity = cfg.GetDouble(InstLexicon.SS_SLOWTRMAXVEL);
            TrajectoryParams.MaxAcceleration = cfg.GetDouble(InstLexicon.SS_SLOWTRMAXACCEL);
        }

        /// <summary>
        /// Configres the trajectory home params.
        /// </summary>
        /// <param name="cfg">The configuration file</param>
        public override void  ConfigureTrajectoryHomeParams(Config cfg)
        {
            TrajectoryHomeParams.MaxVelocity = cfg.GetDouble(InstLexicon.SS_SLOWHMTRMAXVEL);
            TrajectoryHomeParams.MaxAcceleration = cfg.GetDouble(InstLexicon.SS_SLOWHMTRMAXACCEL);
        }

        /// <summary>
        /// Sends the goneral params to the subsystem in a command.
        /// </summary>
        public override void  SetGeneralParams()
        {
            CheckLock();
            // The instrument accepts general params only while uninitialized; in any other mode
            // this throws before anything is sent.
            if (Mode != SlowStage.Modes.Uninitialized)
                throw new ScannerException(ScannerExceptionCode.SS_GENPARAMS_NOTUNINIT, new object[] { });


            Command cmd = new Command(InstCmd.CMD_SSSLOWPROG6);
            cmd.AddParameter(InstLexicon.SS_SLOWSTEPSIZE, (float)GeneralParams.StepResolution);
            cmd.AddParameter(InstLexicon.SS_SLOWENCRES, (float)GeneralParams.EncoderResolution);
            cmd.AddParameter(InstLexicon.SS_SLOWSOFTMINPOS, (float)GeneralParams.LowMotionLimit);
            cmd.AddParameter(InstLexicon.SS_SLOWSOFTMAXPOS, (float)GeneralParams.HighMotionLimit);
            cmd.AddParameter(InstLexicon.SS_SLOWHOMEPOS, (float)GeneralParams.HomeFlagPosition);
            cmd.AddParameter(InstLexicon.SS_SLOWPOSERRTOL, (float)GeneralParams.FollowingErrorTolerance);
            cmd.AddParameter(InstLexicon.SS_SLOWPOSERRTIME, (float)GeneralParams.FollowingErrorTimeConstant);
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
            Command cmd = new Command(InstCmd.CMD_SSSLOWPROG_TRAJ);
            cmd.AddParameter(InstLexicon.SS_SLOWTRMAXVEL, (float)TrajectoryParams.MaxVelocity);
            cmd.AddParameter(InstLexicon.SS_SLOWTRMAXACCEL, (float)TrajectoryParams.MaxAcceleration);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Sends the trajectory home params to the subsystem in a command.
        /// </summary>
        public override void  SetTrajectoryHomeParams()
        {
            CheckLock();
            Command cmd = new Command(InstCmd.CMD_SSSLOWPROG_HOME);
            cmd.AddParameter(InstLexicon.SS_SLOWHMTRMAXACCEL, (float)TrajectoryHomeParams.MaxAcceleration);
            cmd.AddParameter(InstLexicon.SS_SLOWHMTRMAXVEL, (float)TrajectoryHomeParams.MaxVelocity);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Sends the move params to the subsystem in a command.
        /// </summary>
        public override void  SetMoveParams()
        {
            CheckLock();
            Command cmd = new Command(InstCmd.CMD_SSSLOWPROG_MOVE);
            cmd.AddParameter(InstLexicon.SS_SLOWAPCMOVETARG, (float)MoveParams.TargetPosition);
            cmd.AddParameter(InstLexicon.SS_SLOWAPCMOVETOL, (float)MoveParams.MoveCompletionTolerance);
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
            if (Math.Abs(ScanParams.LowScanRegionEdge - m_CurrentPosition) > (slotInfo.ScanProtocol.NumScanLines * slotInfo.ScanProtocol.PixelSizeX / 2.0) && slotInfo.CurScanType != ScanType.FLSH)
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
            Command cmd = new Command(InstCmd.CMD_SSSLOWPROG_SCAN);
            cmd.AddParameter(InstLexicon.SS_SLOWINCDIST, (float)ScanParams.IncrementDistance);
            cmd.AddParameter(InstLexicon.SS_SLOWSCANVELO, (float)ScanParams.ScanVelocity);
            m_CmdManager.Send(cmd);
        }

        /// <summary>
        /// Sends the sensor move params to the subsystem in a command.
        /// </summary>
        public void SetMoveToSensorParams()
        {
            CheckLock();
            Command cmd = new Command(InstCmd.CMD_SSSLOWPROG_MOVE);
            cmd.AddParameter(InstLexicon.SS_SLOWSENSINPUT, (int)MoveParams.SensorByteCode);
            cmd.AddParameter(InstLexicon.SS_SLOWSENSDIR, MoveParams.SensorDirection);
            cmd.AddParameter(InstLexicon.SS_SLOWSENSSTATE, MoveParams.SensorState);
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
            ChangeMode(SlowStage.Modes.MoveToSensor);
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
            HWTimeOut to = new HWTimeOut(Math.Max(2 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit) / TrajectoryHomeParams.MaxVelocity, m_ScannerTimeOut.LoaderMove), ScannerExceptionCode.SS_MOVE_FAILED_TIMEOUT);
            
            bool retVal = true;

            // Only the loader sensor is checked here; for any other sensor retVal stays true and
            // the loop ends only when the timeout throws.
            while (retVal)
            {
                if (sensor == SlowStage.SlowStageSensors.SENSOR_SLOWSTAGE_LOADER)
                {
                    retVal = (state != SlowStageSensorAtLoad);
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
            ChangeMode(SlowStage.Modes.FollowLoader);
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
                throw new ScannerException(InstLog.SS_MOVE_FAILED_MOTIONLIMITS_INSTLOG, new object[] { MoveParams.TargetPosition * 1000 });

            // Same rule as the sensor wait, but scaled by the normal trajectory velocity and
            // floored at the configured slow stage move timeout.
            HWTimeOut to = new HWTimeOut(Math.Max(2 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit) / TrajectoryParams.MaxVelocity, m_ScannerTimeOut.SSMove), ScannerExceptionCode.SS_MOVE_FAILED_TIMEOUT);
            Logger.Instance.Log(InstLog.SS_MOVESTARTING_INSTLOG, new object[] { MoveParams.TargetPosition * 1000 });

            ChangeMode(SlowStage.Modes.Move);
            
            // The stage must pass through Move and land in ClosedLoop; any other mode seen on a
            // status update aborts the move. ClosedLoop is accepted inside the loop because the
            // instrument may report it before Move is ever observed.
            do
            {
                // Waits up to one second for a status update, so the mode and timeout are
                // rechecked at least once a second even when no update arrives.
                m_StatusUpdEvt.WaitOne(1000);
                to.CheckTimeOut();
                if (Mode != SlowStage.Modes.Move && Mode != SlowStage.Modes.ClosedLoop)
                    throw new ScannerException(ScannerExceptionCode.SS_MOVE_FAILED_MODECHANGE, new object[] { Mode });
            } while (Mode != SlowStage.Modes.ClosedLoop);

            Logger.Instance.Log(InstLog.SS_MOVEENDED_INSTLOG, new object[] { });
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
            ChangeMode(SlowStage.Modes.ClosedLoopScan);
        }

        /// <summary>
        /// Ends the scan
        /// </summary>
        public void EndScan()
        {
            CheckLock();
            ChangeMode(SlowStage.Modes.ClosedLoop);
        }


        /// <summary>
        /// Updates the service config params in the config object
        /// </summary>
        public override void UpdateServiceConfigParams(Config cfg)
        {
            cfg.SetDouble(InstLexicon.SS_SLOWENDPOS, this.Position(InstLexicon.SS_SLOWENDPOS));
        }

        /// <summary>
        /// Update the calibration parameters.
        /// </summary>
        /// <param name="cfg">The configuration file</param>
        public void UpdateSSPositionParams(Config cfg)
        {
            cfg.SetDouble(InstLexicon.SS_SLOWPOS, this.Position(InstLexicon.SS_SLOWPOS));
            cfg.SetDouble(InstLexicon.SS_LOADERCLEAR, this.Position(InstLexicon.SS_LOADERCLEAR));
            cfg.SetDouble(InstLexicon.SS_SLOWSOFTMINPOS, this.GeneralParams.LowMotionLimit);
        }

        /// <summary>
        /// Sends the home command to the subsystem.
        /// </summary>
        public override void Home()
        {
            CheckLock();
            HWTimeOut to = new HWTimeOut(m_ScannerTimeOut.SSHome, ScannerExceptionCode.SS_HOME_FAILED_TIMEOUT);
            Logger.Instance.Log(InstLog.SS_HOMESTARTING_INSTLOG, new object[] { });

            ChangeMode(SlowStage.Modes.Home);
            
            // Homing is complete when the instrument reports OpenLoop; no intermediate mode is
            // treated as a failure here, only the timeout.
            do 
            {
                m_StatusUpdEvt.WaitOne(1000);
                to.CheckTimeOut();
            } while (Mode != SlowStage.Modes.OpenLoop);

            Logger.Instance.Log(InstLog.SS_HOMEENDED_INSTLOG, new object[] { });
        }

        /// <summary>
        /// Uninitializes the board.
        /// </summary>
        public override void Uninitialize()
        {
            CheckLock();
            ChangeMode(SlowStage.Modes.Uninitialized);
        }

        /// <summary>
        /// Change to hold mode.
        /// </summary>
        public override void Hold()
        {
            CheckLock();
            ChangeMode(SlowStage.Modes.ClosedLoop);
        }

        /// <summary>
        /// Change to open loop mode.
        /// </summary>
        public override void OpenLoop()
        {
            CheckLock();
            ChangeMode(SlowStage.Modes.OpenLoop);
        }

        /// <summary>
        /// Returns the subsystem ID.
        /// </summary>
        /// <returns>The subsystem id.</returns>
        public override SS GetID()
        {
            return SS.SS_SLOW;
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
                throw new ScannerException(ScannerExceptionCode.SS_POSITION_NOT_CONFIGURED, new object[] { m_Lex[byteCode].FQName });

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
                throw new ScannerException(ScannerExceptionCode.SS_POSITION_NOT_CONFIGURED, new object[] { m_Lex[byteCode].FQName });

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
            Mode = (SlowStage.Modes)m_MyStatus.GetIntValue(InstLexicon.SS_SLOWMODE);
            SubState = (SlowStage.SubStates)m_MyStatus.GetIntValue(InstLexicon.SS_SLOWSUBSTATE);
            CurrentPosition = m_MyStatus.GetFloatValue(InstLexicon.SS_SLOWPOSITION);
            MotorPosition = m_MyStatus.GetFloatValue(InstLexicon.SS_SLOWMOTORPOS);
            TargetPosition = m_MyStatus.GetFloatValue(InstLexicon.SS_SLOWAPCMOVETARG);
            MaxFollowingError = m_MyStatus.GetFloatValue(InstLexicon.SS_SLOWMAXPOSERR);

            MotionSystemFlags = m_MyStatus.GetUInt32Value(InstLexicon.SS_SLOWMOVEFLAGS);
            // The below-reference bit is read from the position given by the flags word's own
            // lexicon entry.
            int hbp = m_Lex[InstLexicon.SS_SLOWMOVEFLAGS].Attr.HighBitPos;
            BelowReferenceFlag = Status.GetBit(MotionSystemFlags, hbp);

            hbp = m_Lex[InstLexicon.SS_SLOWABOVELOW].Attr.HighBitPos;
            AboveLowMotionLimit = Status.GetBit(MotionSystemFlags, hbp);

            hbp = m_Lex[InstLexicon.SS_SLOWBELOWHIGH].Attr.HighBitPos;
            BelowHighMotionLimit = Status.GetBit(MotionSystemFlags, hbp);
            
            hbp = m_Lex[InstLexicon.SS_SLOWENCODERERR].Attr.HighBitPos;
            SlowStageEncoderError = Status.GetBit(MotionSystemFlags, hbp);

            // Update the at load sensor state from the sensor input bits.
            hbp = m_Lex[InstLexicon.SENSOR_SLOWSTAGE_LOADER].Attr.HighBitPos;
            uint ioinputstate = m_MyStatus.GetUInt32Value(InstLexicon.SENSOR_SLOWSTAGE_LOADER);

            // The load and slide sensor bits are both taken from the single input word read under
            // the loader sensor id.
            SlowStageSensorAtLoad = Status.GetBit(ioinputstate, hbp);

            //get the home position sensor bit
            hbp = m_Lex[InstLexicon.SENSOR_SLOWSTAGE_SLIDE].Attr.HighBitPos;
            SlowStageSensorSlidePosition = Status.GetBit(ioinputstate, hbp);

            DSPExecError = (SlowStage.DSPExecErrorCodes)m_MyStatus.GetIntValue(InstLexicon.SS_SLOW_DSPEXECERROR);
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
                throw new ScannerException(ScannerExceptionCode.SS_MODECHANGE_NOTCON, new object[] { });
            }
            switch (newMode)
            {
                case SlowStage.Modes.OpenLoop:
                    // OpenLoop may be entered only from ClosedLoop or OpenLoop itself.
                    if (Mode != SlowStage.Modes.ClosedLoop && Mode != SlowStage.Modes.OpenLoop)
                    {
                        retVal = false;
                    }
                    break;
                case SlowStage.Modes.ClosedLoop:
                    // ClosedLoop is refused while uninitialized or homing, so a hold during a home
                    // throws.
                    if (Mode == SlowStage.Modes.Uninitialized || Mode == SlowStage.Modes.Home)
                    {
                        retVal = false;
                    }
                    break;
                case SlowStage.Modes.Home:
                    if (Mode != SlowStage.Modes.Uninitialized && Mode != SlowStage.Modes.OpenLoop && Mode != SlowStage.Modes.ClosedLoop)
                    {
                        retVal = false;
                    }
                    break;
                case SlowStage.Modes.Move:
                    // Move and ClosedLoopScan both require the stage to be holding in ClosedLoop.
                    if (Mode != SlowStage.Modes.ClosedLoop)
                    {
                        retVal = false;
                    }
                    break;
                case SlowStage.Modes.ClosedLoopScan:
                    if (Mode != SlowStage.Modes.ClosedLoop)
                    {
                        retVal = false;
                    }
                    break;
                // Uninitialized, MoveToSensor and FollowLoader are allowed from any mode, and so
                // is any mode not listed.
                case SlowStage.Modes.Uninitialized:
                    break;
                case SlowStage.Modes.MoveToSensor:
                    break;
                case SlowStage.Modes.FollowLoader:
                    break;
                default:
                    break;
            }
            if (!retVal)
                throw new ScannerException(ScannerExceptionCode.SS_MODECHANGE_ILLEGAL, new object[] { Mode, newMode });
        }

        /// <summary>
        /// Change the mode to the given mode.
        /// </summary>
        /// <param name="newMode">the new mode.</param>
        private void ChangeMode(SlowStage.Modes newMode)
        {
            CheckStateTransition(newMode);
            // The mode value itself is used as the lexicon id to look up the name that is logged.
            Logger.Instance.Log(InstLog.SS_SETSLOWMODE_INSTLOG, new object[] { m_Lex[(int)newMode].ParamName });
            Command cmd = new Command(InstCmd.CMD_SSSLOW_CONTROL);
            cmd.AddParameter(InstLexicon.SS_SLOWMODE, (int)newMode);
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
                throw new ScannerException(ScannerExceptionCode.SS_SCANTRAJ_NA, new object[] {string.Format("Start scan point '{0:F4} mm' is outside the motion limits '{1:F4} mm - {2:F4} mm', NumScanLines '{3}',IncrementDistance '{4} um'",
                    ScanParams.LowScanRegionEdge * 1000, LowMotionLimit * 1000, HighMotionLimit * 1000, ScanParams.NumScanLines, ScanParams.IncrementDistance * 1e6)});
            }
            // The end point is the start plus NumScanLines times IncrementDistance; e.g. 0.010 m +
            // 1000 * 5e-6 m = 0.015 m must also lie within the limits. A negative increment gives
            // an end below the start, which is why both limits are checked.
            if (ScanParams.LowScanRegionEdge + ScanParams.NumScanLines * ScanParams.IncrementDistance < LowMotionLimit || ScanParams.LowScanRegionEdge + ScanParams.NumScanLines * ScanParams.IncrementDistance > HighMotionLimit)
            {
                throw new ScannerException(ScannerExceptionCode.SS_SCANTRAJ_NA, new object[] {string.Format("End scan point '{0:F4} mm' is outside the motion limits '{1:F4} mm - {2:F4} mm',Start scan point '{3:F4}',NumScanLines '{4}',IncrementDistance '{5} um'",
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
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_MOVESTARTING_INSTLOG, "Begin slow stage move to target position '{0:F4}' mm."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_MOVEENDED_INSTLOG, "End slow stage move."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_SETSLOWMODE_INSTLOG, "Placing slow stage into mode '{0}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_HOMESTARTING_INSTLOG, "Begin slow stage home."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_HOMEENDED_INSTLOG, "End slow stage home."));

            lvl = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_MOVE_FAILED_MOTIONLIMITS_INSTLOG, "Slow stage move failed: Target position {0:F4} mm is outside motion limits."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_MOVE_FAILED_TIMEOUT_INSTLOG, "Slow stage move failed: Method timed out."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_MOVE_FAILED_MODECHANGE_INSTLOG, "Slow stage move failed: Mode unexpectedly changed to '{0}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_HOME_FAILED_TIMEOUT_INSTLOG, "Slow stage home failed: Method timed out."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_HOME_FAILED_MODECHANGE_INSTLOG, "Slow stage home failed: Mode unexpectedly changed to '{0}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_SCANTRAJ_NA_INSTLOG, "Scan trajectory cannot be executed: '{0}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_MODECHANGE_NOTCONFIG_INSTLOG, "Illegal slow stage mode change: Stage is not configured."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_MODECHANGE_ILLEGAL_INSTLOG, "Illegal slow stage mode change: Current mode '{0}'; requested mode '{1}'."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_GENPARAM_NOTUNINIT_INSTLOG, "Cannot set general params: Mode != ModeUnitialized."));
            LogMsgs.Add(new LogMsg(lvl, scope, InstLog.SS_POSITION_NOT_CONFIGURED_INSTLOG, "Error retrieving position: '{0}' was not loaded from the configuration file."));
        }

        #endregion LogMsgs
    }
}
