/*
 * Drives one motorised stage axis by sending parameter and mode commands through m_CmdManager and
 * reading back its cached status. Configure loads every setting from a Config, Init pushes those
 * settings to the stage, and then Home, Move, BeginScan and EndScan change its mode. Each mode
 * change first passes a table of allowed transitions. Blocking operations send a mode, then wait
 * on m_StatusUpdEvt until GetStatusUpdate reports the target mode, or until an HWTimeOut throws.
 * Before a scan, the jerk-limited turnaround distances are worked out from the trajectory limits
 * and checked against the motion limits, which also yields the scan frequency and half length.
 */
using System;
using System.Linq;
using System.Text;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.LogLib;
using Lx = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using FastStage = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage;

namespace Agilent.MicroArrayScanner.SubSysLib
{
	/// <summary>
	/// Adds the axis-specific commands, status fields and scan-geometry checks to the shared
	/// MotionStage machinery (lock checks, status event, position table, timeouts).
	/// </summary>
	public sealed class FastStageClass : MotionStage
	{
		/// <summary>
		/// Created once and handed out by reference through SysIDParams; SetSysIDParams sends
		/// whatever values it holds at the time of the call.
		/// </summary>
		SysIDParamsClass m_SysIDParams = new SysIDParamsClass();
		/// <summary>
		/// Filled from the slot's scan protocol by SetScanParams(slot), then read by
		/// SetScanParams(), SetGlassLimits, CheckScanTrajectory and CheckProtocol.
		/// </summary>
		FSScanParamsClass m_FSScanParams = new FSScanParamsClass();

		/// <summary>
		/// Holds the last mode reported by the stage, not the last one requested. It starts as
		/// ModeUninitialized until the first status update.
		/// </summary>
		FastStage.Modes m_Mode = FastStage.Modes.ModeUninitialized;
		FastStage.SubStates m_SubState; // cached FQChoice value
		/// <summary>
		/// Status fields below are written only by GetStatusUpdate through the private setters and
		/// are guarded by m_StatusLock, so readers see whole values.
		/// </summary>
		double m_CurrentPosition;
		FastStage.DSPExecErrorCodes m_DSPExecError = FastStage.DSPExecErrorCodes.NoError; // cached FQChoice value

		float m_AveragePower;
		double m_MaxFollowingError;


		public SysIDParamsClass SysIDParams
		{
			get { return m_SysIDParams; }
		}

		public FSScanParamsClass FSScanParams
		{
			get { return m_FSScanParams; }
		}

		/// <summary>
		/// Border widths extend the scanned region on each side before the turnaround distance is
		/// added; CheckScanTrajectory uses them to place the low and high turnaround points.
		/// </summary>
		public double LowScanBorderWidth { get; set; }
		public double HighScanBorderWidth { get; set; }
		/// <summary>
		/// Added to the protocol's line count in SetScanParams(slot), so the stage runs this many
		/// more lines than the protocol asks for.
		/// </summary>
		public int ExtraScanLines { get; set; }

		/// <summary>
		/// Set only by CheckScanTrajectory or CheckProtocol; they stay 0 until one of those runs
		/// successfully.
		/// </summary>
		public double ScanFreq { get; private set; }
		public double FSHalfLength { get; private set; }
		public double PointsPer2Lines { get; private set; }


		/// <summary>
		/// Polling loops in Move, Home and EndScan read this repeatedly, so it changes only when a
		/// status update arrives, never when a command is sent.
		/// </summary>
		public FastStage.Modes Mode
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

		public FastStage.SubStates SubState
		{
			get 
			{
				lock (m_StatusLock)
				{
					return m_SubState;
				}
			}
			private set
			{
				lock (m_StatusLock)
				{
					m_SubState = value;
				}
			}
		}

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

		/// <summary>
		/// Stored in GeneralParams rather than in a field of this class, so the status update
		/// overwrites the limits that Move and CheckScanTrajectory test against.
		/// </summary>
		public double LowMotionLimit
		{
			get
			{
				lock (m_StatusLock)
				{
					return GeneralParams.LowMotionLimit;
				}
			}
			private set
			{
				lock (m_StatusLock)
				{
					GeneralParams.LowMotionLimit = value;
				}
			}
		}

		public double HighMotionLimit
		{
			get
			{
				lock (m_StatusLock)
				{
					return GeneralParams.HighMotionLimit;
				}
			}
			private set
			{
				lock (m_StatusLock)
				{
					GeneralParams.HighMotionLimit = value;
				}
			}
		}

		public FastStage.DSPExecErrorCodes DSPExecError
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

		public float AveragePower
		{
			get
			{
				lock (m_StatusLock)
				{
					return m_AveragePower;
				}
			}
			private set
			{
				lock (m_StatusLock)
				{
					m_AveragePower = value;
				}
			}
		}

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
		/// MaxScanVelocity is the normal scan speed; SetScanParams(slot) copies one of these two
		/// values into TrajectoryParams.MaxVelocity depending on the protocol.
		/// </summary>
		public double MaxScanVelocity { get; set; }
		public double MaxScanVelocityForHiSensitivity { get; set; }

		/// <summary>
		/// Defaults let GetTurnAroundTime give a result before Configure runs. For example, with
		/// A=100, J=40000 and V=1 it returns 0.0225. ConfigureTrajectoryParams replaces all three
		/// values.
		/// </summary>
		public FastStageClass()
		{
			MaxScanVelocity = 1;
			MaxScanVelocityForHiSensitivity = 0.5;
			TrajectoryParams.MaxVelocity = MaxScanVelocity;
			TrajectoryParams.MaxAcceleration = 100;
			TrajectoryParams.MaxJerk = 40000;
		}

		/// <summary>
		/// Resets the stage's last-error register by writing NoError into it; the cached
		/// DSPExecError changes only at the next status update.
		/// </summary>
		public void ClearError()
		{
			Command cmd = new Command((int)FastStage.PC.PCDSPExecErrors);
			cmd.AddParameter((int)FastStage.Errors.LastErrorCode, (int)FastStage.DSPExecErrorCodes.NoError);
			m_CmdManager.Send(cmd);
		}

		/// <summary>
		/// Reads all settings in one pass. After this, mode changes are allowed, because
		/// CheckStateTransition throws until m_IsConfigured is set.
		/// </summary>
		public override void Configure(Config cfg)
		{
			GeneralParams.TravelRange = cfg.GetDouble( (int)FastStage.GeneralParams.TravelRange );
			GeneralParams.EncoderResolution = cfg.GetDouble( (int)FastStage.GeneralParams.EncoderResolution );
			GeneralParams.FollowingErrorTolerance = cfg.GetDouble( (int)FastStage.GeneralParams.FollowingErrorTolerance );
			GeneralParams.FollowingErrorTimeConstant = cfg.GetDouble( (int)FastStage.GeneralParams.FollowingErrorTimeConstant );
			GeneralParams.MotorPowerLimit = cfg.GetDouble( (int)FastStage.GeneralParams.MotorPowerLimit );
			GeneralParams.MotorPowerTimeConstant = cfg.GetDouble( (int)FastStage.GeneralParams.MotorPowerTimeConstant );

			ConfigureTrajectoryParams( cfg );
			ConfigureTrajectoryHomeParams( cfg );

			MoveParams.MoveCompletionTolerance = cfg.GetDouble( (int)FastStage.MoveParams.MoveCompletionTolerance );
			MoveParams.MoveCompletionSettlingTime = cfg.GetDouble( (int)FastStage.MoveParams.MoveCompletionSettlingTime );

			LowScanBorderWidth = cfg.GetDouble( (int)FastStage.ScanParams.LowScanBorderWidth );
			HighScanBorderWidth = cfg.GetDouble( (int)FastStage.ScanParams.HighScanBorderWidth );
			ExtraScanLines = cfg.GetInt( (int)FastStage.ScanParams.ExtraScanLines );
			MaxScanVelocityForHiSensitivity = cfg.GetDouble((int)FastStage.ScanParams.MaxVelocityForHiSensitivity);

			// Cleared first so a repeated Configure starts from an empty table. Only the four
			// positions added here can later be read or overwritten by Position and SetPosition.
			m_Positions.Clear();
			m_Positions.Add( (int)FastStage.Positions.Park, cfg.GetDouble( (int)FastStage.Positions.Park ) );
			m_Positions.Add( (int)FastStage.Positions.SlideLoad, cfg.GetDouble( (int)FastStage.Positions.SlideLoad ) );
			m_Positions.Add((int)FastStage.Positions.Datum, cfg.GetDouble((int)FastStage.Positions.Datum));
			m_Positions.Add((int)FastStage.Positions.FOVCenter, cfg.GetDouble((int)FastStage.Positions.FOVCenter));

			m_IsConfigured = true;

			// Published to ScanProtocolClass static members after the trajectory values are
			// loaded, so protocol calculations use this configuration. The turnaround time depends
			// on the A, J and V values read by ConfigureTrajectoryParams above.
			ScanProtocolClass.FSTurnAroundTime = GetTurnAroundTime();
			ScanProtocolClass.FSMaxVelocity = TrajectoryParams.MaxVelocity;
			ScanProtocolClass.FSMaxVelocityForHiSensitivity = MaxScanVelocityForHiSensitivity;
			ScanProtocolClass.FSExtraScanLines = ExtraScanLines;
		}

		/// <summary>
		/// Loads both the normal and the scan PID gains. The configured V becomes both
		/// MaxScanVelocity and the active trajectory velocity.
		/// </summary>
		public override void ConfigureTrajectoryParams( Config cfg )
		{
			PIDParams.DACLimit = cfg.GetDouble( (int)FastStage.PIDParams.DACLimit );
			PIDParams.KP = cfg.GetDouble( (int)FastStage.PIDParams.KP );
			PIDParams.KD = cfg.GetDouble( (int)FastStage.PIDParams.KD );
			PIDParams.KI = cfg.GetDouble( (int)FastStage.PIDParams.KI );
			PIDParams.KILimit = cfg.GetDouble( (int)FastStage.PIDParams.KILimit );
			PIDParams.C = cfg.GetDouble( (int)FastStage.PIDParams.C );
			PIDParams.AF = cfg.GetDouble( (int)FastStage.PIDParams.AF );
			PIDParams.VF = cfg.GetDouble( (int)FastStage.PIDParams.VF );
			PIDParams.KPScan = cfg.GetDouble( (int)FastStage.PIDParams.KPScan );
			PIDParams.KDScan = cfg.GetDouble( (int)FastStage.PIDParams.KDScan );

			MaxScanVelocity = cfg.GetDouble( (int)FastStage.TrajectoryParams.V );
			TrajectoryParams.MaxVelocity = MaxScanVelocity;
			TrajectoryParams.MaxAcceleration = cfg.GetDouble( (int)FastStage.TrajectoryParams.A );
			TrajectoryParams.MaxJerk = cfg.GetDouble( (int)FastStage.TrajectoryParams.J );
		}

		/// <summary>
		/// Home settings are kept apart from the normal ones; Move and EndScan also use
		/// TrajectoryHomeParams.MaxVelocity to size their timeouts.
		/// </summary>
		public override void ConfigureTrajectoryHomeParams( Config cfg )
		{
			// ControlHome
			PIDHomeParams.DACLimit = cfg.GetDouble( (int)FastStage.PIDHomeParams.DACLimitHome );
			PIDHomeParams.KP = cfg.GetDouble( (int)FastStage.PIDHomeParams.KPHome );
			PIDHomeParams.KD = cfg.GetDouble( (int)FastStage.PIDHomeParams.KDHome );

			// Trajectory Home
			TrajectoryHomeParams.MaxVelocity = cfg.GetDouble( (int)FastStage.TrajectoryHomeParams.VHome );
			TrajectoryHomeParams.MaxAcceleration = cfg.GetDouble( (int)FastStage.TrajectoryHomeParams.AHome );
		}

		/// <summary>
		/// Order matters. Uninitialize needs Configure to have run, since CheckStateTransition
		/// throws otherwise. SetGeneralParams throws unless the cached Mode reads
		/// ModeUninitialized. The remaining parameter sets are then sent, and the error register is
		/// cleared last.
		/// </summary>
		public override void Init()
		{
			base.Init();

			m_IsInitialized = true;

			Uninitialize();
			SetGeneralParams();
			SetPIDParams();
			SetPIDHomeParams();
			SetTrajectoryParams();
			SetTrajectoryHomeParams();
			SetMoveParams();
			ClearError();
		}

		/// <summary>
		/// Uninitialize is only sent when Init ran, so shutting down a stage that was never
		/// initialised sends no command.
		/// </summary>
		public override void ShutDown()
		{
			base.ShutDown();
			// go to the default state
			if ( m_IsInitialized ) Uninitialize();
			m_IsInitialized = false;
		}

		/// <summary>
		/// Limited to ModeUninitialized, going by the cached Mode, so these values can only be
		/// changed while the stage is not under closed-loop control.
		/// </summary>
		public override void SetGeneralParams()
		{
			CheckLock();
			if ( Mode != FastStage.Modes.ModeUninitialized ) throw new ScannerException( (int)FastStage.Errs.GeneralParamsSetWhenNotInitialized );

			Command cmd = new Command( (int)FastStage.PC.PCGeneralParams );
			// Every double is narrowed to float before sending, so values are sent with single
			// precision.
			cmd.AddParameter( (int)FastStage.GeneralParams.MotorPowerLimit, (float)GeneralParams.MotorPowerLimit );
			cmd.AddParameter( (int)FastStage.GeneralParams.EncoderResolution, (float)GeneralParams.EncoderResolution );
			cmd.AddParameter( (int)FastStage.GeneralParams.EncoderZeroPosition, (float)GeneralParams.EncoderZeroPosition );
			cmd.AddParameter( (int)FastStage.GeneralParams.FollowingErrorTolerance, (float)GeneralParams.FollowingErrorTolerance );
			cmd.AddParameter( (int)FastStage.GeneralParams.MotorPowerTimeConstant, (float)GeneralParams.MotorPowerTimeConstant );
			cmd.AddParameter( (int)FastStage.GeneralParams.FollowingErrorTimeConstant, (float)GeneralParams.FollowingErrorTimeConstant );

			m_CmdManager.Send( cmd );
		}

		public override void SetPIDParams()
		{
			CheckLock();
			Command cmd = new Command( (int)FastStage.PC.PCPIDParams );
			cmd.AddParameter( (int)FastStage.PIDParams.DACLimit, (float)PIDParams.DACLimit );
			cmd.AddParameter( (int)FastStage.PIDParams.KP, (float)PIDParams.KP );
			cmd.AddParameter( (int)FastStage.PIDParams.KD, (float)PIDParams.KD );
			cmd.AddParameter( (int)FastStage.PIDParams.KI, (float)PIDParams.KI );
			cmd.AddParameter( (int)FastStage.PIDParams.KILimit, (float)PIDParams.KILimit );
			cmd.AddParameter( (int)FastStage.PIDParams.C, (float)PIDParams.C );
			cmd.AddParameter( (int)FastStage.PIDParams.AF, (float)PIDParams.AF );
			cmd.AddParameter( (int)FastStage.PIDParams.VF, (float)PIDParams.VF );
			cmd.AddParameter( (int)FastStage.PIDParams.KDScan, (float)PIDParams.KDScan );
			cmd.AddParameter( (int)FastStage.PIDParams.KPScan, (float)PIDParams.KPScan );

			m_CmdManager.Send( cmd );
		}

        /// <summary>
        /// Sends the system-identification sweep settings that callers have set on SysIDParams; it
        /// does not check the mode.
        /// </summary>
        public void SetSysIDParams()
        {
            Command cmd = new Command((int)FastStage.PC.PCSysIDParams);
            cmd.AddParameter((int)FastStage.SysIDParams.Amp, (float)SysIDParams.Amp);
            cmd.AddParameter((int)FastStage.SysIDParams.FStart, (float)SysIDParams.FStart);
            cmd.AddParameter((int)FastStage.SysIDParams.FStop, (float)SysIDParams.FStop);
            cmd.AddParameter((int)FastStage.SysIDParams.SweepTime, (float)SysIDParams.SweepTime);
            cmd.AddParameter((int)FastStage.SysIDParams.SysIDType, SysIDParams.SysIDType);
            cmd.AddParameter((int)FastStage.SysIDParams.SysIDZero, (float)SysIDParams.SysIDZero);
            m_CmdManager.Send(cmd);
        }

		public override void SetPIDHomeParams()
		{
			CheckLock();
			Command cmd = new Command( (int)FastStage.PC.PCPIDHomeParams );
			cmd.AddParameter( (int)FastStage.PIDHomeParams.DACLimitHome, (float)PIDHomeParams.DACLimit );
			cmd.AddParameter( (int)FastStage.PIDHomeParams.KPHome, (float)PIDHomeParams.KP );
			cmd.AddParameter( (int)FastStage.PIDHomeParams.KDHome, (float)PIDHomeParams.KD );

			m_CmdManager.Send( cmd );
		}

		public override void SetTrajectoryParams()
		{
			CheckLock();
			Command cmd = new Command( (int)FastStage.PC.PCTrajectoryParams );
			cmd.AddParameter( (int)FastStage.TrajectoryParams.A, (float)TrajectoryParams.MaxAcceleration );
			cmd.AddParameter( (int)FastStage.TrajectoryParams.V, (float)TrajectoryParams.MaxVelocity );
			cmd.AddParameter( (int)FastStage.TrajectoryParams.J, (float)TrajectoryParams.MaxJerk );

			m_CmdManager.Send( cmd );
		}

		public override void SetTrajectoryHomeParams()
		{
			CheckLock();
			Command cmd = new Command( (int)FastStage.PC.PCTrajectoryHomeParams );
			cmd.AddParameter( (int)FastStage.TrajectoryHomeParams.AHome, (float)TrajectoryHomeParams.MaxAcceleration );
			cmd.AddParameter( (int)FastStage.TrajectoryHomeParams.VHome, (float)TrajectoryHomeParams.MaxVelocity );

			m_CmdManager.Send( cmd );
		}

		public override void SetMoveParams()
		{
			CheckLock();
			Command cmd = new Command( (int)FastStage.PC.PCMoveParams );
			cmd.AddParameter( (int)FastStage.MoveParams.TargetPosition, (float)MoveParams.TargetPosition );
			cmd.AddParameter( (int)FastStage.MoveParams.MoveCompletionTolerance, (float)MoveParams.MoveCompletionTolerance );
			cmd.AddParameter( (int)FastStage.MoveParams.MoveCompletionSettlingTime, (float)MoveParams.MoveCompletionSettlingTime );
			m_CmdManager.Send( cmd );
		}

		/// <summary>
		/// Copies the protocol's geometry, sends it, chooses the scan velocity and sends that too.
		/// It then checks feasibility with the velocity just chosen. The check runs after both
		/// sends, so an infeasible protocol throws with the new parameters already sent.
		/// </summary>
		public override void SetScanParams( SlotClass slot )
		{
			FSScanParams.NumScanPasses    = slot.ScanProtocol.NumScanPasses;
			FSScanParams.NumPixelsPerLine = slot.ScanProtocol.NumPixelsY;
			FSScanParams.LowScanRegionEdge = slot.ScanProtocol.LowScanRegionEdgeY;
			// Example: a protocol with 500 lines and ExtraScanLines = 4 sends 504 lines.
			FSScanParams.NumScanLines     = slot.ScanProtocol.NumScanLines + ExtraScanLines;
			FSScanParams.PixelSize        = slot.ScanProtocol.PixelSizeY;
			FSScanParams.HighGlassLimit   = slot.ScanProtocol.PackageAutofocusableRegionBottom;
			FSScanParams.LowGlassLimit    = slot.ScanProtocol.PackageAutofocusableRegionTop;
																								 
			SetScanParams();

			if (slot.ScanProtocol.IsHiSensitivityScan)
			{
				TrajectoryParams.MaxVelocity = MaxScanVelocityForHiSensitivity;
			}
			else
			{
				TrajectoryParams.MaxVelocity = MaxScanVelocity;
			}
			SetTrajectoryParams();

			// Check trajectory limits
			CheckScanTrajectory(FSScanParams);
		}

		/// <summary>
		/// Sends the values already in FSScanParams together with the two border widths; BeginScan
		/// resends this just before it starts scanning.
		/// </summary>
		public override void SetScanParams()
		{
			CheckLock();
			Command cmd = new Command( (int)FastStage.PC.PCScanParams );
			cmd.AddParameter((int)FastStage.ScanParams.NumScanPasses, FSScanParams.NumScanPasses);
			cmd.AddParameter((int)FastStage.ScanParams.NumPixelsPerLine, FSScanParams.NumPixelsPerLine);
			cmd.AddParameter((int)FastStage.ScanParams.HighScanBorderWidth, (float)HighScanBorderWidth);
			cmd.AddParameter((int)FastStage.ScanParams.LowScanBorderWidth, (float)LowScanBorderWidth);
			cmd.AddParameter((int)FastStage.ScanParams.LowScanRegionEdge, (float)FSScanParams.LowScanRegionEdge);
			cmd.AddParameter((int)FastStage.ScanParams.NumScanLines, FSScanParams.NumScanLines);
			cmd.AddParameter((int)FastStage.ScanParams.PixelSize, (float)FSScanParams.PixelSize);
			cmd.AddParameter((int)FastStage.ScanParams.HighGlassLimit, (float)FSScanParams.HighGlassLimit);
			cmd.AddParameter((int)FastStage.ScanParams.LowGlassLimit, (float)FSScanParams.LowGlassLimit);

			m_CmdManager.Send(cmd);
		}

		/// <summary>
		/// Reuses the scan-parameter command but carries only the two glass limits, so the other
		/// scan values on the stage are not resent here.
		/// </summary>
		public void SetGlassLimits()
		{
			CheckLock();
			Command cmd = new Command((int)FastStage.PC.PCScanParams);
			cmd.AddParameter((int)FastStage.ScanParams.HighGlassLimit, (float)FSScanParams.HighGlassLimit);
			cmd.AddParameter((int)FastStage.ScanParams.LowGlassLimit, (float)FSScanParams.LowGlassLimit);

			m_CmdManager.Send(cmd);
		}

		/// <summary>
		/// Uses the target already stored in MoveParams; Move(double) and MoveRelative store and
		/// send it first. Limits are tested inclusively, so a target exactly on a limit is
		/// accepted.
		/// </summary>
		public override void Move()
		{
			CheckLock();

			if ( ( MoveParams.TargetPosition > GeneralParams.HighMotionLimit ) || ( MoveParams.TargetPosition < GeneralParams.LowMotionLimit ) )
			  throw new ScannerException( (int)FastStage.Errs.TargetPositionOutsideLimits, (MoveParams.TargetPosition * 1000) );
			
			// Timeout is the larger of the configured move time and twice the full span at home
			// velocity. Example: span 0.05 at 0.01 per second gives 10 s unless FSMove is longer.
			HWTimeOut timeout = new HWTimeOut( Math.Max( 2 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit) / TrajectoryHomeParams.MaxVelocity, m_ScannerTimeOut.FSMove ), (int)FastStage.Errs.MoveMethodTimedOut );

			Logger.Instance.Log((int)FastStage.Info.BeginMove, (MoveParams.TargetPosition * 1000));

			// Requires the stage to be in ModeHold, or the transition check throws. The stage
			// returns to ModeHold when the move ends, which the loop below waits for.
			ChangeMode( FastStage.Modes.ModeMove );

			// return when stage is both done needing CPU access and is in control mode
			do
			{
				// Each wait lasts at most 1 s, so the timeout is checked even when no status
				// update arrives.
				m_StatusUpdEvt.WaitOne( 1000 );
				timeout.CheckTimeOut();
			} while ( Mode != FastStage.Modes.ModeHold );

			Logger.Instance.Log((int)FastStage.Info.EndMove);
		}

		public override void Move(double targetPosition)
		{
			CheckLock();
			MoveParams.TargetPosition = targetPosition;
			SetMoveParams();
			Move();
		}

		/// <summary>
		/// If the last target was reached within the completion tolerance, the offset is added to
		/// that target, so repeated steps do not pile up position error. Otherwise the offset is
		/// added to the measured position. Example: target 0.010, current 0.01001, tolerance 0.0001
		/// gives a new target of 0.010 + distance.
		/// </summary>
		public override void MoveRelative(double distance)
		{
			CheckLock();
			if (Math.Abs(MoveParams.TargetPosition - CurrentPosition) < MoveParams.MoveCompletionTolerance)
			{
				MoveParams.TargetPosition += distance;
			}
			else // The last move did not complete, or this is the first move
			{
				MoveParams.TargetPosition = CurrentPosition + distance;
			}
			SetMoveParams();
			Move();
		}

		/// <summary>
		/// Checks the trajectory again before sending, so scan parameters changed since
		/// SetScanParams(slot) are tested too. It returns as soon as the mode command is sent,
		/// without waiting for a status update.
		/// </summary>
		public override void BeginScan()
		{
			CheckLock();
			CheckScanTrajectory(FSScanParams);
			SetScanParams();
			ChangeMode( FastStage.Modes.ModeScanPositionControl );
		}

		/// <summary>
		/// Homing is allowed from Uninitialized, OpenLoop or Hold. The stage reports ModeOpenLoop
		/// when homing is done, and the motion limits it reports then give the measured span.
		/// </summary>
		public override void Home()
		{
			CheckLock();

			HWTimeOut timeout = new HWTimeOut(m_ScannerTimeOut.FSHome, (int)FastStage.Errs.HomeMethodTimedOut);

			Logger.Instance.Log((int)FastStage.Info.BeginHome);

			ChangeMode(FastStage.Modes.ModeHome); 
			
			// return when stage is both done needing CPU access and is in open loop mode
			do
			{
				m_StatusUpdEvt.WaitOne( 1000 );
				timeout.CheckTimeOut();
			} while ( Mode != FastStage.Modes.ModeOpenLoop );

			// make sure the full stage travel range is available after the home
			if (HighMotionLimit - LowMotionLimit < GeneralParams.TravelRange)
			{
				// leave the stage in a safe mode
				ChangeMode(FastStage.Modes.ModeUninitialized);
				throw new ScannerException((int)FastStage.Errs.HomeInsufficientTravel, (HighMotionLimit - LowMotionLimit) * 1000);
			} 

			// center the travel range around motion limit zero.
			GeneralParams.EncoderZeroPosition  = -(HighMotionLimit - LowMotionLimit - GeneralParams.TravelRange) / 2;

			Command cmd = new Command((int)FastStage.PC.PCGeneralParams);
			cmd.AddParameter((int)FastStage.GeneralParams.EncoderZeroPosition, (float)GeneralParams.EncoderZeroPosition);
			cmd.AddParameter((int)FastStage.GeneralParams.LowMotionLimit, (float)0);
			cmd.AddParameter((int)FastStage.GeneralParams.HighMotionLimit, (float)GeneralParams.TravelRange);
			m_CmdManager.Send(cmd);

			// These lines log the GeneralParams limits, which are refreshed from status updates,
			// not the values sent in the command above.
			Log(LogMsg.LogLevel.Debug, string.Format("Fast stage low motion limit set to {0:F4}", GeneralParams.LowMotionLimit * 1000));
			Log(LogMsg.LogLevel.Debug, string.Format("Fast stage high motion limit set to {0:F4}", GeneralParams.HighMotionLimit * 1000));
			Log(LogMsg.LogLevel.Debug, string.Format("Fast stage encoder offset set to {0:F4}", GeneralParams.EncoderZeroPosition * 1000));

			Logger.Instance.Log((int)FastStage.Info.EndHome);
		}

		/// <summary>
		/// ModeUninitialized can be entered from any mode; only the not-configured check can stop
		/// it.
		/// </summary>
		public override void Uninitialize()
		{
			CheckLock();
			ChangeMode( FastStage.Modes.ModeUninitialized );
		}

		public override void Hold()
		{
			CheckLock();
			ChangeMode( FastStage.Modes.ModeHold );
		}

		/// <summary>
		/// Allowed only from ModeHold.
		/// </summary>
		public void FeedForward()
		{
			CheckLock();
			ChangeMode(FastStage.Modes.ModeFeedForward);
		}

        /// <summary>
        /// Allowed only from ModeUninitialized.
        /// </summary>
        public void Constant()
        {
           CheckLock();
           ChangeMode(FastStage.Modes.ModeConstant);
        }

		/// <summary>
		/// Allowed only from ModeHold or ModeOpenLoop.
		/// </summary>
		public override void OpenLoop()
		{
			CheckLock();
			ChangeMode( FastStage.Modes.ModeOpenLoop );
		}

		public override Lx.SS GetID()
		{
			return Lx.SS.SSFastStage;
		}

		/// <summary>
		/// Only the four keys loaded by Configure exist. Any other code throws, with the name
		/// looked up from the lexicon.
		/// </summary>
		public override double Position( int byteCode )
		{
			if ( m_Positions.ContainsKey( byteCode ) )
				return m_Positions[ byteCode ];
			else
				throw new ScannerException( (int)FastStage.Errs.UnknownPosition, m_Lex[ byteCode ].FQName );
		}

		/// <summary>
		/// Overwrites an existing entry only and never adds a key; the change lasts until the next
		/// Configure.
		/// </summary>
		public override void SetPosition( int byteCode, double position )
		{
			if ( m_Positions.ContainsKey( byteCode ) )
				m_Positions[ byteCode ] = position;
			else
				throw new ScannerException( (int)FastStage.Errs.UnknownPosition, m_Lex[ byteCode ].FQName );
		}

		/// <summary>
		/// Asks for ModeHold, waits until the status reports it, then moves to the SlideLoad
		/// position. The move needs ModeHold, so the wait must finish first.
		/// </summary>
		public void EndScan()
		{
			CheckLock();

			ChangeMode(FastStage.Modes.ModeHold);

			HWTimeOut timeout = new HWTimeOut( Math.Max(2 * (GeneralParams.HighMotionLimit - GeneralParams.LowMotionLimit) / TrajectoryHomeParams.MaxVelocity, m_ScannerTimeOut.FSMove), (int)FastStage.Errs.Scan2HoldTimedOut );
			// return when stage is both done needing CPU access and is in control mode
			do
			{
				m_StatusUpdEvt.WaitOne( 1000 );
				timeout.CheckTimeOut();
			} while ( Mode != FastStage.Modes.ModeHold );

			Move( Position( (int)FastStage.Positions.SlideLoad ) );
		}

		/// <summary>
		/// Writes only the Datum position back into the service configuration, so a Datum changed
		/// by SetPosition survives a reload.
		/// </summary>
		public override void UpdateServiceConfigParams( Config cfg )
		{
			cfg.SetDouble( (int)FastStage.Positions.Datum, Position( (int)FastStage.Positions.Datum ) );
		}

		/// <summary>
		/// Output is one comma-separated line per value, in the form section, name, value.
		/// Positions use the lexicon's parameter names.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendLine(Utils.Prepend("PIDParams", PIDParams.ToString()));
			sb.AppendLine(Utils.Prepend("PIDHomeParams", PIDHomeParams.ToString()));
			sb.AppendLine(Utils.Prepend("FSScanParams", FSScanParams.ToString()));
			sb.AppendLine(Utils.Prepend("TrajectoryParams", TrajectoryParams.ToString()));
			sb.AppendLine(Utils.Prepend("TrajectoryHomeParams", TrajectoryHomeParams.ToString()));
			sb.AppendLine(Utils.Prepend("GeneralParams", GeneralParams.ToString()));
			sb.AppendLine(Utils.Prepend("MoveParams", MoveParams.ToString()));
            sb.AppendLine(Utils.Prepend("SysIDParams", SysIDParams.ToString()));

			foreach (int byteCode in m_Positions.Keys)
				sb.AppendLine(string.Format("Positions,{0},{1}", m_Lex[byteCode].ParamName, m_Positions[byteCode].ToString()));

			sb.AppendLine("InternalParams,MaxScanVelocityForHiSensitivity," + MaxScanVelocityForHiSensitivity.ToString());
			sb.AppendLine("InternalParams,LowScanBorderWidth," + LowScanBorderWidth.ToString());
			sb.AppendLine("InternalParams,HighScanBorderWidth," + HighScanBorderWidth.ToString());
			sb.AppendLine("InternalParams,ExtraScanLines," + ExtraScanLines.ToString());

			sb.AppendLine("InternalParams,ScanFreq," + ScanFreq.ToString());
			sb.AppendLine("InternalParams,FSHalfLength," + FSHalfLength.ToString());

			sb.AppendLine("Status,Mode," + Mode.ToString());
			sb.AppendLine("Status,SubState," + SubState.ToString());
			sb.AppendLine("Status,CurrentPosition," + CurrentPosition.ToString());
			sb.AppendLine("Status,LowMotionLimit," + LowMotionLimit.ToString());
			sb.AppendLine("Status,HighMotionLimit," + HighMotionLimit.ToString());
			sb.AppendLine("Status,AveragePower," + AveragePower.ToString());
			sb.AppendLine("Status,MaxFollowingError," + MaxFollowingError.ToString());
			sb.AppendLine("Status,DSPExecError," + DSPExecError.ToString());

			// Get rid of trailing end of line... if there is any trailing whitespace
			return sb.ToString().TrimEnd();
		}

		// If the TurnAroundTime is asymmetrical, the calculations have to be redone
		public double GetTurnAroundTime()
		{
			// Time for the jerk to raise the acceleration from 0 to its maximum, followed by the
			// velocity gained over that time.
			double tJerk = TrajectoryParams.MaxAcceleration / TrajectoryParams.MaxJerk;
			double vJerk = 0.5 * TrajectoryParams.MaxJerk * tJerk * tJerk;

			double vEffective = TrajectoryParams.MaxVelocity - vJerk;
			if (vEffective < 0)
				return 0; // no theoretical time solution, noy meaningful answer

			double tRamp = vEffective / TrajectoryParams.MaxAcceleration;

			double turnAroundTime = ((tRamp * 4) + (tJerk * 4)) / 2; // mmsec

			return turnAroundTime;
		}

		#region Internal Methods
		/// <summary>
		/// Copies the latest status values into the locked fields; the wait loops elsewhere read
		/// Mode after m_StatusUpdEvt is signalled.
		/// </summary>
		protected override void GetStatusUpdate()
		{
			base.GetStatusUpdate();
			Mode = (FastStage.Modes)m_MyStatus.GetIntValue((int)FastStage.Mode.Mode);
			DSPExecError = (FastStage.DSPExecErrorCodes)m_MyStatus.GetIntValue((int)FastStage.Errors.LastErrorCode);
			SubState = (FastStage.SubStates)m_MyStatus.GetIntValue((int)FastStage.SubState.SubState);
			CurrentPosition = m_MyStatus.GetFloatValue((int)FastStage.MoveParams.CurrentPosition);
			LowMotionLimit = m_MyStatus.GetFloatValue((int)FastStage.GeneralParams.LowMotionLimit);
			HighMotionLimit = m_MyStatus.GetFloatValue((int)FastStage.GeneralParams.HighMotionLimit);
			AveragePower = m_MyStatus.GetFloatValue((int)FastStage.Monitors.AveragePower);
			MaxFollowingError = m_MyStatus.GetFloatValue((int)FastStage.Monitors.MaxFollowingError);
		}

		/// <summary>
		/// Compares the requested mode with the cached current mode. ModeUninitialized and modes
		/// not listed in the switch always pass. ModeMove, both scan modes and ModeFeedForward need
		/// ModeHold, while ModeHold is refused from Uninitialized or Home.
		/// </summary>
		private void CheckStateTransition(FastStage.Modes newMode)
		{
			bool StateTransitionOK = true;

			if ( !m_IsConfigured ) throw new ScannerException( (int)FastStage.Errs.ModeChangeWhenNotConfigured ); // really shouldn't get here

			switch (newMode)
			{
				case FastStage.Modes.ModeOpenLoop:
					if ((Mode != FastStage.Modes.ModeHold) && (Mode != FastStage.Modes.ModeOpenLoop))
						StateTransitionOK = false;
					break;

				case FastStage.Modes.ModeHold:
					if ((Mode == FastStage.Modes.ModeUninitialized) || (Mode == FastStage.Modes.ModeHome))
						StateTransitionOK = false;
					break;

                case FastStage.Modes.ModeHome:
                    if ((Mode != FastStage.Modes.ModeUninitialized) && (Mode != FastStage.Modes.ModeOpenLoop) && (Mode != FastStage.Modes.ModeHold))
						StateTransitionOK = false;
					break;

				case FastStage.Modes.ModeMove:
					if (Mode != FastStage.Modes.ModeHold)
						StateTransitionOK = false;
					break;

				case FastStage.Modes.ModeScanPositionControl:
                    if (Mode != FastStage.Modes.ModeHold)
						StateTransitionOK = false;
					break;

				case FastStage.Modes.ModeScanVelocityControl:
					if (Mode != FastStage.Modes.ModeHold)
						StateTransitionOK = false;
					break;

				case FastStage.Modes.ModeFeedForward:
                    // Test mode is a debug functionality that is allowed only for Control Hold mode
                    if (Mode != FastStage.Modes.ModeHold)
                        StateTransitionOK = false;
                    break;

                case FastStage.Modes.ModeConstant:
                    // Test mode is a debug functionality that is allowed only for Uninitialized mode
                    if (Mode != FastStage.Modes.ModeUninitialized)
                        StateTransitionOK = false;
                    break;

				case FastStage.Modes.ModeUninitialized:
					break;

				default:
					break;
			}
			if ( !StateTransitionOK ) throw new ScannerException( (int)FastStage.Errs.IllegalModeChange, Mode, newMode );
		}

		/// <summary>
		/// Only sends the mode command after it passes the check; it does not wait for the stage to
		/// confirm.
		/// </summary>
		private void ChangeMode(FastStage.Modes newMode)
		{
			CheckStateTransition( newMode );
			Logger.Instance.Log((int)FastStage.Info.ChangeMode, m_Lex[(int)newMode].ParamName);
			Command cmd = new Command((int)FastStage.PC.PCMode);
			cmd.AddParameter((int)FastStage.Mode.Mode, (int)newMode);
			m_CmdManager.Send( cmd );
		}

		/// <summary>
		/// Calculate the distance traveled during a typical scan line...  </summary>
		/// <param name="CurScanParams" type="FSScanParamsClass">
		/// <para>
		/// The scan parameters for the turnaround</para>
		/// </param>
		/// <remarks>
		/// This method actually mimics the home position as a means for 
		/// simplifying the			calculation</remarks>
		private void CheckScanTrajectory(FSScanParamsClass CurScanParams)
		{
			// Far end of the scanned pixels: start edge plus pixels times pixel size.
			double HiScanJerkPoint = CurScanParams.LowScanRegionEdge + CurScanParams.NumPixelsPerLine * CurScanParams.PixelSize;

			double tJerk = TrajectoryParams.MaxAcceleration / TrajectoryParams.MaxJerk;
			double vJerk = 0.5 * TrajectoryParams.MaxJerk * tJerk * tJerk;

			double vEffective = TrajectoryParams.MaxVelocity - vJerk;
			if (vEffective < 0)
				throw new ScannerException( (int)FastStage.Errs.IllegalScanParams, string.Format("vJerk '{0:F4}' < 0", vEffective));

			// Ramp time is the time at full acceleration needed to reach vEffective, and dRamp is
			// the distance covered over it. Example, with the constructor defaults: tRamp 0.00875
			// and dRamp about 0.00383.
			double tRamp = vEffective / TrajectoryParams.MaxAcceleration;
			double dRamp = TrajectoryParams.MaxAcceleration * tRamp * tRamp / 2;

			// Distance covered during one jerk phase, starting at vEffective; with the defaults it
			// is about 0.00240. Added to dRamp, this gives a one-sided turnaround distance of
			// about 0.00622.
			double dLowMotionJerk = (vEffective * tJerk) + (TrajectoryParams.MaxAcceleration * tJerk * tJerk / 2) - (TrajectoryParams.MaxJerk * tJerk * tJerk * tJerk / 6);

			double dIntermediate = dRamp + dLowMotionJerk;

            //for fast stage slowdown and back off zone is not being used as a hard limit so everything should check fine!
			double HomeLimit = CurScanParams.LowScanRegionEdge - LowScanBorderWidth;
			double dHomeToLowJerk = HomeLimit - dIntermediate;
			if (dHomeToLowJerk < GeneralParams.LowMotionLimit)
				throw new ScannerException( (int)FastStage.Errs.IllegalScanParams, string.Format("LowScanTurnaround '{0:F4} mm' < GeneralParams.LowMotionLimit'{1:F4} mm'", dHomeToLowJerk * 1000, GeneralParams.LowMotionLimit * 1000 ));

			// Same rule on the far side: the end of the pixels plus the high border plus the
			// turnaround distance must not go past HighMotionLimit. Messages report values times
			// 1000, labelled mm.
			double BackOffZone = HiScanJerkPoint + HighScanBorderWidth;
			double dBackOffZoneToHighJerk = BackOffZone + dIntermediate; // end + turnaround
			if (dBackOffZoneToHighJerk > GeneralParams.HighMotionLimit)
				throw new ScannerException( (int)FastStage.Errs.IllegalScanParams, string.Format("HighScanTurnaround '{0:F4} mm' > GeneralParams.HighMotionLimit '{1:F4} mm'", dBackOffZoneToHighJerk * 1000, GeneralParams.HighMotionLimit * 1000 ));

			// Sanity check
			if (HomeLimit > BackOffZone)
				throw new ScannerException((int)FastStage.Errs.IllegalScanParams, string.Format("LowScanInnerJerkPoint '{0:F4} mm' > HighScanInnerJerkPoint '{1:F4} mm'", HomeLimit * 1000, BackOffZone * 1000));

            double vFirstJerk2 = TrajectoryParams.MaxJerk * tJerk * tJerk * tJerk / 6;
            double tConstVel = (vEffective - vJerk) / TrajectoryParams.MaxAcceleration;
            double dConstVel = vJerk * tConstVel + TrajectoryParams.MaxAcceleration * tConstVel * tConstVel / 2;
			double dFirstRamp = vFirstJerk2 + dConstVel + dLowMotionJerk;

			// Sanity check
			if (dHomeToLowJerk + dFirstRamp > BackOffZone)
				throw new ScannerException((int)FastStage.Errs.IllegalScanParams, string.Format("LowScanTurnaround '{0:F4} mm' + dFirstRamp '{1:F4} mm' > HighScanInnerJerkPoint '{2:F4} mm'", dHomeToLowJerk * 1000, dFirstRamp * 1000, BackOffZone * 1000));

			// Time for one pass out and back: the turnaround terms plus twice the line length at
			// MaxVelocity. Example: the defaults with 1000 pixels of 1e-5 give 0.045 + 0.02 =
			// 0.065, PointsPer2Lines 812 (0.065 / 8e-05, truncated) and ScanFreq about 15.4.
			double CycleTime = (tRamp * 4 + tJerk * 4) + (2 * CurScanParams.NumPixelsPerLine * CurScanParams.PixelSize / TrajectoryParams.MaxVelocity); // mmsec

			PointsPer2Lines = (int)(CycleTime / 8e-05);

			ScanFreq = 1 / CycleTime;
			// Half the distance between the low and high turnaround points.
			FSHalfLength = (dBackOffZoneToHighJerk - dHomeToLowJerk) / 2;
		}
		#endregion Internal Methods

		/// <summary>
		/// Checks that the current fast stage scan parameters give a feasible scan trajectory.
		/// </summary>
		public void CheckProtocol()
		{
			// Runs the same feasibility tests as CheckScanTrajectory on the stored FSScanParams
			// with the current trajectory limits. It updates ScanFreq and FSHalfLength but leaves
			// PointsPer2Lines unchanged.
			FSScanParamsClass scanParams = FSScanParams;
			double scanLength = scanParams.NumPixelsPerLine * scanParams.PixelSize;
			double highJerkPoint = scanParams.LowScanRegionEdge + scanLength;

			double tJerk = TrajectoryParams.MaxAcceleration / TrajectoryParams.MaxJerk;
			double vJerk = 0.5 * TrajectoryParams.MaxJerk * tJerk * tJerk;

			double vEffective = TrajectoryParams.MaxVelocity - vJerk;
			if (vEffective < 0)
				throw new ScannerException((int)FastStage.Errs.IllegalScanParams, string.Format("vJerk '{0:F4}' < 0", vEffective));

			double tRamp = vEffective / TrajectoryParams.MaxAcceleration;
			double dRamp = TrajectoryParams.MaxAcceleration * tRamp * tRamp / 2;
			double dJerk = (vEffective * tJerk) + (TrajectoryParams.MaxAcceleration * tJerk * tJerk / 2) - (TrajectoryParams.MaxJerk * tJerk * tJerk * tJerk / 6);
			double dTurnaround = dRamp + dJerk;

			double lowEdge = scanParams.LowScanRegionEdge - LowScanBorderWidth;
			double lowTurnaround = lowEdge - dTurnaround;
			if (lowTurnaround < GeneralParams.LowMotionLimit)
				throw new ScannerException((int)FastStage.Errs.IllegalScanParams, string.Format("LowScanTurnaround '{0:F4} mm' < GeneralParams.LowMotionLimit'{1:F4} mm'", lowTurnaround * 1000, GeneralParams.LowMotionLimit * 1000));

			double highEdge = highJerkPoint + HighScanBorderWidth;
			double highTurnaround = highEdge + dTurnaround;
			if (highTurnaround > GeneralParams.HighMotionLimit)
				throw new ScannerException((int)FastStage.Errs.IllegalScanParams, string.Format("HighScanTurnaround '{0:F4} mm' > GeneralParams.HighMotionLimit '{1:F4} mm'", highTurnaround * 1000, GeneralParams.HighMotionLimit * 1000));

			if (lowEdge > highEdge)
				throw new ScannerException((int)FastStage.Errs.IllegalScanParams, string.Format("LowScanInnerJerkPoint '{0:F4} mm' > HighScanInnerJerkPoint '{1:F4} mm'", lowEdge * 1000, highEdge * 1000));

			double dJerkEnd = TrajectoryParams.MaxJerk * tJerk * tJerk * tJerk / 6;
			double tConstVel = (vEffective - vJerk) / TrajectoryParams.MaxAcceleration;
			double dConstVel = vJerk * tConstVel + TrajectoryParams.MaxAcceleration * tConstVel * tConstVel / 2;
			double dFirstRamp = dJerkEnd + dConstVel + dJerk;

			// The start point plus the distance of the first ramp must not pass the inner edge on
			// the high side.
			if (lowTurnaround + dFirstRamp > highEdge)
				throw new ScannerException((int)FastStage.Errs.IllegalScanParams, string.Format("LowScanTurnaround '{0:F4} mm' + dFirstRamp '{1:F4} mm' > HighScanInnerJerkPoint '{2:F4} mm'", lowTurnaround * 1000, dFirstRamp * 1000, highEdge * 1000));

			double cycleTime = (tRamp * 4 + tJerk * 4) + (scanLength * 2 / TrajectoryParams.MaxVelocity);

			ScanFreq = 1 / cycleTime;
			FSHalfLength = (highTurnaround - lowTurnaround) * 0.5;
		}

		#region Logging

		/// <summary>
		/// Static method to create LogMsg objects for the FastStage class.
		/// </summary>
		[ScannerMethod( LogMsgBuilder = true )]
		public static void BuildLogMsgs()
		{
			// Registers a message template for each code; '{0:F4} mm' placeholders receive values
			// already multiplied by 1000 by the callers.
			LogMsg.LogScope scope = LogMsg.LogScope.Subsystem;
			LogMsg.LogLevel evt = LogMsg.LogLevel.Info;
			LogMsgs.Add( new LogMsg( evt, scope, (int)FastStage.Info.BeginMove, "Begin fast stage move to target position '{0:F4} mm'." ) );
			LogMsgs.Add( new LogMsg( evt, scope, (int)FastStage.Info.EndMove, "End fast stage move." ) );
			LogMsgs.Add( new LogMsg( evt, scope, (int)FastStage.Info.ChangeMode, "Placing fast stage into mode '{0}'." ) );
			LogMsgs.Add( new LogMsg( evt, scope, (int)FastStage.Info.BeginHome, "Begin fast stage home." ) );
			LogMsgs.Add( new LogMsg( evt, scope, (int)FastStage.Info.EndHome, "End fast stage home." ) );

			LogMsg.LogLevel err = LogMsg.LogLevel.Error;
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.TargetPositionOutsideLimits, "Fast stage move failed: Target position '{0:F4} mm' is outside motion limits." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.IllegalScanParams, "Fast stage scan trajectory cannot be executed: Reason '{0}'." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.MoveMethodTimedOut, "Fast stage move failed: Method timed out." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.Scan2HoldTimedOut, "Fast stage mode change from 'ModeScanPositionControl' to 'Modehold' failed: Method timed out." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.MoveUnexpectedModeChange , "Fast stage move failed: Mode unexpectedly changed to '{0}'." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.HomeMethodTimedOut, "Fast stage home failed: Method timed out." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.HomeUnexpectedModeChange, "Fast stage home failed: Mode unexpectedly changed to '{0}'." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.HomeInsufficientTravel, "Fast stage home failed: Stage did not travel through the expected range while homing: Travel was '{0:F4} mm'." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.ModeChangeWhenNotConfigured, "Fast stage mode change failed: Stage is not configured." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.IllegalModeChange, "Fast stage mode change failed: Current mode '{0}'; requested mode '{1}'." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.GeneralParamsSetWhenNotInitialized, "Cannot set fast stage general params: Mode != ModeUnitialized." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.UnknownPosition, "Retrieve fast stage position '{0}' failed:  Position is not configured." ) );
			LogMsgs.Add( new LogMsg( err, scope, (int)FastStage.Errs.FFTimedOut, "Fast stage feedforward timed out." ) );
		}
		#endregion
	}

}
