/*
 * Assigns the door axis its lexicon codes from hex literals that share one layout. The PC enum
 * numbers the blocks 0x30300 to 0x30312. Each block's base is its PC code × 0x100 plus an offset:
 * 0x00 for plain lists and blocks named Int, 0x40 for blocks named Float and for the trajectory,
 * move and position blocks, and 0x80 for the packed sensor word. Members then count up by one from
 * their base, and their Lexicon attributes mark each as a command, status, value, DSP error, trace
 * item or flash setting.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader
{
	using Packing = LexiconAttribute.PackingType;
	using FlashLevel = LexiconAttribute.FlashLevel;

	namespace Door
	{
		/// <summary>
		/// PCFlash is 0x30300 and each later code is one higher, ending with PCDoorSensors at
		/// 0x30312; PCMode (0x30301), for example, lines up with ModeBase 0x3030100. Inserting a
		/// member here shifts every later code, but it does not shift the literal bases below.
		/// </summary>
		public enum PC
		{
			////////////////////////////
			// PC Parameters
				PCFlash = 0x30300,
				PCMode,
				PCModes,
				PCSubState,
				PCSubStates,
				PCDSPExecErrors,
				PCDSPExecErrorCodes,
				PCErrs,
				PCTrajectoryParams,
				PCTrajectoryHomeParams,
				PCMoveParams,
				PCMonitors,
				PCPositions,
				PCInfoCodes,			// debug info codes
				PCTraceChannels,
				PCTraceResults,
				PCTraceTriggers,
				PCGeneralParams,
				PCDoorSensors
		}

		public enum Modes
		{
			/// <summary>
			/// ModeUninitialized to ModeMoveToSensor take 0x3030201 to 0x3030206, the same offsets
			/// as in the cassette and loader lists.
			/// </summary>
			ModesBase = 0x3030200,
				[Lexicon(CmdVal = true, StatusVal = true)]
				ModeUninitialized,
				[Lexicon(CmdVal = true, StatusVal = true)]
				ModeHome,
				[Lexicon(CmdVal = true, StatusVal = true)]
				ModeMove,
				[Lexicon(CmdVal = true, StatusVal = true)]
				ModeHold,
				[Lexicon(CmdVal = true, StatusVal = true)]
				ModeOpenLoop,
				[Lexicon(CmdVal = true, StatusVal = true)]
				ModeMoveToSensor
		}

		public enum DSPExecErrors
		{
			/// <summary>
			/// LastErrorCode is 0x3030501.
			/// </summary>
			DSPExecErrorsBase = 0x3030500,
				[Lexicon(Cmd = true, Status = true, EnumeratedStatusVal = true)]
				LastErrorCode
		}
		public enum DSPExecErrorCodes
		{
			/// <summary>
			/// Positional codes run from NoError 0x3030601 to ParseErrors 0x3030616. With no sensor
			/// or velocity-task entries, MotorEncoderError is 0x3030609.
			/// </summary>
			DSPExecErrorCodesBase = 0x3030600,
				[Lexicon(DSPError = true, StatusVal = true)]
				NoError,
				[Lexicon(DSPError = true, StatusVal = true)]
				IllegalModeChange,
				[Lexicon(DSPError = true, StatusVal = true)]
				FollowingErrorTooLarge,
				[Lexicon(DSPError = true, StatusVal = true)]
				MoveOutOfBounds,
				[Lexicon(DSPError = true, StatusVal = true)]
				CantCreateTriggerMessage,
				[Lexicon(DSPError = true, StatusVal = true)]
				MoveBadSubState,
				[Lexicon(DSPError = true, StatusVal = true)]
				HomeBadSubState,
				[Lexicon(DSPError = true, StatusVal = true)]
				BadMotorState,
				[Lexicon(DSPError = true, StatusVal = true)]
				MotorEncoderError,
				[Lexicon(DSPError = true, StatusVal = true)]
				MotorFault,
				[Lexicon(DSPError = true, StatusVal = true)]
				UnknownPC,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseTrajectoryParams,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseTrajectoryParamsHome,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseMoveModeParams,
				[Lexicon(DSPError = true, StatusVal = true)]
				TimeConstantTooSmall,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseControlMode,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseUnknownTraceChannel,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseUnknownTraceTrigger,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseGeneral,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseGeneralWrongMode,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseGeneralLengthNotOne,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseErrors
		}
		public enum SubStates
		{
			/// <summary>
			/// Setup is 0x3030401 through FindFlagAndStop at 0x303040B, each a status value only.
			/// </summary>
			SubStatesBase = 0x3030400,
				[Lexicon(StatusVal = true)]
				Setup,
				[Lexicon(StatusVal = true)]
				Settle,
				[Lexicon(StatusVal = true)]
				PAPJ,
				[Lexicon(StatusVal = true)]
				PANJ,
				[Lexicon(StatusVal = true)]
				Coast,
				[Lexicon(StatusVal = true)]
				NANJ,
				[Lexicon(StatusVal = true)]
				NAPJ,
				[Lexicon(StatusVal = true)]
				ClearFlag,
				[Lexicon(StatusVal = true)]
				FindFlag,
				[Lexicon(StatusVal = true)]
				ClearFlagAndStop,
				[Lexicon(StatusVal = true)]
				FindFlagAndStop
		}
		public enum SubState
		{
			SubStateBase = 0x3030300,
			[Lexicon(Status = true, EnumeratedStatusVal = true)]
			SubState
		}
		public enum Mode
		{
			ModeBase = 0x3030100,
			[Lexicon(Status = true, Cmd = true, EnumeratedStatusVal = true)]
			Mode
		}
		public enum MoveParams
		{
			/// <summary>
			/// CurrentPosition 0x3030A41 and EncoderPosition 0x3030A42 are status only.
			/// TargetPosition 0x3030A43 is a command with no flash level, and
			/// MoveCompletionTolerance 0x3030A44 is a Devel flash setting. The "{0:F4} mm" format
			/// prints four decimals, e.g. 12.5 as 12.5000 mm.
			/// </summary>
			MoveModeParamsBase = 0x3030A40,
			[Lexicon(Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = 1000d)]
			CurrentPosition,
			[Lexicon(Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = 1000d)]
			EncoderPosition,
			[Lexicon(Cmd = true)]
			TargetPosition,
			[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
			MoveCompletionTolerance
		}

		////////////////////////////
		// Trajectory Parameters
		public enum TrajectoryParams
		{
			/// <summary>
			/// V is 0x3030841 and A is 0x3030842; the home pair below follows the same pattern at
			/// 0x3030941 and 0x3030942.
			/// </summary>
			TrajectoryBase = 0x3030840,
			[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
			V,
			[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
			A
		}

		public enum TrajectoryHomeParams
		{
			TrajectoryHomeBase = 0x3030940,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				VHome,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				AHome
		}
		public enum GeneralParams
		{
			/// <summary>
			/// As for the cassette, all eight members count from the float base, StepResolution
			/// 0x3031141 to FollowingErrorTimeConstant 0x3031148, and none falls in the integer
			/// range.
			/// </summary>
			GeneralParamsIntBase = 0x3031100,
			GeneralParamsFloatBase = 0x3031140,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				StepResolution,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				EncoderResolution,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel, DisplayFormat = "{0:F4} mm", DisplayScale = 1000d)]
				HighMotionLimit,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel, DisplayFormat = "{0:F4} mm", DisplayScale = 1000d)]
				LowMotionLimit,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel, DisplayFormat = "{0:F4} mm", DisplayScale = 1000d)]
				TravelRange,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				HomeFlagPosition,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				FollowingErrorTolerance,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				FollowingErrorTimeConstant
		}

		//////////////////////////
		// Monitors
		public enum Monitors
		{
			/// <summary>
			/// MaxFollowingError is 0x3030B41.
			/// </summary>
			MonitorFloatBase = 0x3030B40,
			[Lexicon(Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = 1000d)]
			MaxFollowingError
		}

		//////////////////////////
		// Positions
		public enum Positions
		{
			/// <summary>
			/// Park, Opened and Closed are 0x3030C41 to 0x3030C43, Service-level flash settings
			/// only.
			/// </summary>
			PositionsBase = 0x3030C40,
			[Lexicon(Flash = FlashLevel.Service)]
			Park,
			[Lexicon(Flash = FlashLevel.Service)]
			Opened,
			[Lexicon(Flash = FlashLevel.Service)]
			Closed
		}

		public enum DoorSensors
		{
			/// <summary>
			/// 0x3031280 = PCDoorSensors 0x30312 × 0x100 + 0x80. The three members split one 32-bit
			/// word with no gap or overlap: bit 31 and bits 29:0 are Null-packed placeholders, and
			/// only bit 30, DoorClosedSensor, is a status. Their own codes are 0x3031281 to
			/// 0x3031283.
			/// </summary>
			DoorSensorsBase = 0x3031280,
				[Lexicon(Packing = Packing.Null, Bits = "31")]
				SensorRegister,
				[Lexicon(Status = true,
					 Packing = LexiconAttribute.PackingType.Bit, Bits = "30", StartingBit = 30)]
				DoorClosedSensor,
				[Lexicon(Packing = Packing.Null, Bits = "29:0")]
				DoorSensorNull
		};

		/////////////////////////////
		// Trace Channels
		public enum TraceChannels
		{
			/// <summary>
			/// TCMode 0x3030E01 to TCIntegralTerm 0x3030E09; every channel is also tagged Cmd.
			/// </summary>
			TCBase = 0x3030E00,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCMode,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCSubState,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCCurrent,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCCommandedPosition,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCActualPosition,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCPositionError,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCActualVelocity,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCVelocityError,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCIntegralTerm
		}
		//////////////////////////
		// Trace Results
		public enum TraceResults
		{
			/// <summary>
			/// TRMode and TRSubState take 0x3030F01 and 0x3030F02. TRFloatBase restarts the count
			/// at 0x3030F40, so TRCurrent to TRIntegralTerm take 0x3030F41 to 0x3030F47.
			/// </summary>
			TRIntBase = 0x3030F00,
				[Lexicon(TraceResult = true)]
				TRMode,
				[Lexicon(TraceResult = true)]
				TRSubState,
			TRFloatBase = 0x3030F40,
				[Lexicon(TraceResult = true)]
				TRCurrent,
				[Lexicon(TraceResult = true)]
				TRCommandedPosition,
				[Lexicon(TraceResult = true)]
				TRActualPosition,
				[Lexicon(TraceResult = true)]
				TRPositionError,
				[Lexicon(TraceResult = true)]
				TRActualVelocity,
				[Lexicon(TraceResult = true)]
				TRVelocityError,
				[Lexicon(TraceResult = true)]
				TRIntegralTerm
		}
		/////////////////////////
		// Trace Triggers
		public enum TraceTriggers
		{
			/// <summary>
			/// TTError is 0x3031001 and is also marked TraceTriggerError; TTHold is 0x3031002.
			/// </summary>
			TTBase = 0x3031000,
				[Lexicon(Cmd = true, TraceTrigger = true, TraceTriggerError = true)]
				TTError,
				[Lexicon(Cmd = true, TraceTrigger = true)]
				TTHold
		}
	}
}
