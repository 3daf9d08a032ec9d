/*
 * Gives each cassette-axis lexicon entry a numeric code and a role. Each nested enum opens with a
 * base, usually a sum taken from Schema and in a few blocks a hex literal. C# numbers every later
 * member one above the one before it, so the order of the members fixes the codes. The Lexicon
 * attribute on each member marks it as a command, status, command or status value, DSP error code,
 * or trace channel, result or trigger, and gives its flash level and display format. Mode,
 * SubState and LastErrorCode are single entries tagged EnumeratedStatusVal; Modes, SubStates and
 * DSPExecErrorCodes list members carrying value tags.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader
{
	using Packing = LexiconAttribute.PackingType;
	using FlashLevel = LexiconAttribute.FlashLevel;

	public partial class Cassette
	{
		/// <summary>
		/// PCFlash is the sum of the autoloader block base and the cassette PC offset from Schema,
		/// and PCMode is one above it. The indentation below creates no groups in the numbering.
		/// </summary>
		public enum PC
		{
			////////////////////////////
			// Cassette PC Parameters
				PCFlash = Schema.LexiconBlocks.AutoLoaderBase + Schema.AutoLoader.Cassette.PCBase,
				PCMode,
				/// <summary>
				/// PCModes restarts the count at Schema's PCModesBase, so PCSubMode is that base +
				/// 1 and PCModeCassetteInPlace is + 4.
				/// </summary>
				PCModes
					= Schema.AutoLoader.Cassette.PCModesBase,
					PCSubMode,
					PCModeInitializing, // Cassette is moving to initialize and locate it's sensors.
					PCModeCassettePlacement, // Home, then Move to HomeFlag (open)
					PCModeCassetteInPlace, // iddle.
				/// <summary>
				/// Continues from PCModeCassetteInPlace, so PCSubState = PCModesBase + 5; a member
				/// added among the modes above would shift it.
				/// </summary>
				PCSubState,
				PCSubStates
					= Schema.AutoLoader.Cassette.PCSubStatesBase,
					PCSubStateSetup, // just created at rest state.
					PCSubStateSettle, // Position loop ready for step/dir
					PCSubStatePAPJ,  // positive direction Park AtlessPosLimit Jitter
					PCSubStatePANJ,  // positive direction Park AtLessNegLimit Jitter
					PCSubStateCoast, // coast to task command
					PCSubStateNANJ,  // negative direction Find AtlessNegLimit Jitter
					PCSubStateNAPJ, // negative direction Find AtLessPosLimit Jitter
					PCSubStateClearFlag, // Get off the flag (close to flag)
					PCSubStateFindFlag, // on the Flag, flag finding stopped so can't see true edge
					PCSubStateClearFlagAndStop, // keep moving forward past the negative direction flag (open to flag)
					PCSubStateFindFlagAndStop, // keep moving forward past the positive direction flag (close to flag)
				/// <summary>
				/// Continues the sub-state count, so PCErrs = PCSubStatesBase + 12, PCPositions is
				/// + 18 and PCGeneralParams is + 27; every member above back to the reset moves
				/// these codes.
				/// </summary>
				PCErrs,
				PCTrajectoryParams,
				PCTrajectoryBCScanParams, // Barcode scan using trapezoidal profile.
				PCCalParams, // trapezoidal profile used in Calibtration.
				PCMoveParams,
				PCMonitors,
				PCPositions,
					PCPositionHomeFlag, // Home to flag
					PCPositionOpened, // user study holder in the open area of deck (not in front of scanner)
					PCPositionClosed, // closed at barcode reader (loaded position)
					PCPositionHomePos, // Scanner's Reference point
				PCInfoCodes,
				PCTraceChannels,
				PCTraceResults,
				PCTraceTriggers,
				PCGeneralParams
		}

		public enum Modes
		{
			/// <summary>
			/// ModeUninitialized to ModeMoveToSensor take ModesBase + 1 to + 6, and each is tagged
			/// as both a command value and a status value.
			/// </summary>
			ModesBase = Schema.AutoLoader.Cassette.ModesBase,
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
			/// <summary>
			/// LastErrorCode = DSPExecErrorsBase + 1, tagged Cmd, Status and EnumeratedStatusVal.
			/// </summary>
			DSPExecErrorsBase = Schema.AutoLoader.Cassette.DSPExecErrorsBase,
				[Lexicon(Cmd = true, Status = true, EnumeratedStatusVal = true)]
				LastErrorCode
		}
		public enum DSPExecErrorCodes
		{
			/// <summary>
			/// Error codes are positional: NoError is base + 1 and ParseErrors is base + 26.
			/// Sensor1BadState, Sensor2BadState, ParseVelocityTasks and ParseLowerVelocity appear
			/// only in this list, so the shared names have other offsets here than in Door and
			/// Loader. For example, MotorEncoderError is + 11 here and + 9 there. Inserting or
			/// reordering a member renumbers every later code.
			/// </summary>
			DSPExecErrorCodesBase = Schema.AutoLoader.Cassette.DSPExecErrorCodesBase,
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
				Sensor1BadState,
				[Lexicon(DSPError = true, StatusVal = true)]
				Sensor2BadState,
				[Lexicon(DSPError = true, StatusVal = true)]
				MotorEncoderError,
				[Lexicon(DSPError = true, StatusVal = true)]
				MotorFault,
				[Lexicon(DSPError = true, StatusVal = true)]
				UnknownPC,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseTrajectoryParams,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseVelocityTasks,
				[Lexicon(DSPError = true, StatusVal = true)]
				ParseLowerVelocity,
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
			/// Setup is SubStatesBase + 1 and FindFlagAndStop is + 11. Only StatusVal is set, so
			/// none of these is tagged as a command value, unlike the Modes members.
			/// </summary>
			SubStatesBase = Schema.AutoLoader.Cassette.SubStatesBase,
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
			SubStateBase = Schema.AutoLoader.Cassette.SubStateBase,
			[Lexicon(Status = true, EnumeratedStatusVal = true)]
			SubState
		}
		public enum Mode
		{
			/// <summary>
			/// Mode = ModeBase + 1; unlike SubState, it is also tagged Cmd.
			/// </summary>
			ModeBase = Schema.AutoLoader.Cassette.ModeBase,
			[Lexicon(Status = true, Cmd = true, EnumeratedStatusVal = true)]
			Mode
		}

		public enum MoveParams
		{
			/// <summary>
			/// CurrentPosition to MoveCompletionTolerance take base + 1 to + 4. The two position
			/// readouts here are tagged Cmd as well as Status; in Door and Loader they are Status
			/// only.
			/// </summary>
			MoveModeParamsBase = Schema.AutoLoader.Cassette.MoveModeParamsBase,
			[Lexicon(Cmd = true, Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = micrometersPerMeters)]
			CurrentPosition,
			[Lexicon(Cmd = true, Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = micrometersPerMeters)]
			EncoderPosition,
			[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
			TargetPosition,
			[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
			MoveCompletionTolerance
		}

		////////////////////////////
		// Cassette Trajectory Parameters
		public enum TrajectoryParams
		{
			/// <summary>
			/// A hex literal in place of a Schema sum: 0x3010B40 is 0x3010B × 0x100 + 0x40, so V =
			/// 0x3010B41 and A = 0x3010B42.
			/// </summary>
			TrajectoryBase = 0x3010B40,
			[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
			V,
			[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
			A
		}

		public enum TrajectoryHomeParams
		{
			/// <summary>
			/// Literal base 0x3010C40, giving VHome 0x3010C41 and AHome 0x3010C42.
			/// </summary>
			TrajectoryHomeBase = 0x3010C40,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				VHome,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				AHome
		}
		public enum TrajectoryBCScanParams		// velocity change during barcode scanning also uses a trapezoidal profile
		{
			/// <summary>
			/// Literal base 0x3010E40: VBarCode is 0x3010E41 and ABarCode is 0x3010E42.
			/// </summary>
			TrajectoryBCScanParamsBase = 0x3010E40,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				VBarCode,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				ABarCode
		}
		public enum TrajectoryCalParams
		{
			/// <summary>
			/// Literal base 0x3010D40, numerically below the barcode-scan block even though it is
			/// declared after it: VCal is 0x3010D41 and ACal is 0x3010D42.
			/// </summary>
			TrajectoryCalibrateBase = 0x3010D40,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				VCal,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				ACal
		}
		public enum GeneralParams
		{
			/// <summary>
			/// No member comes between the integer base and the float base, so the integer range
			/// holds none. All eight members count from GeneralParamsFloatBase, from StepResolution
			/// at + 1 to FollowingErrorTimeConstant at + 8.
			/// </summary>
			GeneralParamsIntBase = Schema.AutoLoader.Cassette.GeneralParamsIntBase,
			GeneralParamsFloatBase = Schema.AutoLoader.Cassette.GeneralParamsFloatBase,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				StepResolution,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel)]
				EncoderResolution,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel, DisplayFormat = "{0:F4} mm", DisplayScale = micrometersPerMeters)]
				HighMotionLimit,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel, DisplayFormat = "{0:F4} mm", DisplayScale = micrometersPerMeters)]
				LowMotionLimit,
				[Lexicon(Cmd = true, Flash = FlashLevel.Devel, DisplayFormat = "{0:F4} mm", DisplayScale = micrometersPerMeters)]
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
			/// MaxFollowingError = MonitorFloatBase + 1, a status printed with four decimals and an
			/// mm suffix.
			/// </summary>
			MonitorFloatBase = Schema.AutoLoader.Cassette.MonitorFloatBase,
			[Lexicon(Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = micrometersPerMeters)]
			MaxFollowingError
		}

		//////////////////////////
		// Positions
		public enum Positions
		{
			/// <summary>
			/// Park, Opened and Closed take base + 1 to + 3 and carry only a Service flash level,
			/// with no Cmd or Status tag.
			/// </summary>
			PositionsBase = Schema.AutoLoader.Cassette.PositionsBase,
				[Lexicon(Flash = FlashLevel.Service)]
				Park,				// Normal Operation Start &Stop Session
				[Lexicon(Flash = FlashLevel.Service)]
				Opened,			// Cassette opened location: allow user withdrawl
				[Lexicon(Flash = FlashLevel.Service)]
				Closed,			// Cassette Closed: allow scanning, next step cassette will move inside autoloader.
		}
		/////////////////////////////
		// Trace Channels
		public enum TraceChannels
		{
			/// <summary>
			/// TCMode is TCBase + 1 and TCIntegralTerm is + 11; every channel is also tagged Cmd.
			/// </summary>
			TCBase = Schema.AutoLoader.Cassette.TraceChannelsBase,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCMode,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCSubState,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCLastGoodBarcode,
				[Lexicon(Cmd = true, TraceChannel = true)]
				TCAuxiliaryMode,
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
			/// The first six results take 0x3011A01 to 0x3011A06, and TRFloatBase restarts the
			/// count at 0x3011A40, so TRCurrent to TRIntegralTerm take 0x3011A41 to 0x3011A48. The
			/// first run has room for 63 members before it would reach 0x3011A40, a duplicate that
			/// C# accepts without error.
			/// </summary>
			TRIntBase = 0x3011A00,
				[Lexicon(TraceResult = true)]
				TRMode,
				[Lexicon(TraceResult = true)]
				TRSubState,
				[Lexicon(TraceResult = true)]
				TRLastGoodBarcode,
				[Lexicon(TraceResult = true)]
				TRAuxiliaryMode,
				[Lexicon(TraceResult = true)]
				TRTabSensorFront,
				[Lexicon(TraceResult = true)]
				TRTabSensorBack,
			TRFloatBase = 0x3011A40,
				[Lexicon(TraceResult = true)]
				TRCurrent,
				[Lexicon(TraceResult = true)]
				TRCommandedPosition,
				[Lexicon(TraceResult = true)]
				TRActualPosition,
				[Lexicon(TraceResult = true)]
				TRCurrentPosition,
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
			/// TTError is 0x3011B01 and is the only trigger also tagged TraceTriggerError; TTHold
			/// is 0x3011B02.
			/// </summary>
			TTBase = 0x3011B00,
				[Lexicon(Cmd = true, TraceTrigger = true, TraceTriggerError = true)]
				TTError,
				[Lexicon(Cmd = true, TraceTrigger = true)]
				TTHold
		}
	}
}
