/*
 * Drives a focus stage through a command channel and mirrors the status the stage reports back.
 * Configure reads numeric settings and a tab-delimited frequency response table into local
 * parameter objects without sending anything. Init then sends each parameter block to the device,
 * one command per block, and ends by clearing the device error. Mode changes are checked locally
 * against a transition table and sent as commands, but the Mode property changes only when
 * GetStatusUpdate copies reported status under m_StatusLock. Move and Home therefore send a mode
 * request and then poll the status event until the reported mode reaches the expected end state or
 * a timeout throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Agilent.MicroArrayScanner.UtilLib;
using A = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;


namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// Members used here but not declared here, such as m_CmdManager, m_StatusLock, m_Positions,
    /// GeneralParams, PIDParams, MoveParams and the status event, come from MotionStage.
    /// </summary>
    public sealed class AutoFocusClass : MotionStage
    {
        /// <summary>
        /// Configure creates these tables and fills them from the file; until Configure runs they
        /// are null. GetFreqResp reads FreqTable, AmpTable and PhaseTable by matching index, so the
        /// three lists must stay the same length. FFDriveTable is created empty by Configure and is
        /// read by SetFFDriveParams.
        /// </summary>
        public List<double> FreqTable = null;
        public List<double> AmpTable = null;
        public List<double> PhaseTable = null;
        public List<double> FFDriveTable = null;


        /// <summary>
        /// Each parameter block is created once and kept for the object's lifetime. The public
        /// getters return these same instances, so callers edit them in place and then call the
        /// matching Set method to send the values.
        /// </summary>
        private SysIDParamsClass m_SysIDParams = new SysIDParamsClass();
        private FFParamsClass m_FFParams = new FFParamsClass();
        private FFDriveParamsClass m_FFDriveParams = new FFDriveParamsClass();
        private AFFocusParamsClass m_AFFocusParams = new AFFocusParamsClass();
        private AFFocusTraceParamsClass m_AFFocusTraceParams = new AFFocusTraceParamsClass();
        private AFScanParamsClass m_AFScanParams = new AFScanParamsClass();
        private AFDepthScanParamsClass m_AFDepthScanParams = new AFDepthScanParamsClass();

        /// <summary>
        /// Status mirror fields. They are written only through the private setters called from
        /// GetStatusUpdate and read through the public properties, and every access takes
        /// m_StatusLock.
        /// </summary>
        private A.Modes        m_Mode;
        private A.SubStates    m_SubState;

        /// <summary>
        /// Starts at NoError and keeps that value until the first status update overwrites it.
        /// </summary>
        private A.DSPExecErrorCodes m_DSPExecError = A.DSPExecErrorCodes.NoError;

        private double  m_CurrentPosition;
        private double  m_CurrentPSDPosition;

        private float m_AveragePower;
        private double m_MaxFollowingError;
        private double m_FocusPercentage;
        private double m_PSDRawPosition;
        private double m_PSDValueAPlusB;
        
        public SysIDParamsClass SysIDParams { get { return m_SysIDParams; } }
        public FFParamsClass FFParams { get { return m_FFParams; } }
        public FFDriveParamsClass FFDriveParams { get { return m_FFDriveParams; } }
        public AFFocusParamsClass AFFocusParams { get { return m_AFFocusParams; } }
        public AFFocusTraceParamsClass AFFocusTraceParams { get { return m_AFFocusTraceParams; } }

        /// <summary>
        /// Kept apart from the working values in AFFocusParams. Writing this property does not
        /// change AFFocusParams.PSDSlope, and that working value is the one the conversions and
        /// SetFocusParams use.
        /// </summary>
        public double PSDStandardSlope { get; set; } // Slope in Degrees, used by service to change slope.
        public double PSDStandardIntercept { get; set; } // Intercept in Degrees, used by service to change intercept.

        public double BestFocusPSDValue { get; set; }
        /// <summary>
        /// Reads AFFocusParams.BestFocusPSDValue, not the BestFocusPSDValue property above, and
        /// converts it through PSDValue2Position on every read.
        /// </summary>
        public double BestFocusPSDPostion { get { return PSDValue2Position(AFFocusParams.BestFocusPSDValue);} }
        
        public double GlassThicknessSlope { get; set; }  // Change in UM per change in PSD for Standard

        public AFScanParamsClass AFScanParams { get { return m_AFScanParams; } }
        public AFDepthScanParamsClass AFDepthScanParams { get { return m_AFDepthScanParams; } }

        /// <summary>
        /// Holds the last mode the device reported. ChangeMode only sends a request and never
        /// writes this property, so after a mode command it keeps the old mode until
        /// GetStatusUpdate copies in the new one.
        /// </summary>
        public A.Modes Mode
        {
            get
            {
                lock( m_StatusLock )
                {
                    return( m_Mode );
                }
            }

            private set
            {
                lock( m_StatusLock )
                {
                    m_Mode = value;
                }
            }
        }

        public A.SubStates SubState
        {
            get
            {
                lock( m_StatusLock )
                {
                    return( m_SubState );
                }
            }

            private set
            {
                lock( m_StatusLock )
                {
                    m_SubState = value;
                }
            }
        }

        /// <summary>
        /// Holds the position from the latest status update. MoveRelative builds its target from
        /// this value as it stands at the time of the call.
        /// </summary>
        public double CurrentPosition
        {
            get
            {
                lock( m_StatusLock )
                {
                    return( m_CurrentPosition );
                }
            }

            private set
            {
                lock( m_StatusLock )
                {
                    m_CurrentPosition = value;
                }
            }
        }

        /// <summary>
        /// Stored in GeneralParams rather than in a field of its own. The limits reported on each
        /// status update therefore replace any earlier values, and these reported limits are what
        /// Move checks targets against.
        /// </summary>
        public double LowMotionLimit
        {
            get
            {
                lock( m_StatusLock )
                {
                    return( GeneralParams.LowMotionLimit );
                }
            }

            private set
            {
                lock( m_StatusLock )
                {
                    GeneralParams.LowMotionLimit = value;
                }
            }
        }

        public double HighMotionLimit
        {
            get
            {
                lock( m_StatusLock )
                {
                    return( GeneralParams.HighMotionLimit );
                }
            }

            private set
            {
                lock( m_StatusLock )
                {
                    GeneralParams.HighMotionLimit = value;
                }
            }
        }


        public double CurrentPSDPosition
        {
            get
            {
                lock( m_StatusLock )
                {
                    return (m_CurrentPSDPosition );
                }
            }
            private set
            {
                lock( m_StatusLock )
                {
                    m_CurrentPSDPosition = value;
                }
            }
        }
        /// <summary>
        /// Holds the status integer cast straight to the enum, so a code with no matching name
        /// still shows as its number.
        /// </summary>
        public A.DSPExecErrorCodes DSPExecError
        {
            get
            {
                lock( m_StatusLock )
                {
                    return (m_DSPExecError );
                }
            }

            private set
            {
                lock( m_StatusLock )
                {
                    m_DSPExecError = value;
                }
            }
        }

        public float AveragePower
        {
            get
            {
                lock( m_StatusLock )
                {
                    return( m_AveragePower );
                }
            }

            private set
            {
                lock( m_StatusLock )
                {
                    m_AveragePower = value;
                }
            }
        }

        public double MaxFollowingError
        {
            get
            {
                lock( m_StatusLock )
                {
                    return( m_MaxFollowingError );
                }
            }

            private set
            {
                lock( m_StatusLock )
                {
                    m_MaxFollowingError = value;
                }
            }
        }

        public double FocusPercentage
        {
            get
            {
                lock( m_StatusLock )
                {
                    return( m_FocusPercentage );
                }
            }

            private set
            {
                lock( m_StatusLock )
                {
                    m_FocusPercentage = value;
                }
            }
        }

        public double PSDRawPosition
        {
            get
            {
                lock (m_StatusLock)
                {
                    return (m_PSDRawPosition);
                }
            }
  
            private set
            {
                lock (m_StatusLock)
                {
                    m_PSDRawPosition = value;
                }
            }
        }

        public double PSDValueAPlusB
        {
            get
            {
                lock (m_StatusLock)
                {
                    return (m_PSDValueAPlusB);
                }
            }

            private set
            {
                lock (m_StatusLock)
                {
                    m_PSDValueAPlusB = value;
                }
            }
        }

        /// <summary>
        /// Writes NoError into the device's last-error slot. DSPExecError changes only when a later
        /// status update reports the cleared code.
        /// </summary>
        public void ClearError()
        {
            var cmd = new Command((int)A.PC.PCDSPExecErrors);
            cmd.AddParameter( (int)A.Errors.LastErrorCode, (int)A.DSPExecErrorCodes.NoError );
            m_CmdManager.Send( cmd );
        } // ClearError

        /// <summary>
        /// Copies every setting from cfg into the local parameter blocks and loads the frequency
        /// table; nothing is sent to the device here. If ConfigureEx is used, it must run after
        /// this method, because ConfigureTrajectoryParams below overwrites the PID values that
        /// ConfigureEx chooses.
        /// </summary>
        public override void Configure( Config cfg )
        {
            GeneralParams.TravelRange = cfg.GetDouble( (int)A.GeneralParams.TravelRange );
            GeneralParams.EncoderResolution = cfg.GetDouble( (int)A.GeneralParams.EncoderResolution );
            GeneralParams.FollowingErrorTolerance = cfg.GetDouble( (int)A.GeneralParams.FollowingErrorTolerance );
            GeneralParams.FollowingErrorTimeConstant = cfg.GetDouble( (int)A.GeneralParams.FollowingErrorTimeConstant );
            GeneralParams.MotorPowerLimit = cfg.GetDouble( (int)A.GeneralParams.MotorPowerLimit );
            GeneralParams.MotorPowerTimeConstant = cfg.GetDouble( (int)A.GeneralParams.MotorPowerTimeConstant );
            // Reset to 1 on every Configure; only the elmoS1BitSet branch of ConfigureEx sets a
            // different value.
            GeneralParams.ElmoGainRatio = 1;

            ConfigureTrajectoryParams( cfg );
            ConfigureTrajectoryHomeParams( cfg );

            // Clearing first drops positions left by any earlier Configure or SetPosition. Since
            // SetPosition only updates keys that already exist, Neutral is the key this method
            // makes available to Position and SetPosition.
            m_Positions.Clear();
            m_Positions[(int)A.Positions.Neutral] = cfg.GetDouble( (int)A.Positions.Neutral );

            PSDStandardSlope = cfg.GetDouble((int)A.FocusParams.PSDStandardSlope);
            AFFocusParams.PSDSlope = PSDStandardSlope;

            PSDStandardIntercept = cfg.GetDouble((int)A.FocusParams.PSDStandardIntercept); 
            AFFocusParams.PSDIntercept = PSDStandardIntercept;

            AFFocusParams.BestFocusPSDValue = cfg.GetDouble( (int)A.FocusParams.BestFocusPSDValue );
           
            GlassThicknessSlope = cfg.GetDouble( (int)A.FocusParams.GlassThicknessSlope );
            
            AFFocusParams.PSDLowOffset = cfg.GetDouble( (int)A.FocusParams.PSDLowOffset );
            AFFocusParams.PSDHighOffset = cfg.GetDouble( (int)A.FocusParams.PSDHighOffset );
            AFFocusParams.PSDThreshold = cfg.GetDouble( (int)A.FocusParams.PSDThreshold );

            m_AFFocusParams.RampTime = cfg.GetDouble( (int)A.FocusParams.RampTime );
            AFFocusTraceParams.LowPosition = cfg.GetDouble( (int)A.FocusParams.LowPosition );
            AFFocusTraceParams.HighPosition = cfg.GetDouble( (int)A.FocusParams.HighPosition );

			AFDepthScanParams.DepthScanInc = cfg.GetDouble((int)A.DepthScanParams.DepthScanInc);
			AFDepthScanParams.DepthScanLines = cfg.GetInt((int)A.DepthScanParams.DepthScanLines);
			AFDepthScanParams.DepthScanStart = cfg.GetDouble((int)A.DepthScanParams.DepthScanStart);
			AFDepthScanParams.DepthScanStop = cfg.GetDouble((int)A.DepthScanParams.DepthScanStop);
            

            // Drive amplitude, phase, surface slope and target amplitude start at zero on every
            // Configure instead of coming from cfg. SetFFParams sends whatever they hold when it
            // is called.
            FFParams.DriveAmp = 0.0;
            FFParams.DrivePhase = 0.0;
            FFParams.SurfaceSlope = 0.0;
            FFParams.TargetAmp = 0.0;

            FFParams.SkippedLines = cfg.GetInt((int)A.FFParams.SkippedLines);
            FFParams.FocusErrorTolerance = cfg.GetDouble((int)A.FFParams.FocusErrorTolerance);
            FFParams.AllowedHoldPercentage = cfg.GetDouble((int)A.FFParams.AllowedHoldPercentage);
            FFParams.TransitionCorrectionSpec = cfg.GetDouble((int)A.FFParams.TransitionCorrectionSpec);

            //
            // Load the frequency response file.
            //
            string objDir = Globals.ReadOnlyConfigDir ;
            string filename = objDir + @"\fr.txt" ;

            // New lists are created on every Configure, so a repeat call replaces the table
            // instead of appending to it. If the file is missing or unreadable, the lists stay
            // empty or partly filled, and an empty FreqTable makes GetFreqResp use its fixed
            // fallback values.
            FreqTable = new List<double>();
            AmpTable = new List<double>();
            PhaseTable = new List<double>();
            FFDriveTable = new List<double>();

            // Column names are matched exactly against the header line. Their order in the file
            // does not matter; their order in this array decides which list each column fills.
            string[] RequiredColumns = { "Freq", "Amp", "Phase" };

            ProcessOutputfile(filename, FreqTable, AmpTable, PhaseTable, RequiredColumns);

            MoveParams.MoveCompletionTolerance = cfg.GetDouble( (int)A.MoveParams.MoveCompletionTolerance );
            MoveParams.MoveCompletionSettlingTime = cfg.GetDouble( (int)A.MoveParams.MoveCompletionSettlingTime );

            // Reached only when every read above has finished; a throw from any earlier call
            // leaves the flag at its previous value.
            m_IsConfigured = true;
        } // Configure

        /// <summary>
        /// Called by Configure and callable on its own to reload only these values. Nothing reaches
        /// the device until SetPIDParams and SetTrajectoryParams run.
        /// </summary>
        public override void ConfigureTrajectoryParams( Config cfg )
        {
            PIDParams.DACLimit = cfg.GetDouble( (int)A.PIDParams.DACLimit );
            PIDParams.KP = cfg.GetDouble( (int)A.PIDParams.KP );
            PIDParams.KD = cfg.GetDouble( (int)A.PIDParams.KD );
            PIDParams.KI = cfg.GetDouble( (int)A.PIDParams.KI );
            PIDParams.KILimit = cfg.GetDouble( (int)A.PIDParams.KILimit );

            TrajectoryParams.MaxVelocity = cfg.GetDouble( (int)A.TrajectoryParams.V );
            TrajectoryParams.MaxAcceleration = cfg.GetDouble( (int)A.TrajectoryParams.A );
        } // ConfigureTrajectoryParams

        /// <summary>
        /// The home gain set has no KI or KILimit, which matches the three values SetPIDHomeParams
        /// sends.
        /// </summary>
        public override void ConfigureTrajectoryHomeParams( Config cfg )
        {
            PIDHomeParams.DACLimit = cfg.GetDouble( (int)A.PIDHomeParams.DACLimitHome );
            PIDHomeParams.KP = cfg.GetDouble( (int)A.PIDHomeParams.KPHome );
            PIDHomeParams.KD = cfg.GetDouble( (int)A.PIDHomeParams.KDHome );

            TrajectoryHomeParams.MaxVelocity = cfg.GetDouble( (int)A.TrajectoryHomeParams.VHome );
            TrajectoryHomeParams.MaxAcceleration = cfg.GetDouble( (int)A.TrajectoryHomeParams.AHome );
        } //  ConfigureTrajectoryHomeParams

        /// <summary>
        /// Replaces some values set by Configure, depending on the board revision and a status bit.
        /// A revision of zero or below keeps the Configure values unchanged. Otherwise one of two
        /// alternate key sets replaces the PID gains and the home DAC limit. Only the branch taken
        /// when elmoS1BitSet is true also changes the gain ratio; the other branch leaves it at the
        /// 1 that Configure set.
        /// </summary>
        public override void ConfigureEx( Config cfg, int drvBoardRevNum, bool elmoS1BitSet )
        {
            if( drvBoardRevNum <= 0 )
                return;

            if( !elmoS1BitSet )
            {
                PIDParams.DACLimit = cfg.GetDouble( (int)A.PIDParams.DACLimit_Whistle );
                PIDParams.KP = cfg.GetDouble( (int)A.PIDParams.KP_Whistle );
                PIDParams.KD = cfg.GetDouble( (int)A.PIDParams.KD_Whistle );
                PIDParams.KI = cfg.GetDouble( (int)A.PIDParams.KI_Whistle );
                PIDParams.KILimit = cfg.GetDouble( (int)A.PIDParams.KILimit_Whistle );

                PIDHomeParams.DACLimit = cfg.GetDouble( (int)A.PIDHomeParams.DACLimitHome_Whistle );

            } // if( !elmoS1BitSet )
            else
            {
                // Use the Elmo S1 optimized values
                PIDParams.DACLimit = cfg.GetDouble( (int)A.PIDParams.DACLimit_Whistle_LowGain );
                PIDParams.KP = cfg.GetDouble( (int)A.PIDParams.KP_Whistle_LowGain );
                PIDParams.KD = cfg.GetDouble( (int)A.PIDParams.KD_Whistle_LowGain );
                PIDParams.KI = cfg.GetDouble( (int)A.PIDParams.KI_Whistle_LowGain );
                PIDParams.KILimit = cfg.GetDouble( (int)A.PIDParams.KILimit_Whistle_LowGain );

                PIDHomeParams.DACLimit = cfg.GetDouble( (int)A.PIDHomeParams.DACLimitHome_Whistle_LowGain );

                GeneralParams.ElmoGainRatio = cfg.GetDouble( (int)A.GeneralParams.Whistle_ElmoGain_Low );
            } // else of if( !elmoS1BitSet )
        } // ConfigureEx

        /// <summary>
        /// Writes back only BestFocusPSDValue; any other focus value changed at run time is not
        /// stored into cfg.
        /// </summary>
        public override void UpdateServiceConfigParams( Config cfg )
        {
            cfg.SetDouble( (int)A.FocusParams.BestFocusPSDValue, AFFocusParams.BestFocusPSDValue );
        } // UpdateServiceConfig

        //
        // user will pass in the position  ( PSD value is units of degree)
        // return PSD Value in mV
        //
        public double PSDPosition2Value( double Position )
        {
            // Inverse of PSDValue2Position. With slope 2 and intercept 10, position 20 gives (-10
            // + 20) / 2 = 5, and PSDValue2Position(5) gives 10 + 2 * 5 = 20 again. PSDSlope must
            // be nonzero for the result to be finite.
            return ( ( -AFFocusParams.PSDIntercept + Position ) / AFFocusParams.PSDSlope );
        }

        //
        // user will pass in the PSD value in mV
        // return the position in degree
        //
        public double PSDValue2Position( double Value)
        {
            // Linear map using the working slope and intercept in AFFocusParams;
            // BestFocusPSDPostion goes through this method.
            return ( AFFocusParams.PSDIntercept + AFFocusParams.PSDSlope * Value );
        }
        /// <summary>
        /// Throws unless the change from the last reported Mode to newMode is allowed. OpenLoop is
        /// allowed from any mode except Uninitialized or Constant, and Hold from any mode except
        /// Uninitialized, Home or Constant. Home is allowed only from Uninitialized, OpenLoop or
        /// Hold, and Move and SysID only from Hold. Focus is allowed from Hold or Focus, and
        /// FeedForward from Hold, Focus or FeedForward. Constant is allowed only from
        /// Uninitialized, while Uninitialized is allowed from any mode.
        /// </summary>
        private void CheckStateTransition( A.Modes newMode )
        {
            bool legalTransition = true;

            //
            // Check whether the configuration files were loaded
            //
            if( !m_IsInitialized )
                throw new ScannerException( (int)A.Errs.ModeChangeWhenNotConfigured );
  
            switch( newMode )
            {
                case A.Modes.ModeOpenLoop:
                    if( ( ( Mode == A.Modes.ModeUninitialized ) || ( Mode == A.Modes.ModeConstant ) ) )
                    {
                        legalTransition = false;
                    }
                    break;
                

                case A.Modes.ModeHold:
                    if( ( ( Mode == A.Modes.ModeUninitialized ) || 
                          ( Mode == A.Modes.ModeHome ) || 
                          ( Mode == A.Modes.ModeConstant ) ) )
                    {
                        legalTransition = false;
                    }
                    break;

                case A.Modes.ModeHome:
                    // Example: a request for Home while the reported mode is Move fails here,
                    // because Move is not in the allowed list.
                    if( !( ( Mode == A.Modes.ModeUninitialized ) || 
                           ( Mode == A.Modes.ModeOpenLoop ) ||
                           ( Mode == A.Modes.ModeHold ) ) )
                    {
                        legalTransition = false;
                    }
                    break;

                case A.Modes.ModeMove:
                    if( Mode != A.Modes.ModeHold )
                        legalTransition = false;
                    break;

                case A.Modes.ModeFocus:
                    if( !( ( Mode == A.Modes.ModeHold ) || 
                           ( Mode == A.Modes.ModeFocus ) ) )
                    {
                        legalTransition = false;
                    }
                    break;  

                case A.Modes.ModeFeedForward:
                    if( !( ( Mode == A.Modes.ModeHold ) || 
                           ( Mode == A.Modes.ModeFocus ) || 
                           ( Mode == A.Modes.ModeFeedForward ) ) )
                    {
                        legalTransition = false;
                    }
                    break;

                case A.Modes.ModeSysID:
                    if( Mode != A.Modes.ModeHold )
                        legalTransition = false;
                    break;

                case A.Modes.ModeConstant:
                    if( Mode != A.Modes.ModeUninitialized )
                        legalTransition = false;
                    break;

                case A.Modes.ModeUninitialized:
                    legalTransition = true;
                    break;

                // A mode value not named in any case asserts in debug builds and is otherwise
                // allowed, because legalTransition stays true.
                default:
                    Debug.Assert( false );
                    break;
            } // switch( newMode )

            // The exception carries both modes, and they fill the two placeholders of the
            // IllegalModeChange message built in BuildLogMsgs.
            if( !legalTransition )
                throw new ScannerException( (int)A.Errs.IllegalModeChange, Mode, newMode );
        } // CheckStateTransition

        /// <summary>
        /// Validates, logs and sends the mode request. It neither waits for nor records the new
        /// mode, so a caller that needs the change to finish must poll Mode, as Move and Home do.
        /// </summary>
        private void ChangeMode( A.Modes newMode )
        {
            A.Modes currMode = Mode;

            CheckStateTransition( newMode );

            // Looks up the mode's display name in m_Lex, using the mode's integer value as the
            // key.
            Logger.Instance.Log( (int)A.Info.ChangeMode, m_Lex[(int)newMode].ParamName );

            var cmd = new Command( (int)A.PC.PCMode );
            cmd.AddParameter( (int)A.Mode.Mode, ( int )newMode );
            m_CmdManager.Send( cmd );
        } // ChangeMode()

        /// <summary>
        /// Sends every parameter block from the local objects to the device after the base
        /// initialization, so Configure should already have filled those objects.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Must be set before Uninitialize, because ChangeMode rejects every mode change while
            // this flag is false.
            m_IsInitialized = true;

            // Comes before SetGeneralParams, which throws unless Mode reads Uninitialized. Mode
            // comes from status, so it has to read Uninitialized at this point for Init to get
            // past that call.
            Uninitialize();
            SetGeneralParams();
            SetPIDParams();
            SetSysIDParams();
            SetFFParams();
            SetPIDHomeParams();
            SetTrajectoryParams();
            SetDepthScanParams();
            SetTrajectoryHomeParams();
            SetMoveParams();

            SetFocusParams();

            // Last step, so any error code left from earlier is reset once all parameters have
            // been sent.
            ClearError();
        } // Init

        /// <summary>
        /// Calls Uninitialize only after Init has run, because ChangeMode would throw while
        /// m_IsInitialized is false. The flag is cleared afterwards, so a second ShutDown skips the
        /// call.
        /// </summary>
        public override void ShutDown()
        {
            base.ShutDown();

            if( m_IsInitialized )
            Uninitialize();

            m_IsInitialized = false;
        } // ShutDown

        /// <summary>
        /// General parameters can be sent only while the reported mode is Uninitialized; in any
        /// other mode this throws before the command is built. Every value is sent as a float, so
        /// doubles keep only about seven significant digits.
        /// </summary>
        public override void SetGeneralParams()
        {
            CheckLock();

            if( Mode != A.Modes.ModeUninitialized )
                throw new ScannerException( (int)A.Errs.GeneralParamsSetWhenNotInitialized );

            var cmd = new Command( (int)A.PC.PCGeneralParams );

            cmd.AddParameter( (int)A.GeneralParams.MotorPowerLimit, ( float )GeneralParams.MotorPowerLimit );
            cmd.AddParameter( (int)A.GeneralParams.EncoderResolution, ( float )GeneralParams.EncoderResolution );
            cmd.AddParameter( (int)A.GeneralParams.EncoderZeroPosition, ( float )GeneralParams.EncoderZeroPosition );
            cmd.AddParameter( (int)A.GeneralParams.FollowingErrorTolerance, ( float )GeneralParams.FollowingErrorTolerance );
            cmd.AddParameter( (int)A.GeneralParams.MotorPowerTimeConstant, ( float )GeneralParams.MotorPowerTimeConstant );
            cmd.AddParameter( (int)A.GeneralParams.FollowingErrorTimeConstant, ( float )GeneralParams.FollowingErrorTimeConstant );
            cmd.AddParameter( (int)A.GeneralParams.ElmoGainRatio, ( float )GeneralParams.ElmoGainRatio );

            m_CmdManager.Send( cmd );
        } // SetGeneralParams

        /// <summary>
        /// Sends the gains held locally, so changes made by Configure, ConfigureEx or direct edits
        /// of PIDParams reach the device only when this runs.
        /// </summary>
        public override void SetPIDParams()
        {
            var cmd = new Command( (int)A.PC.PCPIDParams );

            cmd.AddParameter( (int)A.PIDParams.DACLimit, ( float )PIDParams.DACLimit );
            cmd.AddParameter( (int)A.PIDParams.KP, ( float )PIDParams.KP );
            cmd.AddParameter( (int)A.PIDParams.KD, ( float )PIDParams.KD );
            cmd.AddParameter( (int)A.PIDParams.KI, ( float )PIDParams.KI );
            cmd.AddParameter( (int)A.PIDParams.KILimit, ( float )PIDParams.KILimit );
            m_CmdManager.Send( cmd );
        } // SetPIDParams

        /// <summary>
        /// Configure does not load SysIDParams, so these are whatever the object holds, starting
        /// from the values a new SysIDParamsClass instance has. SysIDType is sent in its own type
        /// rather than cast to float.
        /// </summary>
        public void SetSysIDParams()
        {
            var cmd = new Command( (int)A.PC.PCSysIDParams );

            cmd.AddParameter( (int)A.SysIDParams.Amp, ( float )SysIDParams.Amp );
            cmd.AddParameter( (int)A.SysIDParams.FStart, ( float )SysIDParams.FStart );
            cmd.AddParameter( (int)A.SysIDParams.FStop, ( float )SysIDParams.FStop );
            cmd.AddParameter( (int)A.SysIDParams.SweepTime, ( float )SysIDParams.SweepTime );
            cmd.AddParameter( (int)A.SysIDParams.SysIDType, SysIDParams.SysIDType );
            cmd.AddParameter( (int)A.SysIDParams.SysIDZero, ( float )SysIDParams.SysIDZero );
            m_CmdManager.Send( cmd );
        } // SetSysIDParams

        /// <summary>
        /// SkippedLines is sent as an integer; every other value is cast to float.
        /// </summary>
        public void SetFFParams()
        {
            var cmd = new Command( (int)A.PC.PCFFParams );

            cmd.AddParameter( (int)A.FFParams.SurfaceSlope, ( float )FFParams.SurfaceSlope );
            cmd.AddParameter( (int)A.FFParams.TargetAmp, ( float )FFParams.TargetAmp );
            cmd.AddParameter( (int)A.FFParams.DriveAmp, ( float )FFParams.DriveAmp );
            cmd.AddParameter( (int)A.FFParams.DrivePhase, ( float )FFParams.DrivePhase );
            cmd.AddParameter( (int)A.FFParams.AllowedHoldPercentage, ( float )FFParams.AllowedHoldPercentage );
            cmd.AddParameter( (int)A.FFParams.FocusErrorTolerance, ( float )FFParams.FocusErrorTolerance);
            cmd.AddParameter( (int)A.FFParams.TransitionCorrectionSpec, ( float )FFParams.TransitionCorrectionSpec );

            cmd.AddParameter( (int)A.FFParams.SkippedLines, FFParams.SkippedLines );
            m_CmdManager.Send( cmd );
        } // SetFFParams

        /// <summary>
        /// Sends one StartIndex followed by Length drive values taken from FFDriveTable starting at
        /// start, each under the repeated FFDrive key. With start 10 and Length 3, the command
        /// holds index 10 and then entries 10, 11 and 12. start + Length must not exceed
        /// FFDriveTable.Count, or the list indexer throws before anything is sent. A Length of 0
        /// sends only the index.
        /// </summary>
        public void SetFFDriveParams( int start, int Length )
        {

            CheckLock();

            var cmd = new Command((int)A.PC.PCFFDriveParams);

            cmd.AddParameter((int)A.FFDriveParams.StartIndex, (float)start);
            for (int i = 0; i < Length; i++)
            {
                  cmd.AddParameter((int)A.FFDriveParams.FFDrive, (float)FFDriveTable[start+i]);
            }
           m_CmdManager.Send( cmd );
        } // SetFFDriveParams

        public override void SetPIDHomeParams()
        {
            var cmd = new Command( (int)A.PC.PCPIDHomeParams );

            cmd.AddParameter( (int)A.PIDHomeParams.DACLimitHome, ( float )PIDHomeParams.DACLimit );
            cmd.AddParameter( (int)A.PIDHomeParams.KPHome, ( float )PIDHomeParams.KP );
            cmd.AddParameter( (int)A.PIDHomeParams.KDHome, ( float )PIDHomeParams.KD );
            m_CmdManager.Send( cmd );
        } // SetPIDHomeParams

        /// <summary>
        /// Move also reads the local MaxVelocity to size its timeout, so the local value and the
        /// value sent here should agree.
        /// </summary>
        public override void SetTrajectoryParams()
        {
            var cmd = new Command( (int)A.PC.PCTrajectoryParams );

            cmd.AddParameter( (int)A.TrajectoryParams.A, ( float )TrajectoryParams.MaxAcceleration );
            cmd.AddParameter( (int)A.TrajectoryParams.V, ( float )TrajectoryParams.MaxVelocity );

            m_CmdManager.Send( cmd );
        } // SetTrajectoryParams

        public override void SetTrajectoryHomeParams()
        {
            var cmd = new Command( (int)A.PC.PCTrajectoryHomeParams );

            cmd.AddParameter( (int)A.TrajectoryHomeParams.AHome, ( float )TrajectoryHomeParams.MaxAcceleration );
            cmd.AddParameter( (int)A.TrajectoryHomeParams.VHome, ( float )TrajectoryHomeParams.MaxVelocity );

            m_CmdManager.Send( cmd );
        } // SetTrajectoryHomeParams

        /// <summary>
        /// Sends the current TargetPosition along with the completion settings. Move(double) and
        /// MoveRelative call this before Move, while Move() on its own relies on whichever target
        /// was last sent.
        /// </summary>
        public override void SetMoveParams()
        {
            var cmd = new Command( (int)A.PC.PCMoveParams );

            cmd.AddParameter( (int)A.MoveParams.TargetPosition, ( float )MoveParams.TargetPosition );
            cmd.AddParameter( (int)A.MoveParams.MoveCompletionTolerance, ( float )MoveParams.MoveCompletionTolerance );
            cmd.AddParameter( (int)A.MoveParams.MoveCompletionSettlingTime, ( float )MoveParams.MoveCompletionSettlingTime );

            m_CmdManager.Send( cmd );
        } // SetMoveParams

        /// <summary>
        /// Sends the IsDepthScan flag as stored in AFScanParams; the slot overload below derives it
        /// from the slot instead.
        /// </summary>
        public override void SetScanParams()
        {
            var cmd = new Command((int)A.PC.PCScanParams);

            cmd.AddParameter((int)A.ScanParams.IsDepthScan, AFScanParams.IsDepthScan);
            m_CmdManager.Send(cmd);
        } // SetScanParams

        /// <summary>
        /// Converts the slot's bool into 1 or 0 for the device.
        /// </summary>
        public override void SetScanParams( SlotClass slot )
        {
            var cmd = new Command((int)A.PC.PCScanParams);
            if (slot.IsDepthScan)
            {
                cmd.AddParameter((int)A.ScanParams.IsDepthScan, (int) 1);
            }
            else
            {
                cmd.AddParameter((int)A.ScanParams.IsDepthScan, (int) 0);
            }
            m_CmdManager.Send(cmd);
        } // SetScanParams

        /// <summary>
        /// DepthScanLines is sent as an integer; increment, start and stop are sent as floats.
        /// </summary>
        public void SetDepthScanParams()
        {
            var cmd = new Command((int)A.PC.PCDepthScanParams);

            cmd.AddParameter((int)A.DepthScanParams.DepthScanLines, AFDepthScanParams.DepthScanLines);
            cmd.AddParameter((int)A.DepthScanParams.DepthScanInc, (float)AFDepthScanParams.DepthScanInc);
            cmd.AddParameter((int)A.DepthScanParams.DepthScanStart, (float)AFDepthScanParams.DepthScanStart);
            cmd.AddParameter((int)A.DepthScanParams.DepthScanStop, (float)AFDepthScanParams.DepthScanStop);

            m_CmdManager.Send(cmd);
        } // SetDepthScanParams

        /// <summary>
        /// Sends the full focus block, including PSDTargetPosition. Configure does not load that
        /// value, so it holds whatever was last assigned.
        /// </summary>
        public override void SetFocusParams()
        {
            var cmd = new Command( (int)A.PC.PCFocusParams );
            cmd.AddParameter( (int)A.FocusParams.PSDSlope, ( float )AFFocusParams.PSDSlope );
            cmd.AddParameter( (int)A.FocusParams.PSDIntercept, ( float )AFFocusParams.PSDIntercept );
            cmd.AddParameter( (int)A.FocusParams.PSDLowOffset, ( float )AFFocusParams.PSDLowOffset );
            cmd.AddParameter( (int)A.FocusParams.PSDHighOffset, ( float )AFFocusParams.PSDHighOffset );
            cmd.AddParameter( (int)A.FocusParams.PSDThreshold, ( float )AFFocusParams.PSDThreshold );
            cmd.AddParameter( (int)A.FocusParams.RampTime, ( float )AFFocusParams.RampTime );
            cmd.AddParameter( (int)A.FocusParams.PSDTargetPosition, ( float ) AFFocusParams.PSDTargetPosition );
            cmd.AddParameter( (int)A.FocusParams.BestFocusPSDValue, ( float )AFFocusParams.BestFocusPSDValue );
            m_CmdManager.Send( cmd );
        } // SetFocusParams
        
        /// <summary>
        /// The command carries only the best-focus entry: 0.0 for a depth-scan slot, and the
        /// configured BestFocusPSDValue otherwise.
        /// </summary>
        public override void SetFocusParams(SlotClass slot)
        {
            var cmd = new Command((int)A.PC.PCFocusParams);
            if (slot.IsDepthScan)
            {
                cmd.AddParameter((int)A.FocusParams.BestFocusPSDValue, (float)0.0);
            }
            else
            {
                cmd.AddParameter((int)A.FocusParams.BestFocusPSDValue, (float)AFFocusParams.BestFocusPSDValue);
            }
            m_CmdManager.Send(cmd);
        } // SetFocusParams

        /// <summary>
        /// Focus, FeedForward, Hold, SysID, Constant, OpenLoop and EndScan return as soon as the
        /// request is sent; they do not wait for the device to report the new mode.
        /// </summary>
        public void Focus()
        {
            CheckLock();

            ChangeMode( A.Modes.ModeFocus );
        } // Focus

        public void FeedForward()
        {
            CheckLock();

            ChangeMode( A.Modes.ModeFeedForward );
        } // FeedForward

        public override void Hold()
        {
            CheckLock();

            ChangeMode( A.Modes.ModeHold );
        } // Hold
                   
        public void SysID()
        {
            CheckLock();

            ChangeMode( A.Modes.ModeSysID );
        } // SysID

        public override void Move()
        {
            CheckLock();

            // The limits are those last reported by status. The exception value is in micrometres,
            // so a target of 0.0025 is reported as 2500.
            if( ( MoveParams.TargetPosition > GeneralParams.HighMotionLimit) || 
                ( MoveParams.TargetPosition < GeneralParams.LowMotionLimit ) )
            {
                throw new ScannerException( (int)A.Errs.MoveTargetPositionOutsideMotionLimits, MoveParams.TargetPosition * 1e6);
            } // if

            // The timeout is the larger of twice the full travel span divided by MaxVelocity and
            // the configured AFMove value. With limits 0 and 0.004 and MaxVelocity 0.002, the
            // first term is 2 * 0.004 / 0.002 = 4.
            var timeout = new HWTimeOut( Math.Max( 2 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit) / TrajectoryParams.MaxVelocity, m_ScannerTimeOut.AFMove ), 
                                         (int)A.Errs.MoveMethodTimedOut );

            Logger.Instance.Log( (int)A.Info.BeginMove, MoveParams.TargetPosition * 1e6 );

            ChangeMode( A.Modes.ModeMove );

            // Each pass waits up to one second for a status update and then checks the timeout, so
            // a stalled device throws within about a second after the limit. The loop ends when
            // status reports Hold; if the mode never returns to Hold, only the timeout exception
            // ends it.
            do
            {
                m_StatusUpdEvt.WaitOne( 1000 );

                timeout.CheckTimeOut();
            }
            while( Mode != A.Modes.ModeHold );

            Logger.Instance.Log( (int)A.Info.EndMove );
        } // Move

        /// <summary>
        /// Stores the target, sends it, and then runs the checked, blocking Move().
        /// </summary>
        public override void Move( double targetPosition )
        {
            CheckLock();

            MoveParams.TargetPosition = targetPosition; 
            SetMoveParams();
            Move();
        } // Move

        /// <summary>
        /// The target is built from the last reported CurrentPosition. At 0.001, a distance of
        /// -0.0004 gives 0.0006, which Move() then checks against the motion limits.
        /// </summary>
        public override void MoveRelative( double distance )
        {
            CheckLock();

            MoveParams.TargetPosition = CurrentPosition + distance;
            SetMoveParams();
            Move();
        } // MoveRelative

        /// <summary>
        /// Only checks the lock; no command is sent.
        /// </summary>
        public override void BeginScan()
        {
            CheckLock();
        } // BeginScan

        public override void Home()
        {
            CheckLock();

            Logger.Instance.Log( (int)A.Info.BeginHome );

            ChangeMode( A.Modes.ModeHome ); // CheckLock not run here

            // The timer starts after the mode request is sent and uses the fixed AFHome setting,
            // not a value derived from the travel span.
            var timeout = new HWTimeOut( m_ScannerTimeOut.AFHome, (int)A.Errs.HomeMethodTimedOut );

            // Homing ends when status reports OpenLoop, not Hold.
            do
            {
                m_StatusUpdEvt.WaitOne( 1000 );

                timeout.CheckTimeOut();
            }
            while( Mode != A.Modes.ModeOpenLoop );

            Logger.Instance.Log( (int)A.Info.EndHome );

            // After homing, the reported limits must span at least the configured TravelRange.
            // Limits of -0.001 and 0.0015 span 0.0025, so with a TravelRange of 0.003 this throws
            // and reports 2500 um.
            if( ( HighMotionLimit - LowMotionLimit ) < GeneralParams.TravelRange )
                throw new ScannerException( (int)A.Errs.HomeInsufficientTravel, ( HighMotionLimit - LowMotionLimit ) * 1e6 );

            Log( LogMsg.LogLevel.Debug, string.Format( "Autofocus low motion limit set to {0}", GeneralParams.LowMotionLimit ) );
            Log( LogMsg.LogLevel.Debug, string.Format( "Autofocus high motion limit set to {0}", GeneralParams.HighMotionLimit ) );

            Logger.Instance.Log( (int)A.Info.EndHome );
        } // Home

        /// <summary>
        /// CheckStateTransition allows this from every mode, but ChangeMode still requires
        /// m_IsInitialized.
        /// </summary>
        public override void Uninitialize()
        {
            CheckLock();

            ChangeMode( A.Modes.ModeUninitialized );
        } // Uninitialize

        /// <summary>
        /// Accepted only while the reported mode is Uninitialized.
        /// </summary>
        public void Constant()
        {
            CheckLock();

            ChangeMode( A.Modes.ModeConstant );
        } // Constant

        public override void OpenLoop()
        {
            CheckLock();

            ChangeMode( A.Modes.ModeOpenLoop );
        } // OpenLoop

        public override Agilent.MicroArrayScanner.UtilLib.Lexicon.SS GetID()
        {
            return( Agilent.MicroArrayScanner.UtilLib.Lexicon.SS.SSAutoFocus );
        } // GetID

        /// <summary>
        /// Throws UnknownPosition for any key not loaded by Configure; the message names the key
        /// through m_Lex.
        /// </summary>
        public override double Position( int byteCode )
        {
            if( !m_Positions.ContainsKey( byteCode ) )
                throw new ScannerException( (int)A.Errs.UnknownPosition, m_Lex[byteCode].FQName );

            return( m_Positions[ byteCode ] );
        } // Position

        /// <summary>
        /// Sets a continuously updated position.  Ex: Set Platen Home to location where auto focus is set.
        /// </summary>
        public override void SetPosition( int byteCode, double position )
        {
            // Only replaces existing entries; an unknown key throws instead of adding a new
            // position.
            if( !m_Positions.ContainsKey( byteCode ) )
                throw new ScannerException( (int)A.Errs.UnknownPosition, m_Lex[byteCode].FQName );

            m_Positions[byteCode] = position;
        } // SetPosition

        public void EndScan()
        {
            CheckLock();

            // Sends the same request as Hold.
            ChangeMode( A.Modes.ModeHold );
        } // EndScan

        /// <summary>
        /// Returns the amplitude and phase of the first table row whose frequency is strictly above
        /// m_freq, with no interpolation. With frequencies 10, 20 and 30, a request for 15 picks
        /// the row for 20, and a request for 20 picks 30. For a request at or above the last
        /// frequency no row matches, and m_Amp and m_Phase keep the values the caller passed in.
        /// </summary>
        public void GetFreqResp(double m_freq, ref double m_Amp, ref double m_Phase)
        {
            // An empty table, as left by a missing or unreadable file, yields fixed fallback
            // values.
            if (FreqTable.Count < 1)
            {
                m_Amp = 0.0264;
                m_Phase = -14;
                return;
            }

            for (int i = 0; i < FreqTable.Count; i++)
            {
                if (FreqTable[i] > m_freq)
                {
                    m_Amp = AmpTable[i];
                    m_Phase = PhaseTable[i];
                    return;
                }
            }
        }

        /// <summary>
        /// Registers message templates keyed by the Info and Errs codes used in this class. {0} and
        /// {1} are filled from the extra arguments given with a code, such as the target in
        /// micrometres for BeginMove or both modes for IllegalModeChange. Fault messages are logged
        /// at Warning level.
        /// </summary>
        [ScannerMethod( LogMsgBuilder=true )]
        public static void  BuildLogMsgs()
        {
            LogMsg.LogScope scope      = LogMsg.LogScope.Subsystem;
            LogMsg.LogLevel infoLevel  = LogMsg.LogLevel.Info;
            LogMsg.LogLevel errorLevel = LogMsg.LogLevel.Warning;

            //
            // INFORMATIONAL MESSAGES
            //
            LogMsgs.Add( new LogMsg(    infoLevel, scope,(int)A.Info.BeginMove,
                                        "Begin autofocus move to target position {0:F2} um" ) );

            LogMsgs.Add( new LogMsg(    infoLevel, scope,(int)A.Info.EndMove,
                                        "End autofocus move" ) );

            LogMsgs.Add( new LogMsg(    infoLevel, scope,(int)A.Info.ChangeMode,
                                        "Placing autofocus into mode '{0}'" ) );

            LogMsgs.Add( new LogMsg(    infoLevel, scope,(int)A.Info.BeginHome,
                                        "Begin autofocus home" ) );

            LogMsgs.Add( new LogMsg(    infoLevel, scope,(int)A.Info.EndHome,
                                        "End autofocus home" ) );

            //
            // FAULT MESSAGES
            //
            LogMsgs.Add( new LogMsg(    errorLevel, scope,(int)A.Errs.MoveTargetPositionOutsideMotionLimits,
                                        "Failed to move autofocus: Target position {0:F2} um is outside motion limits" ) );

            LogMsgs.Add( new LogMsg(    errorLevel, scope,(int)A.Errs.IllegalScanParams,
                                        "Scan trajectory cannot be executed: {0}" ) );

            LogMsgs.Add( new LogMsg(    errorLevel, scope,(int)A.Errs.MoveMethodTimedOut,
                                        "Failed to move autofocus: Method timed out" ) );

            LogMsgs.Add( new LogMsg(    errorLevel, scope,(int)A.Errs.MoveUnexpectedModeChange,
                                        "Failed to move autofocus: Mode unexpectedly changed to '{0}'" ) );

            LogMsgs.Add( new LogMsg(    errorLevel, scope, (int)A.Errs.HomeMethodTimedOut,
                                        "Failed to home autofocus: Method timed out" ) );

            LogMsgs.Add( new LogMsg(    errorLevel, scope, (int)A.Errs.HomeUnexpectedModeChange,
                                        "Failed to home autofocus: Mode unexpectedly changed to '{0}'" ) );

            LogMsgs.Add( new LogMsg(    errorLevel, scope, (int)A.Errs.HomeInsufficientTravel,
                                        "Autofocus did not travel through the expected range while homing: " +
                                        "Travel was {0:F2} um" ) );

            LogMsgs.Add( new LogMsg(    errorLevel, scope, (int)A.Errs.ModeChangeWhenNotConfigured,
                                        "Illegal autofocus mode change: Stage is not configured" ) );

            LogMsgs.Add( new LogMsg(    errorLevel, scope, (int)A.Errs.IllegalModeChange,
                                        "Illegal autofocus mode change: Current mode '{0}'; requested mode '{1}'") );

            LogMsgs.Add( new LogMsg(    errorLevel, scope, (int)A.Errs.GeneralParamsSetWhenNotInitialized,
                                        "Cannot set General params: Mode != ModeUnitialized" ) );

            LogMsgs.Add( new LogMsg(    errorLevel, scope, (int)A.Errs.UnknownPosition,
                                        "Error retrieving Position: '{0}' was not loaded from the configuration file" ) );
        } // BuildLogMsgs()

        /// <summary>
        /// Builds comma-separated lines of the form section,name,value: first the parameter blocks,
        /// then one Positions line per key, then the status values, each read under its own lock.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();


            builder.AppendLine( Utils.Prepend( "PIDParams", PIDParams.ToString() ) );
            builder.AppendLine( Utils.Prepend( "PIDHomeParams", PIDHomeParams.ToString() ) );
            builder.AppendLine( Utils.Prepend( "ScanParams", AFScanParams.ToString() ) );
            builder.AppendLine( Utils.Prepend( "FocusParams", AFFocusParams.ToString() ) );
            builder.AppendLine( Utils.Prepend( "DepthScanParams", AFDepthScanParams.ToString() ) );
            builder.AppendLine( Utils.Prepend( "TrajectoryParams", TrajectoryParams.ToString() ) );
            builder.AppendLine( Utils.Prepend( "TrajectoryHomeParams", TrajectoryHomeParams.ToString() ) );
            builder.AppendLine( Utils.Prepend( "GeneralParams", GeneralParams.ToString() ) );
            builder.AppendLine( Utils.Prepend( "MoveParams", MoveParams.ToString() ) );
            builder.AppendLine( Utils.Prepend( "SysIDParams", SysIDParams.ToString() ) );

            foreach( int k in m_Positions.Keys )
                builder.AppendLine( string.Format( "Positions,{0},{1}", m_Lex[k].ParamName, m_Positions[k].ToString() ) );

            builder.AppendLine( "Status,Mode," + Mode.ToString() );
            builder.AppendLine( "Status,SubState," + SubState.ToString() );
            builder.AppendLine( "Status,CurrentPosition," + CurrentPosition.ToString() );
            builder.AppendLine( "Status,LowMotionLimit," + LowMotionLimit.ToString() );
            builder.AppendLine( "Status,HighMotionLimit," + HighMotionLimit.ToString() );
            builder.AppendLine( "Status,AveragePower," + AveragePower.ToString() );
            builder.AppendLine( "Status,MaxFollowingError," + MaxFollowingError.ToString() );
            builder.AppendLine( "Status,DSPExecError," + DSPExecError.ToString() );

            // TrimEnd with an empty array trims trailing whitespace, which removes the newline
            // left by the last AppendLine.
            return builder.ToString().TrimEnd( new char[] { } );
        } // ToString

        /// <summary>
        /// Copies values from m_MyStatus into the locked status properties after the base refresh.
        /// Each assignment takes the lock separately, so a reader may see a mix of old and new
        /// values while an update is in progress. This is the only place in the class where Mode is
        /// written, and the polling loops in Move and Home wait on that change.
        /// </summary>
        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();

            DSPExecError = ( A.DSPExecErrorCodes )m_MyStatus.GetIntValue( (int)A.Errors.LastErrorCode );
            Mode = ( A.Modes )m_MyStatus.GetIntValue( (int)A.Mode.Mode );
            SubState = ( A.SubStates )m_MyStatus.GetIntValue( (int)A.SubState.SubState );

            CurrentPosition = m_MyStatus.GetFloatValue( (int)A.MoveParams.CurrentPosition );
            CurrentPSDPosition = m_MyStatus.GetFloatValue((int)A.FocusParams.PSDCurrentPosition);
            FocusPercentage = m_MyStatus.GetFloatValue( (int)A.FocusParams.FocusPercentage );

            // Device-reported limits overwrite the GeneralParams values on every update.
            LowMotionLimit = m_MyStatus.GetFloatValue( (int)A.GeneralParams.LowMotionLimit );
            HighMotionLimit = m_MyStatus.GetFloatValue( (int)A.GeneralParams.HighMotionLimit );
            AveragePower = m_MyStatus.GetFloatValue( (int)A.Monitors.AveragePower );
            MaxFollowingError = m_MyStatus.GetFloatValue( (int)A.Monitors.MaxFollowingError );
            PSDRawPosition = m_MyStatus.GetFloatValue((int)A.Monitors.PSD_RawPosition);
            PSDValueAPlusB = m_MyStatus.GetFloatValue((int)A.Monitors.PSD_APlusB);
        } // GetStatusUpdate
        /// <summary>
        /// Reads a tab-delimited text file whose first line names the columns. For each later line,
        /// it appends the value in the column named RequiredColumns[0] to ActualPostion, [1] to
        /// PSD1 and [2] to PSD3. A value that fails to parse under the current culture is stored as
        /// 0.0, so the rows stay aligned. With header Phase, Freq, Amp and a row of -5, 100, 0.3,
        /// the lists receive 100, 0.3 and -5.
        /// </summary>
        private void ProcessOutputfile(string filename, List<double> ActualPostion, List<double> PSD1, List<double> PSD3, string[] RequiredColumns)
        {
            char splitter = '\t';                        // Tab Delimited file
            TextReader Reader = null;

            try
            {
                Reader = new StreamReader(filename);

                // In an empty file ReadLine returns null and Split throws, which lands in the
                // catch with all lists still empty.
                string[] headerline = Reader.ReadLine().Split(splitter);

                Int32 Lineindex = 1;

                // Peek returns -1 at the end of the file, which ends the loop.
                while (Reader.Peek() > 0)
                {
                    Lineindex = Lineindex + 1;
                    string[] components = Reader.ReadLine().Split(splitter);
                    // Each field is paired with the header name at the same position, so a data
                    // line must not have more fields than the header; extra fields throw and end
                    // reading through the catch below.
                    for (int i = 0; i < components.Length; i++)
                    {
                        if (headerline[i] == RequiredColumns[0])
                        {
                            double tmpvalue;
                            if (Double.TryParse(components[i], out tmpvalue))
                                ActualPostion.Add(tmpvalue);
                            else
                                ActualPostion.Add(0.0);
                        }
                        if (headerline[i] == RequiredColumns[1])
                        {
                            double tmpvalue;
                            if (Double.TryParse(components[i], out tmpvalue))
                                PSD1.Add(tmpvalue);
                            else
                                PSD1.Add(0.0);

                        }
                        if (headerline[i] == RequiredColumns[2])
                        {
                            double tmpvalue;
                            if (Double.TryParse(components[i], out tmpvalue))
                                PSD3.Add(tmpvalue);
                            else
                                PSD3.Add(0.0);
                        }   
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or a short header, ends reading quietly, and
                // rows added before the failure stay in the lists.
                return;
            }
            finally
            {
                // Reader stays null if the StreamReader constructor failed, and the close is then
                // skipped.
                if (Reader != null)
                    Reader.Close();
            }
        }
    } // AutoFocusClass
} // Agilent.MicroArrayScanner.SubSysLib
