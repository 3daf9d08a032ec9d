#region --- Using Directives ---

using System;
using System.Text;

using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;

using AType = Agilent.MicroArrayScanner.UtilLib.Lexicon.Data.AType;
using Axis = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.AxisX;
using Door = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Door;
using Err = Agilent.MicroArrayScanner.UtilLib.Lexicon.Err.ErrFlags;
using Scope = Agilent.MicroArrayScanner.UtilLib.Lexicon.Cmd.Scope;
using SS = Agilent.MicroArrayScanner.UtilLib.Lexicon.SS;
using SSubSys = Agilent.MicroArrayScanner.UtilLib.Lexicon.Cmd.SubSys;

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

        private Door.Modes m_Mode = Door.Modes.Uninitialized;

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

        private Door.DSPExecErrorCodes m_DSPExecError = Door.DSPExecErrorCodes.None;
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
            return Agilent.MicroArrayScanner.UtilLib.Lexicon.SS.Door;
        }

        /// <summary>
        /// Config settings.
        /// </summary>
        /// <param name="cfg"></param>
        public override void Configure( Config cfg )
        {

            // Read in general parameters
            GeneralParams.StepResolution = cfg.GetDouble( Door.StepRes );
            GeneralParams.EncoderResolution = cfg.GetDouble( Door.EncRes );
            GeneralParams.LowMotionLimit = cfg.GetDouble( Door.LowMotionLimit );
            GeneralParams.HighMotionLimit = cfg.GetDouble( Door.HighMotionLimit );
            GeneralParams.HomeFlagPosition = cfg.GetDouble( Door.HomeFlagPosition );
            GeneralParams.FollowingErrorTolerance = cfg.GetDouble( Door.FollErrTolerance );
            GeneralParams.FollowingErrorTimeConstant = cfg.GetDouble( Door.FollErrTimeConstant );

            // Read in Trajectory Params
            ConfigureTrajectory( cfg );

            // Read in Move Params
            MoveParams.MoveCompletionTolerance = cfg.GetDouble( Door.TgtCompletionTolerance );

            // Read Positions
            m_Positions.Clear( );
            m_Positions.Add( Door.DoorClose, cfg.GetDouble( Door.DoorClose ) );
            m_Positions.Add( Door.DoorOpen, cfg.GetDouble( Door.DoorOpen ) );
            m_Positions.Add( Door.DoorSample, cfg.GetDouble( Door.DoorSample ) );

            m_IsConfigured = true;
        }

        /// <summary>
        /// Read config setting to update different trajectory structures
        /// </summary>
        /// <param name="cfg"></param>
        public override void ConfigureTrajectory( Config cfg )
        {
            // Move trajectory is fixed
            TrajectoryParams.MaxVelocity = cfg.GetDouble( Door.MaxVelocityVel );
            TrajectoryParams.MaxAcceleration = cfg.GetDouble( Door.MaxAccVel );

            // Load Home specific parameters
            TrajectoryHomeParams.MaxVelocity = cfg.GetDouble( Door.MaxVelocityHome );
            TrajectoryHomeParams.MaxAcceleration = cfg.GetDouble( Door.MaxAccHome );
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
            if ( Mode != Door.Modes.Uninitialized )
            {
                throw(new ScannerException(UtilsMsg.SetGeneralParamsMode));
            }

            var cmd = new Command( CmdInit );

            // conversion of mm to step
            cmd.AddParameter(Door.StepRes, (float) GeneralParams.StepResolution);
            // conversion of mm to encoder input
            cmd.AddParameter(Door.EncRes, (float)GeneralParams.EncoderResolution);

            // Set move limits
            cmd.AddParameter(Door.LowMotionLimit, (float) GeneralParams.LowMotionLimit);
            cmd.AddParameter(Door.HighMotionLimit, (float) GeneralParams.HighMotionLimit);
            
            // Home Parms
            cmd.AddParameter(Door.HomeFlagPosition, (float) GeneralParams.HomeFlagPosition);

            // Following Error Params
            cmd.AddParameter(Door.FollErrTolerance, (float) GeneralParams.FollowingErrorTolerance);
            cmd.AddParameter(Door.FollErrTimeConstant, (float) GeneralParams.FollowingErrorTimeConstant);

            // Load packet into command manager
            m_CmdManager.Send( cmd );

        }

        public override void SetTrajectoryParams( )
        {
            CheckLock( );

            var cmd = new Command( CmdTrajSetParams );

            // Move
            cmd.AddParameter(Door.MaxVelocityVel, (float)TrajectoryParams.MaxVelocity);
            cmd.AddParameter(Door.MaxAccVel, (float)TrajectoryParams.MaxAcceleration);

            // Load packet into command manager
            m_CmdManager.Send( cmd );
        }

        public override void SetTrajectoryHomeParams( )
        {
            CheckLock( );

            var cmd = new Command( CmdTrajSetHomeParams );

            // Home
            cmd.AddParameter(Door.MaxAccHome, (float)TrajectoryHomeParams.MaxAcceleration);
            cmd.AddParameter(Door.MaxVelocityHome, (float)TrajectoryHomeParams.MaxVelocity);

            // Load packet into command manager
            m_CmdManager.Send( cmd );
        }

        public override void SetMoveParams( )
        {
            CheckLock( );

            var cmd = new Command( CmdMoveSetParams );

            // Equal Move
            cmd.AddParameter(Door.TgtPosition, (float) MoveParams.TargetPosition);
            cmd.AddParameter(Door.TgtCompletionTolerance, (float) MoveParams.MoveCompletionTolerance);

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
                throw(new ScannerException( UtilsMsg.DoorMoveLimit,
                                                    MoveParams.TargetPosition * 1000 ));
            }

            // The timeout is the longer of the configured door-move timeout and twice the full
            // travel span divided by the move velocity. Example: limits 0 to 40 and MaxVelocity 20
            // give 2 * 40 / 20 = 4 units, so a configured timeout below that is raised to it.
            var timer = new HWTimeOut( Math.Max((2.0 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit)) / TrajectoryParams.MaxVelocity,
                                            m_ScannerTimeOut.DoorMove), UtilsMsg.DoorMoveTmOut );

            // Start Move
            Logger.Instance.Log( (int) UtilsLog.IDDoorMove, MoveParams.TargetPosition * 1000 );
            // The mode change must follow the limit check and the SetMoveParams call in the public
            // overloads, so the controller already holds the target when EqualMove starts.
            ChangeMode( Door.Modes.EqualMove );

            // Main loop to check for unwanted mode change, timeout, monitoring
            do
            {
                // Waits for a status update or 200 ms, whichever comes first; the loop still
                // checks the timeout when no update arrives.
                m_StatusUpdEvt.WaitOne( 200 );

                // A following error reported by the controller ends the move at once, before the
                // timeout and mode checks.
                if ( DSPExecError == Door.DSPExecErrorCodes.FollowingError )
                {
                    throw(new ScannerException(UtilsMsg.DoorFollowingError));
                }

                timer.CheckTimeOut( );

                // check if the controller stayed in equalmove
                if ( (Mode != Door.Modes.EqualMove) &&
                     (Mode != Door.Modes.Hold) )
                {
                    throw(new ScannerException(UtilsMsg.DoorMoveMode, Mode ));
                }
            }
            while ( Mode != Door.Modes.Hold );

            Logger.Instance.Log( (int) UtilsLog.IDDoorCompMove );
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

            var   timer = new HWTimeOut( m_ScannerTimeOut.DoorHome, UtilsMsg.DoorHomeTmOut );

            Logger.Instance.Log( (int) UtilsLog.IDDoorHome );

            // Start Home
            ChangeMode( Door.Modes.HomeMove );

            // Main loop to check for unwanted mode change, timeout, monitoring
            do
            {
                // Homing polls once a second, less often than a move, as it is bounded only by the
                // configured home timeout.
                m_StatusUpdEvt.WaitOne( 1000 );
                timer.CheckTimeOut( );

                // check if the controller stayed in Home mode
                if ( Mode != Door.Modes.HomeMove &&
                     Mode != Door.Modes.OpenLoop )
                {
                    throw(new ScannerException(UtilsMsg.DoorHome, Mode ));
                }
            }
            while ( Mode != Door.Modes.OpenLoop );

            Logger.Instance.Log( (int) UtilsLog.IDDoorCompHome );
        }

        /// <summary>
        /// Uninitialize the door
        /// </summary>
        public override void Uninitialize( )
        {
            CheckLock( );
            ChangeMode( Door.Modes.Uninitialized );
        }

        public override void Hold( )
        {
            CheckLock( );
            ChangeMode( Door.Modes.Hold );
        }

        public override void OpenLoop( )
        {
            CheckLock( );
            ChangeMode( Door.Modes.OpenLoop );
        }

        /// <summary>
        /// Get one of the configured door positions
        /// </summary>
        public override double Position( int byteCode )
        {
            // throw exception spefific to byteCode as of this version
            if ( !m_Positions.ContainsKey ( byteCode ) )
            {
                throw(new ScannerException(UtilsMsg.GetDoorPositionFailed,
                                                     m_Lex[ byteCode ].FQName ));
            }

            return ( m_Positions[ byteCode ] );

        }
        public override void SetPosition( int byteCode, double position )
        {
            // throw exception spefific to byteCode
            if ( !m_Positions.ContainsKey ( byteCode ) )
            {
                throw(new ScannerException(UtilsMsg.GetDoorPositionFailed,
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
            Mode = ( Door.Modes ) m_MyStatus.GetIntValue( AType.Mode );
            CurrentPosition = m_MyStatus.GetFloatValue( Door.StatCurPosition );
            EncoderPosition = m_MyStatus.GetFloatValue( Door.StatEncPosition );
            MaxFollowingError = m_MyStatus.GetFloatValue( Door.StatFollErrMax );
            DSPExecError = (Door.DSPExecErrorCodes) m_MyStatus.GetIntValue(Door.ErrDSPExec);

            // Door close sensor bit;
            var doorSensorBits = m_MyStatus.GetUInt32Value(Door.StatMtrExtStatus);
            // The door sensor state is the bit at the lexicon's HighBitPos within the extended
            // motor status word.
            var bitPos = m_Lex[Door.StatMtrExtStatus].Attr.HighBitPos;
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
                throw(new ScannerException(UtilsMsg.DoorModeConfig ));
            }

            switch ( newMode )
            {
                // Uninitialized is always accepted and the cached Mode is set at once, before the
                // controller reports it, so a later check in the same call sees Uninitialized.
                case Door.Modes.Uninitialized:  Mode = Door.Modes.Uninitialized;
                    break;

                case Door.Modes.OpenLoop:
                    // OpenLoop is reachable only from Hold or from OpenLoop itself.
                    if ( ! ( ( Mode == Door.Modes.Hold ) ||
                             ( Mode == Door.Modes.OpenLoop ) ) )
                    {
                        okTransition = false;
                    }
                    break;

                case Door.Modes.Hold:
                    // Hold is refused from Uninitialized and from HomeMove; every other mode may
                    // go to Hold.
                    if ( ( Mode == Door.Modes.Uninitialized ) ||
                         ( Mode == Door.Modes.HomeMove ) )
                    {
                        okTransition = false;
                    }
                    break;

                case Door.Modes.HomeMove:
                    // Homing may start only from Uninitialized, OpenLoop or Hold, so a move in
                    // progress cannot be turned into a home.
                    if ( !(( Mode == Door.Modes.Uninitialized ) ||
                           ( Mode == Door.Modes.OpenLoop ) ||
                           ( Mode == Door.Modes.Hold ) ) )
                    {
                        okTransition = false;
                    }

                    break;
                case Door.Modes.EqualMove:
                    // A move may only be started from Hold; Move() relies on this and on the loop
                    // below to see Hold again when the move ends.
                    if ( Mode != Door.Modes.Hold )
                    {
                        okTransition = false;
                    }
                    break;
                // SpreadMove passes without any check here.
                case Door.Modes.SpreadMove:
                    break;
            }   // switch

            if ( !okTransition )
            {
                // Any transition flagged as disallowed above ends here, naming both the current
                // and the requested mode.
                throw(new ScannerException(UtilsMsg.DoorModeTransition, Mode , newMode ));
            }
        }

        private void ChangeMode( Door.Modes newMode )
        {
            // see if the dsp can handle this change;
            CheckStateTransition( newMode );

            // Build the mode change request
            Logger.Instance.Log( (int) UtilsLog.IDDoorChangeMode, m_Lex[ (int) newMode ].ParamName );
            var cmd = new Command( CmdModeSet );
            cmd.AddParameter( AType.Mode, (int) newMode );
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
            LogMsg.LogLevel   logLevel = LogMsg.LogLevel.Normal;
            LogMsg.LogScope logScope = LogMsg.LogScope.Motion;

            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsLog.IDDoorMove, "Begin door move to target position '{0:F2}' mm."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsLog.IDDoorCompMove, "End door move."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsLog.IDDoorChangeMode, "Placing door into mode '{0}'."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsLog.IDDoorHome, "Begin door home."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsLog.IDDoorCompHome, "End door home."  ) );

            logLevel = LogMsg.LogLevel.Exception;
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsMsg.DoorMoveLimit, "Door move failed: Target position '{0:F2}' mm is outside motion limits" ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsMsg.DoorMoveTmOut, "Door move failed: Method timed out."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsMsg.DoorMoveMode, "Door move failed: Illegal change to mode {0}."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsMsg.DoorHome, "Door Home failed: Illegal change to mode {0}."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsMsg.DoorHomeTmOut, "Door home failed: Method timed out."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsMsg.DoorModeConfig, "Door mode change failed: Stage is not configured."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsMsg.DoorModeTransition, "Door mode change failed: Illegal transition requested from '{0}' to '{1}'."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsMsg.SetGeneralParamsMode, "Set general params failed: Mode != ModeUnitialized."  ) );
            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsMsg.DoorFollowingError, "Following error during motion"  ) );

            LogMsgs.Add( new LogMsg( logLevel, logScope, UtilsMsg.GetDoorPositionFailed, "Get door position failed: Position '{0}' was not loaded from the configuration file." ) );
        }
        #endregion // Logger Support
    }
}
