/*
 * Declares the numeric identifiers for fast-stage motor items. Unlike the literal bases used for
 * autofocus, every block here is derived from a PC code. Each group enum shifts its PC value left
 * 8 bits to reserve a 256-value block, then numbers its members upward from that base. Most
 * parameter groups add 64 to the base, or split their block into a lower run and a run from base +
 * 64. Members carry LexiconAttribute flags for command, status, display, flash level or trace use.
 * Because the PC values and member values are implicit, their order fixes every identifier, and
 * reordering either renumbers whole blocks.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage
{
    /// <summary>
    /// PCFlash is 131328, and the 21 following codes count up by one to PCSysIDParams at 131349.
    /// Each code shifted left 8 bits gives a block base, for example PCPIDParams 131329 &lt;&lt; 8
    /// = 33620224. Consecutive codes therefore give bases 256 apart, and the largest, 131349
    /// &lt;&lt; 8 = 33625344, still fits in an int.
    /// </summary>
    public enum PC
    {
        PCFlash = 131328,
        PCPIDParams,
        PCMode,
        PCModes,
        PCSubState,
        PCSubStates,
        PCDSPExecErrors,
        PCInfoCodes,
        PCHostErrorCodes,
        PCDSPExecErrorCodes,
        PCTrajectoryParams,
        PCMoveParams,
        PCScanParams,
        PCPositions,
        PCMonitors,
        PCTraceChannels,
        PCTraceResults,
        PCTraceTriggers,
        PCPIDHomeParams,
        PCTrajectoryHomeParams,
        PCGeneralParams,
        PCSysIDParams
    }

    public enum DSPExecErrorCodes
    {
        /// <summary>
        /// PCDSPExecErrorCodes is 131337, so the base is 33622272. NoError is set explicitly to
        /// base + 1 (33622273), so no code sits on the base itself, and IllegalModeChange follows
        /// at 33622274.
        /// </summary>
        DSPExecErrorCodesBase = ((int)PC.PCDSPExecErrorCodes << 8),

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        NoError = DSPExecErrorCodesBase + 1,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        IllegalModeChange,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        TooFewScanLines,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ImpossibleTrajectory,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        FollowingErrorTooLarge,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        AveragePowerLimitExceeded,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        AverageMonitorPowerLimitExceeded,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        FastStageEncoderFailure,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        MoveOutOfBounds,

        /// <summary>
        /// WrongPolarization is the only code in this enum whose attribute sets StatusVal without
        /// DSPError.
        /// </summary>
        [LexiconAttribute(StatusVal = true)]
        WrongPolarization,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ServoLoopDivideByZero,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        CantCreateTriggerMessage,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        MoveBadSubState,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ScanPositionCtrlBadSubState,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        HomeBadSubState,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        BadMotorState,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        UnknownPC,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseUnknownPID,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        BadDACLimit,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseUnknownPIDHome,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        BadDACLimitHome,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseTrajectoryParams,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseTrajectoryParamsHome,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseMoveModeParams,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        TimeConstantToSmall,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseScanModeParams,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseControlMode,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseUnknownTraceChannel,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseUnknownTraceTrigger,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseGeneral,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseGeneralWrongMode,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseGeneralLengthNotOne,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        ParseErrors
    }

    public enum Errors
    {
        /// <summary>
        /// The cast binds tighter than the shift, so this is 131334 &lt;&lt; 8 = 33621504, and
        /// LastErrorCode is 33621505.
        /// </summary>
        ErrorsBase = (int)PC.PCDSPExecErrors << 8,

        [LexiconAttribute(Status = true, Cmd = true, EnumeratedStatusVal = true)]
        LastErrorCode = ErrorsBase + 1
    }

    public enum Mode
    {
        /// <summary>
        /// PCMode 131330 &lt;&lt; 8 gives 33620480, so Mode is 33620481. It is flagged Status, Cmd
        /// and EnumeratedStatusVal.
        /// </summary>
        ModeBase = (int)PC.PCMode << 8,

        [LexiconAttribute(Status = true, Cmd = true, EnumeratedStatusVal = true)]
        Mode
    }

    public enum Modes
    {
        /// <summary>
        /// The base is 131331 &lt;&lt; 8 = 33620736, so ModeUninitialized is 33620737 and
        /// ModeConstant 33620746. Every mode carries both StatusVal and CmdVal, whereas SubStates
        /// values carry StatusVal alone.
        /// </summary>
        ModesBase = ((int)PC.PCModes << 8),

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeUninitialized,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeHome,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeMove,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeScanPositionControl,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeScanVelocityControl,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeHold,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeOpenLoop,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeFeedForward,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeSysID,
        
        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeConstant
    }

    public enum SubState
    {
        /// <summary>
        /// The base is 131332 &lt;&lt; 8 = 33620992, so the single SubState member is 33620993.
        /// </summary>
        SubStateBase = (int)PC.PCSubState << 8,

        [LexiconAttribute(Status = true, EnumeratedStatusVal = true)]
        SubState
    }

    public enum SubStates
    {
        /// <summary>
        /// The base is 131333 &lt;&lt; 8 = 33621248, so Setup is 33621249 and NAPJ 33621257.
        /// </summary>
        SubStatesBase = ((int)PC.PCSubStates << 8),

        [LexiconAttribute(StatusVal = true)]
        Setup,

        [LexiconAttribute(StatusVal = true)]
        Settle,

        [LexiconAttribute(StatusVal = true)]
        PAPJ,

        [LexiconAttribute(StatusVal = true)]
        PA,

        [LexiconAttribute(StatusVal = true)]
        PANJ,

        [LexiconAttribute(StatusVal = true)]
        Coast,

        [LexiconAttribute(StatusVal = true)]
        NANJ,

        [LexiconAttribute(StatusVal = true)]
        NA,

        [LexiconAttribute(StatusVal = true)]
        NAPJ
    }

    public enum PIDParams
    {
        /// <summary>
        /// The parentheses are needed because + binds tighter than &lt;&lt; in C#. Without them the
        /// expression would be 131329 &lt;&lt; 72. Shift counts on int are masked to five bits, and
        /// 72 masks to 8, so the result would be 33620224, silently losing the 64. With them the
        /// base is 33620288, DACLimit is 33620289 and KDScan 33620298. No member in this enum sets
        /// Preserve.
        /// </summary>
        PIDFloatBase = ((int)PC.PCPIDParams << 8) + 64,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        DACLimit,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        KP,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        KD,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        KI,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        KILimit,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        C,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        VF,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        AF,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        KPScan,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        KDScan
    }

    public enum PIDHomeParams
    {
        /// <summary>
        /// The base is (131346 &lt;&lt; 8) + 64 = 33624640, so DACLimitHome is 33624641 and KDHome
        /// 33624643. The trailing comma adds no member.
        /// </summary>
        PIDHomeFloatBase = ((int)PC.PCPIDHomeParams << 8) + 64,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        DACLimitHome,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        KPHome,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        KDHome,
    }

    public enum TrajectoryParams
    {
        /// <summary>
        /// The base is (131338 &lt;&lt; 8) + 64 = 33622592, giving V 33622593, A 33622594 and J
        /// 33622595.
        /// </summary>
        TrajectoryBase = ((int)PC.PCTrajectoryParams << 8) + 64,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        V,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        A,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        J
    }

    public enum TrajectoryHomeParams
    {
        /// <summary>
        /// The base is (131347 &lt;&lt; 8) + 64 = 33624896. VHome is implicitly 33624897, the same
        /// offset that the autofocus version sets explicitly.
        /// </summary>
        TrajectoryHomeBase = ((int)PC.PCTrajectoryHomeParams << 8) + 64,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        VHome,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        AHome
    }

    public enum MoveParams
    {
        /// <summary>
        /// The base is (131339 &lt;&lt; 8) + 64 = 33622848, so CurrentPosition is 33622849 and
        /// MoveCompletionSettlingTime 33622852.
        /// </summary>
        MoveParamsBase = ((int)PC.PCMoveParams << 8) + 64,

        /// <summary>
        /// CurrentPosition is the only status-only member here. Its format string prints four
        /// decimals and an " mm" suffix, so 1.5 renders as "1.5000 mm".
        /// </summary>
        [LexiconAttribute(Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = 1000)]
        CurrentPosition,

        /// <summary>
        /// TargetPosition is Cmd without a Flash level, unlike the two completion settings after
        /// it.
        /// </summary>
        [LexiconAttribute(Cmd = true)]
        TargetPosition,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        MoveCompletionTolerance,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        MoveCompletionSettlingTime
    }

    public enum GeneralParams
    {
        /// <summary>
        /// HLDelayCount sits in the lower run at 33625089, one above the base 131348 &lt;&lt; 8 =
        /// 33625088. GeneralParamsFloatBase is 33625152, so MotorPowerLimit is 33625153. Adding
        /// more than 63 lower-run members would reach the upper base and silently duplicate its
        /// value.
        /// </summary>
        GeneralParamsIntBase = (int)PC.PCGeneralParams << 8,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        HLDelayCount,

        GeneralParamsFloatBase = GeneralParamsIntBase + 64,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        MotorPowerLimit,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        EncoderResolution,

        /// <summary>
        /// HighMotionLimit and LowMotionLimit are both Cmd and Status and share the four-decimal mm
        /// format. They are not flashed.
        /// </summary>
        [LexiconAttribute(Cmd = true, Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = 1000)]
        HighMotionLimit,

        [LexiconAttribute(Cmd = true, Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = 1000)]
        LowMotionLimit,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        TravelRange,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        EncoderZeroPosition,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        FollowingErrorTolerance,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        FollowingErrorTimeConstant,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        MotorPowerTimeConstant
    }

    public enum Monitors
    {
        /// <summary>
        /// The base is (131342 &lt;&lt; 8) + 64 = 33623616, so MaxFollowingError is 33623617 and
        /// AveragePower 33623618.
        /// </summary>
        MonitorFloatBase = ((int)PC.PCMonitors << 8) + 64,

        [LexiconAttribute(Cmd = true, Status = true, DisplayFormat = "{0:F4} mm", DisplayScale = 1000)]
        MaxFollowingError,

        /// <summary>
        /// "{0:F2} %" prints two decimals, so 12.5 renders as "12.50 %".
        /// </summary>
        [LexiconAttribute(Status = true, DisplayFormat = "{0:F2} %", DisplayScale = 100)]
        AveragePower
    }

    public enum ScanParams
    {
        /// <summary>
        /// The base is 131340 &lt;&lt; 8 = 33623040. NumScanLines through FirstScanLineIsTB take
        /// 33623041 to 33623045, and the upper run starts at 33623104 with PixelSize at 33623105.
        /// </summary>
        ScanModeParamsIntBase = (int)PC.PCScanParams << 8,

        [LexiconAttribute(Cmd = true)]
        NumScanLines,

        [LexiconAttribute(Cmd = true)]
        NumScanPasses,

        /// <summary>
        /// This attribute sets no flags at all, so ExtraScanLines is neither Cmd, Status nor
        /// flashed.
        /// </summary>
        [LexiconAttribute()]
        ExtraScanLines,

        [LexiconAttribute(Cmd = true)]
        NumPixelsPerLine,

        [LexiconAttribute(Cmd = true)]
        FirstScanLineIsTB,

        ScanModeParamsFloatBase = ScanModeParamsIntBase + 64,

        [LexiconAttribute(Cmd = true)]
        PixelSize,

        [LexiconAttribute(Cmd = true)]
        LowScanRegionEdge,

        [LexiconAttribute(Cmd = true)]
        HighScanBorderWidth,

        [LexiconAttribute(Cmd = true)]
        LowScanBorderWidth,

        [LexiconAttribute(Cmd = true)]
        HighGlassLimit,

        [LexiconAttribute(Cmd = true)]
        LowGlassLimit,

        /// <summary>
        /// MaxVelocityForHiSensitivity is the only scan parameter given a Flash level.
        /// </summary>
        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Cmd = true)]
        MaxVelocityForHiSensitivity
    }

    public enum Positions
    {
        /// <summary>
        /// The base is (131341 &lt;&lt; 8) + 64 = 33623360. Datum is explicitly base + 1
        /// (33623361), which matches implicit numbering, and Park follows at 33623362.
        /// </summary>
        PositionsBase = ((int)PC.PCPositions << 8) + 64,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Service)]
        Datum = PositionsBase + 1,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        Park,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        SlideLoad,

        /// <summary>
        /// Datum, GreenLaserOffset, GreenEvenOddOffset, RedEvenOddOffset and FOVCenter use the
        /// Service flash level, while Park and SlideLoad use Devel.
        /// </summary>
        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Service)]
        GreenLaserOffset,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Service)]
        GreenEvenOddOffset,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Service)]
        RedEvenOddOffset,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Service)]
        FOVCenter
    }

    public enum TraceChannels
    {
        /// <summary>
        /// No + 64 offset is applied here. The base is 131343 &lt;&lt; 8 = 33623808, so TCMode is
        /// 33623809 and TCIntegralTerm 33623818.
        /// </summary>
        TCBase = ((int)PC.PCTraceChannels << 8),

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCMode,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCSubState,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCCurrent,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCAveragePower,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCCommandedPosition,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCActualPosition,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCPositionError,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCActualVelocity,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCVelocityError,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCIntegralTerm
    }

    public enum TraceResults
    {
        /// <summary>
        /// TRMode and TRSubState take base + 1 and base + 2 in the lower run from 131344 &lt;&lt; 8
        /// = 33624064. TRFloatBase is 33624128, so TRCurrent is 33624129 and TRIntegralTerm
        /// 33624136.
        /// </summary>
        TRIntBase = (int)PC.PCTraceResults << 8,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRMode = TRIntBase + 1,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRSubState = TRIntBase + 2,

        TRFloatBase = TRIntBase + 64,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRCurrent,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRAveragePower,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRCommandedPosition,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRActualPosition,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRPositionError,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRActualVelocity,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRVelocityError,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRIntegralTerm
    }

    public enum TraceTriggers
    {
        /// <summary>
        /// The base is 131345 &lt;&lt; 8 = 33624320, so TTError is 33624321 and TTHold 33624322.
        /// Only TTError also sets TraceTriggerError.
        /// </summary>
        TTBase = ((int)PC.PCTraceTriggers << 8),

        [LexiconAttribute(Cmd = true, TraceTrigger = true, TraceTriggerError = true)]
        TTError,

        [LexiconAttribute(Cmd = true, TraceTrigger = true)]
        TTHold
    }

    public enum SysIDParams
    {
        /// <summary>
        /// The base is 131349 &lt;&lt; 8 = 33625344, so SysIDType is 33625345. SysIDBase is
        /// 33625408, placing Amp at 33625409 and SysIDZero at 33625413.
        /// </summary>
        SysIDIntBase = (int)PC.PCSysIDParams << 8,
        
        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        SysIDType = SysIDIntBase + 1,

        SysIDBase = SysIDIntBase + 64,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        Amp,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        FStart,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        FStop,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        SweepTime,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        SysIDZero
    }
}
