/*
 * Assigns the loader axis its lexicon codes with the same layout as the door. PC codes run 0x30200
 * to 0x30213, each block's base is its PC code × 0x100 plus 0x00, 0x40 or 0x80, and members count
 * up by one from that base. Beyond the door's set, it adds an integer sensor group inside
 * MoveParams, an alternate home flag position, six load and eject positions, a four-flag loader
 * sensor word, a separate stage-door sensor word, and a sensor-state trace.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader
{
	using Packing = LexiconAttribute.PackingType;
	using FlashLevel = LexiconAttribute.FlashLevel;

	namespace Loader
	{
		/// <summary>
		/// PCFlash is 0x30200 through PCStageDoorSensors at 0x30213, one apart. PCLoaderSensors
		/// (0x30212) and PCStageDoorSensors give the 0x3021280 and 0x3021380 bases below.
		/// </summary>
		public enum PC
		{
			////////////////////////////
			// PC Parameters
				PCFlash = 0x30200,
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
				PCLoaderSensors,
				PCStageDoorSensors
		}

		public enum Modes
		{
			/// <summary>
			/// Codes run from 0x3020201 (ModeUninitialized) to 0x3020206 (ModeMoveToSensor).
			/// </summary>
			ModesBase = 0x3020200,
				[Lexicon(CmdVal = true,StatusVal = true)]
				ModeUninitialized,
				[Lexicon(CmdVal = true,StatusVal = true)]
				ModeHome,
				[Lexicon(CmdVal = true,StatusVal = true)]
				ModeMove,
				[Lexicon(CmdVal = true,StatusVal = true)]
				ModeHold,
				[Lexicon(CmdVal = true,StatusVal = true)]
				ModeOpenLoop,
				[Lexicon(CmdVal = true, StatusVal = true)]
				ModeMoveToSensor
		}
		public enum DSPExecErrors
		{
			DSPExecErrorsBase = 0x3020500,
				[Lexicon(Cmd = true, Status = true, EnumeratedStatusVal = true)]
				LastErrorCode
		}
		public enum DSPExecErrorCodes
		{
			/// <summary>
			/// Positional, from NoError 0x3020601 to ParseErrors 0x3020616. The order matches
			/// Door's list, so each name has the same offset in both.
			/// </summary>
			DSPExecErrorCodesBase = 0x3020600,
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
			SubStatesBase = 0x3020400,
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
			SubStateBase = 0x3020300,
			[Lexicon(Status = true, EnumeratedStatusVal = true)]
			SubState
		}
		public enum Mode
		{
			ModeBase = 0x3020100,
			[Lexicon(Status = true, Cmd = true, EnumeratedStatusVal = true)]
			Mode
		}
		public enum MoveParams
		{
			/// <summary>
			/// The float members CurrentPosition to MoveCompletionTolerance take 0x3020A41 to
			/// 0x3020A44.
			/// </summary>
			MoveModeParamsBase = 0x3020A40,
			[Lexicon(Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = 1000d)]
			CurrentPosition,
			[Lexicon(Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = 1000d)]
			EncoderPosition,
			[Lexicon(Cmd = true)]
			TargetPosition,
			[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
			MoveCompletionTolerance,
			/// <summary>
			/// Resetting to the integer base 0x3020A00 puts SensorByteCode, SensorDirection and
			/// SensorState at 0x3020A01 to 0x3020A03, each a command. Moving a member across this
			/// line changes both its code and its range.
			/// </summary>
			MoveModeParamsIntBase = 0x3020A00,
			[Lexicon(Cmd = true)]
			SensorByteCode,
			[Lexicon(Cmd = true)]
			SensorDirection,
			[Lexicon(Cmd = true)]
			SensorState			// State that sensor must achieve
		}

		////////////////////////////
		// Trajectory Parameters
		public enum TrajectoryParams
		{
			/// <summary>
			/// V is 0x3020841 and A is 0x3020842; the home pair follows at 0x3020941 and 0x3020942.
			/// </summary>
			TrajectoryBase = 0x3020840,
			[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
			V,
			[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
			A
		}
		public enum TrajectoryHomeParams
		{
			TrajectoryHomeBase = 0x3020940,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				VHome,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				AHome
		}
		public enum GeneralParams
		{
			/// <summary>
			/// Members count from the float base, StepResolution 0x3021141 to
			/// FollowingErrorTimeConstant 0x3021149. AlternateHomeFlagPosition, absent from Door
			/// and Cassette, takes + 7, so the two following-error settings sit one higher than
			/// Door's (0x3021148 against 0x3031147 for the tolerance).
			/// </summary>
			GeneralParamsIntBase = 0x3021100,
			GeneralParamsFloatBase = 0x3021140,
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
				AlternateHomeFlagPosition,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				FollowingErrorTolerance,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				FollowingErrorTimeConstant
		}

		//////////////////////////
		// Monitors
		public enum Monitors
		{
			MonitorFloatBase = 0x3020B40,
			[Lexicon(Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = 1000d)]
			MaxFollowingError
		}

		//////////////////////////
		// Positions
		public enum Positions
		{
			/// <summary>
			/// Six Service-level positions, Park 0x3020C41 to ReadyToEjectSensorOffset 0x3020C46.
			/// </summary>
			PositionsBase = 0x3020C40,
				[Lexicon(Flash = FlashLevel.Service)]
				Park,
				[Lexicon(Flash = FlashLevel.Service)]
				ReadyToLoad,			// after Initialize
				[Lexicon(Flash = FlashLevel.Service)]
				LoadComplete,		// Load Sensor
				[Lexicon(Flash = FlashLevel.Service)]
				ReadyToEject,
				[Lexicon(Flash = FlashLevel.Service)]
				EjectComplete,		// NoEject button pushed.
				[Lexicon(Flash = FlashLevel.Service)]
				ReadyToEjectSensorOffset // where the sensor goes from off to on when looking for ready to eject, used for scan offset calc
		}

		// bits of the 32-bit sensor word
		public enum LoaderSensors
		{
			/// <summary>
			/// 0x3021280 = 0x30212 × 0x100 + 0x80. Four status flags take bits 31, 30, 29 and 28 in
			/// declaration order, and the Null-packed LoadSensorNull covers bits 27:0, so the
			/// fields fill the word exactly. Their codes are 0x3021281 to 0x3021285, and unlike the
			/// door-closed entries, none sets StartingBit.
			/// </summary>
			LoaderSensorsBase = 0x3021280,
				[Lexicon(Status = true,
					 Packing = LexiconAttribute.PackingType.Bit, Bits = "31")]
				ReadyToEjectSensor,
				[Lexicon(	Status = true,
					  Packing = LexiconAttribute.PackingType.Bit, Bits = "30")]
				LoadCompleteSensor,
				[Lexicon(	Status = true,
					  Packing = LexiconAttribute.PackingType.Bit, Bits = "29")]
				LoaderParkSensor,
				[Lexicon(	Status = true,
					  Packing = LexiconAttribute.PackingType.Bit, Bits = "28")]
				InCassetteSensor,
				[Lexicon(Packing = Packing.Null, Bits = "27:0")]
				LoadSensorNull
		};

		/// <summary>
		/// The loader's own door word (PCStageDoorSensors): bit 30 is set while the door is closed
		/// (as in the Door's own sensor word).
		/// </summary>
		public enum StageDoorSensors
		{
			/// <summary>
			/// Same bit layout as Door.DoorSensors, based at 0x3021380 = 0x30213 × 0x100 + 0x80.
			/// The members are 0x3021381 to 0x3021383.
			/// </summary>
			StageDoorSensorsBase = 0x3021380,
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
			/// TCMode 0x3020E01 to TCSensorStates 0x3020E08; unlike Door, there is no current or
			/// integral-term channel.
			/// </summary>
			TCBase = 0x3020E00,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCMode,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCSubState,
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
				TCSensorStates
		}
		//////////////////////////
		// Trace Results
		public enum TraceResults
		{
			/// <summary>
			/// TRMode, TRSubState and TRSensorStates take 0x3020F01 to 0x3020F03. The float run
			/// then restarts at 0x3020F40 and takes 0x3020F41 to 0x3020F45.
			/// </summary>
			TRIntBase = 0x3020F00,
				[Lexicon(TraceResult = true)]
				TRMode,
				[Lexicon(TraceResult = true)]
				TRSubState,
				[Lexicon(TraceResult = true)]
				TRSensorStates,
			TRFloatBase = 0x3020F40,
				[Lexicon(TraceResult = true)]
				TRCommandedPosition,
				[Lexicon(TraceResult = true)]
				TRActualPosition,
				[Lexicon(TraceResult = true)]
				TRPositionError,
				[Lexicon(TraceResult = true)]
				TRActualVelocity,
				[Lexicon(TraceResult = true)]
				TRVelocityError
		}
		/////////////////////////
		// Trace Triggers
		public enum TraceTriggers
		{
			/// <summary>
			/// TTError is 0x3021001 and is also marked TraceTriggerError; TTHold is 0x3021002.
			/// </summary>
			TTBase = 0x3021000,
				[Lexicon(Cmd = true, TraceTrigger = true, TraceTriggerError = true)]
				TTError,
				[Lexicon(Cmd = true, TraceTrigger = true)]
				TTHold
		}
	}
}
