/*
 * Defines the numeric codes that name slow-stage motor items: error codes, commands, parameters,
 * modes, monitors, trace channels and stored positions. It also defines motor simulator
 * parameters, version tags and the states of several state machines. Each group is an enum with
 * explicit values, so adding or reordering members never shifts an existing code. In most groups
 * the members count up by one from a base member, and the base shares its upper bits with the
 * matching PC code shifted left eight bits: PCMoveParams 0x0002020B shifted gives 0x02020B00, the
 * MoveParams integer base. LexiconAttribute flags mark each member's role, such as command, status
 * value, flash-stored setting or bit field of a packed word.
 */
using System;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage
{
    /// <summary>
    /// Error codes are numbered upward from DSPExecErrorCodesBase, with NoError at base plus one. A
    /// new code takes the next free value after 0x02020823 so that it stays in the same 0x020208xx
    /// block.
    /// </summary>
    public enum DSPExecErrorCodes
    {
        /// <summary>
        /// The base carries no LexiconAttribute. It marks where the group starts and is not itself
        /// an error code.
        /// </summary>
        DSPExecErrorCodesBase     = 0x02020800,
        [LexiconAttribute (DSPError = true, StatusVal = true)] NoError                         = 0x02020801,
        [LexiconAttribute (DSPError = true, StatusVal = true)] IllegalModeChange               = 0x02020802,
        [LexiconAttribute (DSPError = true, StatusVal = true)] NumScanLines                    = 0x02020803,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ScanWindow                      = 0x02020804,
		[LexiconAttribute (DSPError = true, StatusVal = true)] FollowingErrorTooLarge          = 0x02020805,
		[LexiconAttribute (DSPError = true, StatusVal = true)] AverageCurrentLimitExceeded     = 0x02020806,
        [LexiconAttribute (DSPError = true, StatusVal = true)] SlowStageEncoderFailure         = 0x02020807,
        [LexiconAttribute (DSPError = true, StatusVal = true)] MoveOutOfBounds                 = 0x02020808,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ScanOutOfBounds                 = 0x02020809,
		/// <summary>
		/// This is the only member of the group that sets StatusVal without DSPError = true. Any
		/// code that filters on the DSPError flag will leave it out.
		/// </summary>
		[LexiconAttribute ( StatusVal = true)] WrongPolarization          = 0x0202080A,
        [LexiconAttribute (DSPError = true, StatusVal = true)] UnknownPC                       = 0x0202080B,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ServoLoopDivideByZero           = 0x0202080C,
        [LexiconAttribute (DSPError = true, StatusVal = true)] CantCreateTriggerMessage        = 0x0202080D,
        [LexiconAttribute (DSPError = true, StatusVal = true)] MoveBadSubState                 = 0x0202080E,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ScanBadSubState                 = 0x0202080F,
        [LexiconAttribute (DSPError = true, StatusVal = true)] HomeBadSubState                 = 0x02020810,
        [LexiconAttribute (DSPError = true, StatusVal = true)] BadMotorState                   = 0x02020811,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseStageType                  = 0x02020812,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseUnknownPID                 = 0x02020813,
        [LexiconAttribute (DSPError = true, StatusVal = true)] BadDACLimit                     = 0x02020814,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseUnknownPIDHome             = 0x02020815,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseUnknownPIDStep             = 0x02020816,
        [LexiconAttribute (DSPError = true, StatusVal = true)] BadDACLimitHome                 = 0x02020817,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseTrajectoryParams           = 0x02020818,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseTrajectoryParamsHome       = 0x02020819,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseMoveModeParams             = 0x0202081A,
        [LexiconAttribute (DSPError = true, StatusVal = true)] TimeConstantToSmall             = 0x0202081B,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseScanModeParams             = 0x0202081C,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseControlMode                = 0x0202081D,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseUnknownTraceChannel        = 0x0202081E,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseUnknownTraceTrigger        = 0x0202081F,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseGeneral                    = 0x02020820,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseGeneralWrongMode           = 0x02020821,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseGeneralLengthNotOne        = 0x02020822,
        [LexiconAttribute (DSPError = true, StatusVal = true)] ParseErrors                     = 0x02020823
    }

    /// <summary>
    /// PCDSPExecErrors (0x00020207) shifted left eight bits gives this base. LastErrorCode is
    /// flagged as an enumerated status value, next to the StatusVal members of DSPExecErrorCodes.
    /// </summary>
    public enum DSPExecErrors
    {
        DSPExecErrorsBase         = 0x02020700,
        [LexiconAttribute (Cmd = true, EnumeratedStatusVal = true, Status = true)] LastErrorCode = 0x02020701
    }

    /// <summary>
    /// Every named member is both a command and a flash-stored value at the Devel level. The base
    /// is named FloatBase and sits at offset 0x40 from the shifted PCGeneralParams value,
    /// 0x02021500.
    /// </summary>
    public enum GeneralParams
    {
        GeneralParamsFloatBase   = 0x02021540,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)] StepResolution          = 0x02021541,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)] EncoderResolution       = 0x02021542,
        /// <summary>
        /// "{0:F4} mm" writes the formatted value with four decimal places followed by " mm". For
        /// example, 12.5 becomes "12.5000 mm". The three motion-limit members use the same format
        /// and DisplayScale.
        /// </summary>
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel, DisplayFormat="{0:F4} mm", DisplayScale=1000.0)]
                                                                HighMotionLimit          = 0x02021543,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel, DisplayFormat="{0:F4} mm", DisplayScale=1000.0)]
                                                                LowMotionLimit           = 0x02021544,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel, DisplayFormat="{0:F4} mm", DisplayScale=1000.0)]
                                                                TravelRange              = 0x02021545,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)] HomeFlagPosition        = 0x02021546,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)] FollowingErrorTolerance = 0x02021547,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)] FollowingErrorTimeConstant = 0x02021548,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)] LoaderClear             = 0x02021549
    }

    /// <summary>
    /// The single member is marked as both status and command, with EnumeratedStatusVal. The Modes
    /// group below holds members flagged StatusVal and CmdVal.
    /// </summary>
    public enum Mode
    {
        ModeBase                             = 0x02020300,
        [LexiconAttribute (Status = true, Cmd = true, EnumeratedStatusVal = true)]
                                       Mode = 0x02020301
    }

    /// <summary>
    /// Each mode carries both StatusVal and CmdVal. In SubStates, by contrast, every member carries
    /// StatusVal only.
    /// </summary>
    public enum Modes
    {
        ModesBase                               = 0x02020400,
        [LexiconAttribute (StatusVal = true, CmdVal = true)] ModeUninitialized      = 0x02020401,
        [LexiconAttribute (StatusVal = true, CmdVal = true)] ModeHome               = 0x02020402,
        [LexiconAttribute (StatusVal = true, CmdVal = true)] ModeMove               = 0x02020403,
        [LexiconAttribute (StatusVal = true, CmdVal = true)] ModeScan               = 0x02020404,
        [LexiconAttribute (StatusVal = true, CmdVal = true)] ModeHold               = 0x02020405,
        [LexiconAttribute (StatusVal = true, CmdVal = true)] ModeOpenLoop           = 0x02020406,
        [LexiconAttribute (StatusVal = true, CmdVal = true)] ModeMoveToSensor       = 0x02020407,
        [LexiconAttribute (StatusVal = true, CmdVal = true)] ModeFollowLoader       = 0x02020408
    }

    /// <summary>
    /// The group mixes a float block starting at 0x02021040 and an integer block starting at
    /// 0x02021080. The Bits strings of the integer members split one 32-bit word into
    /// non-overlapping ranges: 31:27, 26, 25, 24:14, 13, 12, 11 and 10:0. Together they cover all
    /// 32 bits, 5+1+1+11+1+1+1+11.
    /// </summary>
    public enum Monitors
    {
        MonitorFloatBase                          = 0x02021040,
        [LexiconAttribute (Status = true, DisplayFormat="{0:F4} mm", DisplayScale=1000.0)]
                                                MaxFollowingError         = 0x02021041,
        /// <summary>
        /// The integer block starts 0x40 above the float base. Both blocks stay inside the
        /// 0x020210xx range given by PCMonitors.
        /// </summary>
        MonitorIntBase                            = 0x02021080,
        /// <summary>
        /// Null-packed members only reserve their bit ranges and carry no Status flag. Only the
        /// Bit-packed members are marked Status, so only those single bits are surfaced.
        /// </summary>
        [LexiconAttribute (Packing=LexiconAttribute.PackingType.Null, Bits = "31:27")]
                                                MotionFlagsRegister       = 0x02021081,
        [LexiconAttribute (Packing=LexiconAttribute.PackingType.Null, Bits = "26")]
                                                SlowStageHomePosition     = 0x02021082,
        [LexiconAttribute (Status = true , Packing=LexiconAttribute.PackingType.Bit,  Bits = "25")]
                                                SlowStageEncoderError     = 0x02021083,
        [LexiconAttribute (Packing=LexiconAttribute.PackingType.Null, Bits = "24:14")]
                                                EmptySpace                = 0x02021084,
        /// <summary>
        /// This is the only member that also sets StartingBit, and its value equals the bit named
        /// in Bits. If the bit position changes, both must change together.
        /// </summary>
        [LexiconAttribute (Status = true , Packing=LexiconAttribute.PackingType.Bit,  Bits = "13", StartingBit=13)]
                                                BelowReferenceFlag        = 0x02021085,
        [LexiconAttribute (Status = true , Packing=LexiconAttribute.PackingType.Bit,  Bits = "12")]
                                                AboveLowMotionLimit       = 0x02021086,
        [LexiconAttribute (Status = true , Packing=LexiconAttribute.PackingType.Bit,  Bits = "11")]
                                                BelowHighMotionLimit      = 0x02021087,
        [LexiconAttribute (Packing=LexiconAttribute.PackingType.Null, Bits = "10:0")]
                                                OtherMotionBits           = 0x02021088
    }

    /// <summary>
    /// Float members are numbered from 0x02020B40 and integer members from 0x02020B00, even though
    /// the float block is declared first. The explicit values make the declaration order
    /// irrelevant.
    /// </summary>
    public enum MoveParams
    {
        MoveModeParamsBase                   = 0x02020B40,
        [LexiconAttribute (Status = true, DisplayFormat="{0:F4} mm", DisplayScale=1000.0)]
                               MotorCurrentPosition = 0x02020B41,
        [LexiconAttribute (Status = true, DisplayFormat="{0:F4} mm", DisplayScale=1000.0)]
                               EncoderPosition      = 0x02020B42,
        [LexiconAttribute (Status = true, DisplayFormat="{0:F4} mm", DisplayScale=1000.0)]
                               TargetPosition       = 0x02020B43,
        [LexiconAttribute (Flash = LexiconAttribute.FlashLevel.Devel,
                                 Cmd = true)]  MoveCompletionTolerance = 0x02020B44,
        /// <summary>
        /// The integer members count up from 0x02020B00 (01, 02, 03), separate from the float
        /// members at 0x41 to 0x44.
        /// </summary>
        MoveModeParamsIntBase                = 0x02020B00,
        [LexiconAttribute (Cmd = true)] SensorByteCode        = 0x02020B01,
        [LexiconAttribute (Cmd = true)] SensorDirection       = 0x02020B02,
        [LexiconAttribute (Cmd = true)] SensorState           = 0x02020B03
    }

    /// <summary>
    /// Each PC value shifted left eight bits gives the upper bits of the group base it names.
    /// PCPositions 0x0002020D gives 0x02020D00, and the Positions base is 0x02020D40. Class codes
    /// 0x00, 0x09, 0x0A and 0x16 have no matching group base defined here.
    /// </summary>
    public enum PC
    {
        PCFlash                 = 0x00020200,
        PCPIDParams             = 0x00020201,
        PCPIDHomeParams         = 0x00020202,
        PCMode                  = 0x00020203,
        PCModes                 = 0x00020204,
        PCSubState              = 0x00020205,
        PCSubStates             = 0x00020206,
        PCDSPExecErrors         = 0x00020207,
        PCDSPExecErrorCodes     = 0x00020208,
        PCHostErrorCodes        = 0x00020209,
        PCInfoCodes             = 0x0002020A,
        PCMoveParams            = 0x0002020B,
        PCScanParams            = 0x0002020C,
        PCPositions             = 0x0002020D,
        PCTrajectoryParams      = 0x0002020E,
        PCTrajectoryHomeParams  = 0x0002020F,
        PCMonitors              = 0x00020210,
        PCTraceChannels         = 0x00020211,
        PCTraceResults          = 0x00020212,
        PCTraceTriggers         = 0x00020213,
        PCPIDStep               = 0x00020214,
        PCGeneralParams         = 0x00020215,
		PCStageTypes			= 0x00020216,
		PCSlowStageSensors		= 0x00020217
    }

    /// <summary>
    /// Each of the three PID groups declares only its base value at offset 0x40 and no named
    /// parameters.
    /// </summary>
    public enum PIDHomeParams
    {
        PIDHomeFloatBase      = 0x02020240
    }

    public enum PIDParams
    {
        PIDFloatBase          = 0x02020140
    }

    public enum PIDStepParams
    {
        PIDStepFloatBase      = 0x02021440
    }

    /// <summary>
    /// Datum, CassetteLoad, GreenLaserOffset and FOVCenter are flashed at the Service level.
    /// CassetteClear is flashed at the Devel level. None of these members is flagged Cmd or Status.
    /// </summary>
    public enum Positions
    {
        PositionsBase           = 0x02020D40,
        [LexiconAttribute (Flash=LexiconAttribute.FlashLevel.Service)] Datum              = 0x02020D41,
        [LexiconAttribute (Flash=LexiconAttribute.FlashLevel.Devel)]   CassetteClear      = 0x02020D42,
        [LexiconAttribute (Flash=LexiconAttribute.FlashLevel.Service)] CassetteLoad       = 0x02020D43,
        [LexiconAttribute (Flash=LexiconAttribute.FlashLevel.Service)] GreenLaserOffset   = 0x02020D44,
        [LexiconAttribute (Flash=LexiconAttribute.FlashLevel.Service)] FOVCenter          = 0x02020D45
    }

    /// <summary>
    /// Members are commands only, with no Flash level and no display format, unlike the parameters
    /// in GeneralParams.
    /// </summary>
    public enum ScanModeParams
    {
        ScanModeParamsBase       = 0x02020C40,
        [LexiconAttribute (Cmd = true)] IncrementDistance = 0x02020C41,
        [LexiconAttribute (Cmd = true)] ScanVelocity      = 0x02020C42,
        [LexiconAttribute (Cmd = true)] ScanBaseVelocity  = 0x02020C43
    }

	/// <summary>
	/// Like Monitors, these Bits ranges split one 32-bit word: bits 31 and 30 are status bits, and
	/// 29:0 is a Null-packed remainder, so all 32 bits are assigned exactly once.
	/// </summary>
	public enum SlowStageSensors
	{
		SSSensorsBase = 0x02021780,
		[LexiconAttribute (Packing=LexiconAttribute.PackingType.Bit,  Bits = "31", Status = true)]
														SSSensorAtLoad		=0x02021781,
		[LexiconAttribute (Packing=LexiconAttribute.PackingType.Bit,  Bits = "30", Status = true)]
														SSSensorSlideLocation =0x02021782,
		[LexiconAttribute (Packing=LexiconAttribute.PackingType.Null, Bits = "29:0")]
														SSSensorNull =0x02021783
	}

    /// <summary>
    /// The single member is a status with EnumeratedStatusVal but, unlike Mode, no Cmd flag.
    /// </summary>
    public enum SubState
    {
        SubStateBase      = 0x02020500,
        [LexiconAttribute (Status = true, EnumeratedStatusVal = true)] SubState = 0x02020501
    }

    /// <summary>
    /// Substates are flagged StatusVal only, so none of them is marked as a command value.
    /// </summary>
    public enum SubStates
    {
        SubStatesBase           = 0x02020600,
        [LexiconAttribute (StatusVal = true)] Setup                 = 0x02020601,
        [LexiconAttribute (StatusVal = true)] WaitScan              = 0x02020602,
        [LexiconAttribute (StatusVal = true)] RunScan               = 0x02020603,
        [LexiconAttribute (StatusVal = true)] Settle                = 0x02020604,
        [LexiconAttribute (StatusVal = true)] PAPJ                  = 0x02020605,
        [LexiconAttribute (StatusVal = true)] PANJ                  = 0x02020606,
        [LexiconAttribute (StatusVal = true)] Coast                 = 0x02020607,
        [LexiconAttribute (StatusVal = true)] NANJ                  = 0x02020608,
        [LexiconAttribute (StatusVal = true)] NAPJ                  = 0x02020609,
        [LexiconAttribute (StatusVal = true)] ClearFlag             = 0x0202060A,
        [LexiconAttribute (StatusVal = true)] FindFlag              = 0x0202060B,
        [LexiconAttribute (StatusVal = true)] ClearFlagAndStop      = 0x0202060C
    }

    /// <summary>
    /// Each channel is flagged both Cmd and TraceChannel, with members numbered 01 to 06 from
    /// TCBase.
    /// </summary>
    public enum TraceChannels
    {
        TCBase                  = 0x02021100,
        [LexiconAttribute (Cmd = true, TraceChannel = true)] TCMode              = 0x02021101,
        [LexiconAttribute (Cmd = true, TraceChannel = true)] TCSubState          = 0x02021102,
        [LexiconAttribute (Cmd = true, TraceChannel = true)] TCCommandedPosition = 0x02021103,
        [LexiconAttribute (Cmd = true, TraceChannel = true)] TCActualPosition    = 0x02021104,
        [LexiconAttribute (Cmd = true, TraceChannel = true)] TCPositionError     = 0x02021105,
        [LexiconAttribute (Cmd = true, TraceChannel = true)] TCMotorPosition     = 0x02021106
    }

    /// <summary>
    /// Result names mirror the channel names, but the numbering differs: TRMode and TRSubState are
    /// in the integer block (0x01 to 0x02), and the four position results are in the float block
    /// (0x41 to 0x44). TCCommandedPosition is 0x03 while TRCommandedPosition is 0x41.
    /// </summary>
    public enum TraceResults
    {
        TRIntBase               = 0x02021200,
        [LexiconAttribute (TraceResult = true)] TRMode           = 0x02021201,
        [LexiconAttribute (TraceResult = true)] TRSubState       = 0x02021202,
        TRFloatBase             = 0x02021240,
        [LexiconAttribute (TraceResult = true)] TRCommandedPosition   = 0x02021241,
        [LexiconAttribute (TraceResult = true)] TRActualPosition      = 0x02021242,
        [LexiconAttribute (TraceResult = true)] TRPositionError       = 0x02021243,
        [LexiconAttribute (TraceResult = true)] TRMotorPosition       = 0x02021244
    }

    /// <summary>
    /// Both triggers are commands. Only TTError also sets TraceTriggerError.
    /// </summary>
    public enum TraceTriggers
    {
        TTBase                 = 0x02021300,
        [LexiconAttribute (Cmd = true, TraceTrigger=true, TraceTriggerError = true)] TTError =0x02021301,
        [LexiconAttribute (Cmd = true, TraceTrigger=true)] TTHold       =0x02021302
    }

    /// <summary>
    /// VHome and AHome occupy the same offsets (0x41, 0x42) in the TrajectoryHome block that V and
    /// A occupy in the Trajectory block, one PC class apart (0x0F versus 0x0E).
    /// </summary>
    public enum TrajectoryHomeParams
    {
        TrajectoryHomeBase     = 0x02020F40,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)] VHome =0x02020F41,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)] AHome =0x02020F42
    }

    public enum TrajectoryParams
    {
        TrajectoryBase         = 0x02020E40,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)] V =0x02020E41,
        [LexiconAttribute (Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)] A =0x02020E42
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.MotorSim.AutoFocus
{
    /// <summary>
    /// The simulator groups reuse the type names PC and Params in separate namespaces, so callers
    /// must qualify them by namespace. Shifting 0x000E0300 left eight bits gives 0x0E030000, whose
    /// 0x40 offset is this group's ParamsBase.
    /// </summary>
    public enum PC
    {
        PCParams = 0x000E0300
    }

    public enum Params
    {
        ParamsBase       = 0x0E030040,
        LowHardStopPos   = 0x0E030041,
        HighHardStopPos  = 0x0E030042,
        Stalled          = 0x0E030043
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.MotorSim.FastStage
{
    public enum PC
    {
        PCParams = 0x000E0100
    }

    public enum Params
    {
        ParamsBase       = 0x0E010040,
        LowHardStopPos   = 0x0E010041,
        HighHardStopPos  = 0x0E010042,
        Stalled          = 0x0E010043
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.MotorSim.SlowStage
{
    public enum PC
    {
        PCParams = 0x000E0200
    }

    /// <summary>
    /// The slow-stage simulator adds soft stops, a reference-flag position and two error terms.
    /// This moves Stalled to offset 0x48, whereas it is 0x43 in the AutoFocus and FastStage
    /// simulator groups.
    /// </summary>
    public enum Params
    {
        ParamsBase       = 0x0E020040,
        LowHardStopPos   = 0x0E020041,
        HighHardStopPos  = 0x0E020042,
        LowSoftStopPos   = 0x0E020043,
        HighSoftStopPos  = 0x0E020044,
        RefFlagPos       = 0x0E020045,
        CyclicError      = 0x0E020046,
        SlantError       = 0x0E020047,
        Stalled          = 0x0E020048
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Version
{
    /// <summary>
    /// The tag base 0x00005F5F shifted left eight bits gives 0x005F5F00. The version tags below
    /// count up by one from that value.
    /// </summary>
    public enum SSVC
    {
          SSVCSpecialClassTag = 0x00005F5F
    }

    public enum SoftwareSubSystemVersionTags 
    {
        ScanServerVersion = 0x005F5F01,
        LexiconVersion = 0x005F5F02,
        DSPVersion = 0x005F5F03,
        S2FPGAVersion = 0x005F5F04,
        S3FPGAVersion = 0x005F5F05
    }

    public enum SoftwareSubSystemVersionValue
    {
        /// <summary>
        /// This member is a plain decimal number, not a tag in the 0x005F5Fxx range, so it does not
        /// follow the shift pattern of the other groups.
        /// </summary>
        LexiconVersionValue = 20091202,
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Cassette
{
    /// <summary>
    /// As with the other state machines, this PC value shifted left eight bits equals the first
    /// state, Idle (0x10040100).
    /// </summary>
    public enum PC
    {
        PCCassetteStates = 0x00100401
    }

    /// <summary>
    /// Idle holds the base value itself, and the other states follow at +1 to +9, unlike the motor
    /// groups, where the base is a separate member.
    /// </summary>
    public enum States
    {
        Idle            = 0x10040100,
        Ready           = 0x10040101,
        Opening         = 0x10040102,
        Open            = 0x10040103,
        Closing         = 0x10040104,
        Diagnostic      = 0x10040105,
        Error           = 0x10040106,
        Exit            = 0x10040107,
        Recover         = 0x10040108,
        Suspended       = 0x10040109
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Collate
{
    public enum PC
    {
        PCCollateStates = 0x00100601
    }

    public enum States
    {
        Idle            = 0x10060100,
        Ready           = 0x10060101,
        Collate         = 0x10060102,
        Error           = 0x10060103,
        Exit            = 0x10060104,
        Finish          = 0x10060105
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Error
{
    public enum PC
    {
        PCErrorStates = 0x00100301
    }

    public enum States
    {
        Idle            = 0x10030100,
        Monitoring      = 0x10030101,
        TryFixing       = 0x10030102,
        Erroring        = 0x10030103,
        Error           = 0x10030104,
        Exit            = 0x10030105
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.Scan
{
    public enum PC
    {
        PCScanStates = 0x00100501
    }

    public enum States
    {
        Idle            = 0x10050100,
        Ready           = 0x10050101,
        WaitingForLoad  = 0x10050102,
        Loading         = 0x10050103,
        Scanning        = 0x10050104,
        WaitingForEject = 0x10050105,
        Ejecting        = 0x10050106,
        Error           = 0x10050107,
        Exit            = 0x10050108,
        Finish          = 0x10050109,
        Suspending      = 0x1005010A,
        Suspended       = 0x1005010B
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.System
{
    public enum PC
    {
        PCSSystemStates = 0x00100201
    }

    /// <summary>
    /// States run without gaps from 0x10020100 to 0x10020111. A new state takes 0x10020112 so that
    /// existing values stay unchanged.
    /// </summary>
    public enum States
    {
        Idle            = 0x10020100,
        StartUp         = 0x10020101,
        Connecting      = 0x10020102,
        Initialize      = 0x10020103,
        WarmUp          = 0x10020104,
        Offline         = 0x10020105,
        Ready           = 0x10020106,
        Scanning        = 0x10020107,
        StoppingScan    = 0x10020108,
        Diagnostic      = 0x10020109,
        Error           = 0x1002010A,
        Shutdown        = 0x1002010B,
        Exit            = 0x1002010C,
		Suspending	= 0x1002010D,
		Suspended	= 0x1002010E,
        LasersOff       = 0x1002010F,
		SwitchingOffLasers	=0x10020110,
		SelfTest			=0x10020111
    }
}
