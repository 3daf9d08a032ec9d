#region --- Using Directives ---

using System;
using System.Text;

using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;

using Door = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Door;
using SS = Agilent.MicroArrayScanner.UtilLib.Lexicon.SS;

#endregion //USing Directives

namespace Agilent.MicroArrayScanner.SubSysLib
{
    public sealed class DoorClass : AutoLoaderMotors
    {
        #region --- Member Variables ---

        private const int CmdModeSet = 0x030301;
        private const int CmdTrajSetParams = 0x030308;
        private const int CmdTrajSetHomeParams = 0x030309;
        private const int CmdMoveSetParams = 0x03030A;
        private const int CmdInit = 0x030311;

        /// <summary>
        /// CurrentPosition of the door.
        /// </summary>
        private double m_CurrentPosition = 0;

        /// <summary>
        /// EncoderPosition of the door. Its position should be
        /// equal to <see cref="CurrentPosition">CurrentPosition</see>.
        /// </summary>
        private double m_EncoderPosition = 0;

        /// <summary>
        /// Maximum followinge error found during monitoring
        /// </summary>
        private double m_MaxFollowingError = 0;

        private Door.Modes m_Mode = Door.Modes.ModeUninitialized;

        private bool m_DoorSensorClosed = false;

        #endregion //Member Variables

        #region --- Properties ---

        #region --- Supporting Variables ---

        /// <summary>
        /// Get the low position limit read from the config
        /// </summary>
        public double LowMotionLimit
        {
            get
            {
                return GeneralParams.LowMotionLimit;
            }
            private set
            {
                GeneralParams.LowMotionLimit = value;
            }
        }

        /// <summary>
        /// Get the high position limit read from the config
        /// </summary>
        public double HighMotionLimit
        {
            get
            {
                return GeneralParams.HighMotionLimit;
            }
            private set
            {
                GeneralParams.HighMotionLimit = value;
            }
        }

        #endregion

        /// <summary>
        /// Get or set the current position.
        /// NOTE: No check is done to ensure continuity of motion.
        /// </summary>
        public double CurrentPosition
        {
            get
            {
                // Status fields are read and written under m_StatusLock, since status updates and
                // motion loops may run on different threads.
                lock ( m_StatusLock )
                {
                    return m_CurrentPosition;
                }
            }
            private set
            {
                lock ( m_StatusLock )
                {
                    m_CurrentPosition = value;
                }

            }
        }

        /// <summary>
        /// Get or set the Encoder position.
        /// NOTE: No check is done to ensure continuity of motion.
        /// </summary>
        public double EncoderPosition
        {
            get
            {
                lock ( m_StatusLock )
                {
                    return m_EncoderPosition;
                }
            }
            private set
            {
                lock ( m_StatusLock )
                {
                    m_EncoderPosition = value;
                }

            }
        }
        /// <summary>
        /// Get Max Following Error
        /// </summary>
        public double MaxFollowingError
        {
            get
            {
                lock ( m_StatusLock )
                {
                    return m_MaxFollowingError;
                }
            }
            private set
            {
                lock ( m_StatusLock )
                {
                    m_MaxFollowingError = value;
                }
            }
        }

        public Door.Modes Mode
        {
            get
            {
                lock ( m_StatusLock )
                {
                    return m_Mode;
                }
            }
            private set
            {
                lock ( m_StatusLock )
                {
                    m_Mode = value;
                }
            }
        }

        private Door.DSPExecErrorCodes m_DSPExecError = Door.DSPExecErrorCodes.NoError;
        public Door.DSPExecErrorCodes DSPExecError
        {
            get
            {
                lock ( m_StatusLock )
                {
                    return m_DSPExecError;
                }
            }
            private set
            {
                lock ( m_StatusLock )
                {
                    m_DSPExecError = value;
                }
            }
        }

        public bool IsDoorClosed
        {
            get
            {
                // IsDoorClosed mirrors the sensor bit; its setter does nothing.
                return DoorSensorClosed;
            }
            private set
            { }
        }

        public bool DoorSensorClosed
        {
            get
            {
                lock ( m_StatusLock )
                {
                    return m_DoorSensorClosed;
                }
            }
            private set
            {
                lock ( m_StatusLock )
                {
                    m_DoorSensorClosed = value;
                }
            }
        }
        #endregion


        #region --- Methods ---

        /// <summary>
        /// Shuts the subsystem down safely.
        /// This method should be called prior to disconnecting from 
        /// the trans service or turning the module off
        /// </summary>
        public override void ShutDown()
        {
            base.ShutDown();

            // Uninitialize only when Init has run; afterwards the flag is cleared so further moves
            // are refused.
            if ( m_IsInitialized )
            {
                Uninitialize();
            }

            // make sure we can not issue any move commands for now
            m_IsInitialized = false;
        }

        /// <summary>
        /// Returns Lexicon SubSys Byte code
        ///  </summary>
        public override SS GetID()
        {
            return Agilent.MicroArrayScanner.UtilLib.Lexicon.SS.SSDoor;
        }

        /// <summary>
        /// Config settings.
        /// </summary>
        /// <param name="cfg"></param>
        public override void Configure( Config cfg )
        {

            // Read in general parameters
            GeneralParams.StepResolution = cfg.GetDouble( (int)Door.GeneralParams.StepResolution );
            GeneralParams.EncoderResolution = cfg.GetDouble( (int)Door.GeneralParams.EncoderResolution );
            GeneralParams.LowMotionLimit = cfg.GetDouble( (int)Door.GeneralParams.LowMotionLimit );
            GeneralParams.HighMotionLimit = cfg.GetDouble( (int)Door.GeneralParams.HighMotionLimit );
            GeneralParams.HomeFlagPosition = cfg.GetDouble( (int)Door.GeneralParams.HomeFlagPosition );
            GeneralParams.FollowingErrorTolerance = cfg.GetDouble( (int)Door.GeneralParams.FollowingErrorTolerance );
            GeneralParams.FollowingErrorTimeConstant = cfg.GetDouble( (int)Door.GeneralParams.FollowingErrorTimeConstant );

            // Read in Trajectory Params
            ConfigureTrajectory( cfg );

            // Read in Move Params
            MoveParams.MoveCompletionTolerance = cfg.GetDouble( (int)Door.MoveParams.MoveCompletionTolerance );

            // Read Positions
            m_Positions.Clear( );
            m_Positions.Add( (int)Door.Positions.Closed, cfg.GetDouble( (int)Door.Positions.Closed ) );
            m_Positions.Add( (int)Door.Positions.Opened, cfg.GetDouble( (int)Door.Positions.Opened ) );
            m_Positions.Add( (int)Door.Positions.Park, cfg.GetDouble( (int)Door.Positions.Park ) );

            m_IsConfigured = true;
        }

        /// <summary>
        /// Read config setting to update different trajectory structures
        /// </summary>
        /// <param name="cfg"></param>
        public override void ConfigureTrajectory( Config cfg )
        {
            // Move trajectory is fixed
            TrajectoryParams.MaxVelocity = cfg.GetDouble( (int)Door.TrajectoryParams.V );
            TrajectoryParams.MaxAcceleration = cfg.GetDouble( (int)Door.TrajectoryParams.A );

            // Load Home specific parameters
            TrajectoryHomeParams.MaxVelocity = cfg.GetDouble( (int)Door.TrajectoryHomeParams.VHome );
            TrajectoryHomeParams.MaxAcceleration = cfg.GetDouble( (int)Door.TrajectoryHomeParams.AHome );
        }

        /// <summary>
        /// Initializes the door but does not move it.
        /// </summary>
        public override void Init( )
        {
            base.Init( );

            // Initialized is set before Uninitialize so that the mode change and parameter
            // commands below are allowed.
            m_IsInitialized = true;

            // Uninit Doors
            Uninitialize( );

            // Load commmand parameter settings into the SubSys
            SetGeneralParams( );
            SetTrajectoryParams( );
            SetTrajectoryHomeParams( );
            SetMoveParams( );
        }

        public override void SetGeneralParams( )
        {
            CheckLock( );

            // General parameters, including motion limits and resolutions, may only be sent while
            // the controller is uninitialized.
            if ( Mode != Door.Modes.ModeUninitialized )
            {
                throw(new ScannerException((int)Door.Errs.GeneralParamsSetWhenInitialized));
            }

            var cmd = new Command( CmdInit );

            // conversion of mm to step
            cmd.AddParameter((int)Door.GeneralParams.StepResolution, (float) GeneralParams.StepResolution);
            // conversion of mm to encoder input
            cmd.AddParameter((int)Door.GeneralParams.EncoderResolution, (float)GeneralParams.EncoderResolution);

            // Set move limits
            cmd.AddParameter((int)Door.GeneralParams.LowMotionLimit, (float) GeneralParams.LowMotionLimit);
            cmd.AddParameter((int)Door.GeneralParams.HighMotionLimit, (float) GeneralParams.HighMotionLimit);
            
            // Home Parms
            cmd.AddParameter((int)Door.GeneralParams.HomeFlagPosition, (float) GeneralParams.HomeFlagPosition);

            // Following Error Params
            cmd.AddParameter((int)Door.GeneralParams.FollowingErrorTolerance, (float) GeneralParams.FollowingErrorTolerance);
            cmd.AddParameter((int)Door.GeneralParams.FollowingErrorTimeConstant, (float) GeneralParams.FollowingErrorTimeConstant);

            // Load packet into command manager
            m_CmdManager.Send( cmd );

        }

        public override void SetTrajectoryParams( )
        {
            CheckLock( );

            var cmd = new Command( CmdTrajSetParams );

            // Move
            cmd.AddParameter((int)Door.TrajectoryParams.V, (float)TrajectoryParams.MaxVelocity);
            cmd.AddParameter((int)Door.TrajectoryParams.A, (float)TrajectoryParams.MaxAcceleration);

            // Load packet into command manager
            m_CmdManager.Send( cmd );
        }

        public override void SetTrajectoryHomeParams( )
        {
            CheckLock( );

            var cmd = new Command( CmdTrajSetHomeParams );

            // Home
            cmd.AddParameter((int)Door.TrajectoryHomeParams.AHome, (float)TrajectoryHomeParams.MaxAcceleration);
            cmd.AddParameter((int)Door.TrajectoryHomeParams.VHome, (float)TrajectoryHomeParams.MaxVelocity);

            // Load packet into command manager
            m_CmdManager.Send( cmd );
        }

        public override void SetMoveParams( )
        {
            CheckLock( );

            var cmd = new Command( CmdMoveSetParams );

            // Equal Move
            cmd.AddParameter((int)Door.MoveParams.TargetPosition, (float) MoveParams.TargetPosition);
            cmd.AddParameter((int)Door.MoveParams.MoveCompletionTolerance, (float) MoveParams.MoveCompletionTolerance);

            // Load packet into command manager
            m_CmdManager.Send( cmd );
        }


        /// <summary>
        /// Does nothing for the door.
        /// do not use.
        /// </summary>
        public override void CalibratePositions( )
        {
        }

        /// <summary>
        /// Move to target page settings
        /// </summary>
        protected override void Move( )
        {
            CheckLock( );

            // check target position first
            if ( (MoveParams.TargetPosition > GeneralParams.HighMotionLimit) ||
                 (MoveParams.TargetPosition < GeneralParams.LowMotionLimit) )
            {
                // Target is multiplied by 1000 to match the "mm" wording of the DoorMoveLimit
                // message, so the stored position units are a thousandth of a millimetre shown.
                throw(new ScannerException( (int)Door.Errs.TargetPositionOutsideLimits,
                                                    MoveParams.TargetPosition * 1000 ));
            }

            // The timeout is the longer of the configured door-move timeout and twice the full
            // travel span divided by the move velocity. Example: limits 0 to 40 and MaxVelocity 20
            // give 2 * 40 / 20 = 4 units, so a configured timeout below that is raised to it.
            var timer = new HWTimeOut( Math.Max((2.0 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit)) / TrajectoryParams.MaxVelocity,
                                            m_ScannerTimeOut.DoorMove), (int)Door.Errs.MoveMethodTimedOut );

            // Start Move
            Logger.Instance.Log( (int)Door.Info.BeginMove, MoveParams.TargetPosition * 1000 );
            // The mode change must follow the limit check and the SetMoveParams call in the public
            // overloads, so the controller already holds the target when EqualMove starts.
            ChangeMode( Door.Modes.ModeMove );

            // Main loop to check for unwanted mode change, timeout, monitoring
            do
            {
                // Waits for a status update or 200 ms, whichever comes first; the loop still
                // checks the timeout when no update arrives.
                m_StatusUpdEvt.WaitOne( 200 );

                // A following error reported by the controller ends the move at once, before the
                // timeout and mode checks.
                if ( DSPExecError == Door.DSPExecErrorCodes.FollowingErrorTooLarge )
                {
                    throw(new ScannerException((int)Door.Errs.FollowingError));
                }

                timer.CheckTimeOut( );

                // check if the controller stayed in equalmove
                if ( (Mode != Door.Modes.ModeMove) &&
                     (Mode != Door.Modes.ModeHold) )
                {
                    throw(new ScannerException((int)Door.Errs.MoveMethodFailure, Mode ));
                }
            }
            while ( Mode != Door.Modes.ModeHold );

            Logger.Instance.Log( (int)Door.Info.EndMove );
        }

        /// <summary>
        /// Add parameters specific to the place move command and executes move.
        /// </summary>
        /// <param name="targetPosition"></param> 
        public override void Move(double targetPosition)
        {
            CheckLock( );

            // Load Parameters
            MoveParams.TargetPosition = targetPosition;
            SetMoveParams( );

            Move( );
        }

        /// <summary>
        /// Add parameters specific to the place move command and executes move.
        /// </summary>  
        /// <param name="distance"></param>
        public override void MoveRelative( double distance )
        {
            CheckLock( );

            // Load Parameters of new move
            MoveParams.TargetPosition = CurrentPosition + distance;
            SetMoveParams( );

            Move( );
        }

        /// <summary>
        /// Home  Axis. Blocking call.
        /// </summary>
        public override void Home( )
        {
            CheckLock( );

            var   timer = new HWTimeOut( m_ScannerTimeOut.DoorHome, (int)Door.Errs.HomeMethodTimedOut );

            Logger.Instance.Log( (int)Door.Info.BeginHome );

            // Start Home
            ChangeMode( Door.Modes.ModeHome );

            // Main loop to check for unwanted mode change, timeout, monitoring
            do
            {
                // Homing polls once a second, less often than a move, as it is bounded only by the
                // configured home timeout.
                m_StatusUpdEvt.WaitOne( 1000 );
                timer.CheckTimeOut( );

                // check if the controller stayed in Home mode
                if ( Mode != Door.Modes.ModeHome &&
                     Mode != Door.Modes.ModeOpenLoop )
                {
                    throw(new ScannerException((int)Door.Errs.HomeMethodFailure, Mode ));
                }
            }
            while ( Mode != Door.Modes.ModeOpenLoop );

            Logger.Instance.Log( (int)Door.Info.EndHome );
        }

        /// <summary>
        /// Uninitialize the door
        /// </summary>
        public override void Uninitialize( )
        {
            CheckLock( );
            ChangeMode( Door.Modes.ModeUninitialized );
        }

        public override void Hold( )
        {
            CheckLock( );
            ChangeMode( Door.Modes.ModeHold );
        }

        public override void OpenLoop( )
        {
            CheckLock( );
            ChangeMode( Door.Modes.ModeOpenLoop );
        }

        /// <summary>
        /// Get one of the configured door positions
        /// </summary>
        public override double Position( int byteCode )
        {
            // throw exception spefific to byteCode as of this version
            if ( !m_Positions.ContainsKey ( byteCode ) )
            {
                throw(new ScannerException((int)Door.Errs.UnknownPosition,
                                                     m_Lex[ byteCode ].FQName ));
            }

            return ( m_Positions[ byteCode ] );

        }
        public override void SetPosition( int byteCode, double position )
        {
            // throw exception spefific to byteCode
            if ( !m_Positions.ContainsKey ( byteCode ) )
            {
                throw(new ScannerException((int)Door.Errs.UnknownPosition,
                                                     m_Lex[ byteCode ].FQName ));
            }

            // SetPosition changes an existing configured position only; it cannot add a new one.
            m_Positions[ byteCode ] = position;

        }

        /// <summary>
        /// Refresh the subsystem's status representation with the most recent values.
        /// </summary>
        protected override void GetStatusUpdate( )
        {
            base.GetStatusUpdate( );

            // Common Params
            Mode = ( Door.Modes ) m_MyStatus.GetIntValue( (int)Door.Mode.Mode );
            CurrentPosition = m_MyStatus.GetFloatValue( (int)Door.MoveParams.CurrentPosition );
            EncoderPosition = m_MyStatus.GetFloatValue( (int)Door.MoveParams.EncoderPosition );
            MaxFollowingError = m_MyStatus.GetFloatValue( (int)Door.Monitors.MaxFollowingError );
            DSPExecError = (Door.DSPExecErrorCodes) m_MyStatus.GetIntValue((int)Door.DSPExecErrors.LastErrorCode);

            // Door close sensor bit;
            var doorSensorBits = m_MyStatus.GetUInt32Value((int)Door.DoorSensors.DoorClosedSensor);
            // The door sensor state is the bit at the lexicon's HighBitPos within the extended
            // motor status word.
            var bitPos = m_Lex[(int)Door.DoorSensors.DoorClosedSensor].Attr.HighBitPos;
            this.DoorSensorClosed = Status.GetBit(doorSensorBits, bitPos);
        }

        /// <summary>
        /// Check for error transitions to the target mode.
        /// First by checking for configuration requirements and
        /// then by making sure each transition is allowed.
        /// </summary>
        /// <param name="newMode"></param>
        private void CheckStateTransition( Door.Modes newMode )
        {
            var okTransition = true;

            // check for config has been made prior
            if ( !m_IsConfigured )
            {
                throw(new ScannerException((int)Door.Errs.ModeChangeWhenNotConfigured ));
            }

            switch ( newMode )
            {
                // Uninitialized is always accepted and the cached Mode is set at once, before the
                // controller reports it, so a later check in the same call sees Uninitialized.
                case Door.Modes.ModeUninitialized:  Mode = Door.Modes.ModeUninitialized;
                    break;

                case Door.Modes.ModeOpenLoop:
                    // OpenLoop is reachable only from Hold or from OpenLoop itself.
                    if ( ! ( ( Mode == Door.Modes.ModeHold ) ||
                             ( Mode == Door.Modes.ModeOpenLoop ) ) )
                    {
                        okTransition = false;
                    }
                    break;

                case Door.Modes.ModeHold:
                    // Hold is refused from Uninitialized and from HomeMove; every other mode may
                    // go to Hold.
                    if ( ( Mode == Door.Modes.ModeUninitialized ) ||
                         ( Mode == Door.Modes.ModeHome ) )
                    {
                        okTransition = false;
                    }
                    break;

                case Door.Modes.ModeHome:
                    // Homing may start only from Uninitialized, OpenLoop or Hold, so a move in
                    // progress cannot be turned into a home.
                    if ( !(( Mode == Door.Modes.ModeUninitialized ) ||
                           ( Mode == Door.Modes.ModeOpenLoop ) ||
                           ( Mode == Door.Modes.ModeHold ) ) )
                    {
                        okTransition = false;
                    }

                    break;
                case Door.Modes.ModeMove:
                    // A move may only be started from Hold; Move() relies on this and on the loop
                    // below to see Hold again when the move ends.
                    if ( Mode != Door.Modes.ModeHold )
                    {
                        okTransition = false;
                    }
                    break;
                // SpreadMove passes without any check here.
                case Door.Modes.ModeMoveToSensor:
                    break;
            }   // switch

            if ( !okTransition )
            {
                // Any transition flagged as disallowed above ends here, naming both the current
                // and the requested mode.
                throw(new ScannerException((int)Door.Errs.IllegalModeChange, Mode , newMode ));
            }
        }

        private void ChangeMode( Door.Modes newMode )
        {
            // see if the dsp can handle this change;
            CheckStateTransition( newMode );

            // Build the mode change request
            Logger.Instance.Log( (int)Door.Info.ChangeMode, m_Lex[ (int) newMode ].ParamName );
            var cmd = new Command( CmdModeSet );
            cmd.AddParameter( (int)Door.Mode.Mode, (int) newMode );
            m_CmdManager.Send( cmd );

            // Short pause after sending the mode request, giving the controller time to act before
            // status is polled again.
            new HWTimeOut( 2 ).WaitOnTicks();
        }

        private void CheckScanTrajectory( )
        {
        }

        /// <summary>
        /// Get info about class
        /// </summary>
        /// <returns></returns>
        public override string ToString( )
        {
            var strBuilder = new StringBuilder();

            strBuilder.AppendLine( Utils.Prepend("TrajectoryParams", TrajectoryParams.ToString()));

            strBuilder.AppendLine( Utils.Prepend("TrajectoryHomeParams", TrajectoryHomeParams.ToString()));

            strBuilder.AppendLine( Utils.Prepend("GeneralParams", GeneralParams.ToString()));

            strBuilder.AppendLine( Utils.Prepend("MoveParams", MoveParams.ToString()));

            foreach( var key in m_Positions.Keys)
            {
                strBuilder.AppendLine( string.Format("Positions,{0},{1}",
                                                           m_Lex[key].ParamName, m_Positions[key].ToString()) );
            }

            strBuilder.AppendLine("Status,Mode,"+ Mode.ToString());

            strBuilder.AppendLine("Status,CurrentPosition,"+ CurrentPosition.ToString());

            strBuilder.AppendLine("Status,LowMotionLimit,"+ LowMotionLimit.ToString());

            strBuilder.AppendLine("Status,HighMotionLimit,"+ HighMotionLimit.ToString());

            strBuilder.AppendLine("Status,MaxFollowingError," + MaxFollowingError.ToString());

            strBuilder.AppendLine("Status,DSPExecError,"      + DSPExecError.ToString());

            // TrimEnd drops the trailing line break left by the last AppendLine.
            return strBuilder.ToString().TrimEnd();
        }
        #endregion

        #region --- Logger Support ---


        /// <summary>
        /// Builds log messages that this class uses.  Uses the ScannerMethodAttribute/BuildLogMsgs
        /// reflection pattern to do this.
        /// </summary>
        [ScannerMethodAttribute( LogMsgBuilder = true )]
        static public void BuildLogMsgs( )
        {
            LogMsg.LogLevel   logLevel = LogMsg.LogLevel.Info;
            LogMsg.LogScope logScope = LogMsg.LogScope.Subsystem;

            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Info.BeginMove, "Begin door move to target position '{0:F2}' mm."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Info.EndMove, "End door move."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Info.ChangeMode, "Placing door into mode '{0}'."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Info.BeginHome, "Begin door home."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Info.EndHome, "End door home."  ) );

            logLevel = LogMsg.LogLevel.Error;
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Errs.TargetPositionOutsideLimits, "Door move failed: Target position '{0:F2}' mm is outside motion limits" ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Errs.MoveMethodTimedOut, "Door move failed: Method timed out."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Errs.MoveMethodFailure, "Door move failed: Illegal change to mode {0}."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Errs.HomeMethodFailure, "Door Home failed: Illegal change to mode {0}."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Errs.HomeMethodTimedOut, "Door home failed: Method timed out."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Errs.ModeChangeWhenNotConfigured, "Door mode change failed: Stage is not configured."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Errs.IllegalModeChange, "Door mode change failed: Illegal transition requested from '{0}' to '{1}'."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Errs.GeneralParamsSetWhenInitialized, "Set general params failed: Mode != ModeUnitialized."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Errs.FollowingError, "Following error during motion"  ) );

            LogMsgs.Add( new LogMsg( logLevel, logScope, (int)Door.Errs.UnknownPosition, "Get door position failed: Position '{0}' was not loaded from the configuration file." ) );
        }
        #endregion // Logger Support
    }
}
