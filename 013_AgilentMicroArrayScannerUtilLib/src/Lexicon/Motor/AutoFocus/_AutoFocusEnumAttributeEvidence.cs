/*
 * Declares the numeric identifiers for autofocus motor items, with one enum per block of
 * parameters, states, trace data or system-identification settings. Each enum opens with a base
 * member set to a fixed literal, and C# numbers every later member one above the member before it,
 * so each identifier depends on the base and on the member's position. The base members carry no
 * LexiconAttribute. Every other member carries one whose flags mark it as commandable, status,
 * trace channel, trace result, flash level or preserved. TraceResults and SysIDParams split their
 * block into a lower run and a run starting 64 above the base.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus
{
    /// <summary>
    /// Members count up from PIDFloatBase, so DACLimit is 33751361, KP 33751362 and
    /// KILimit_Whistle_LowGain 33751375. Inserting, removing or reordering a member changes the
    /// identifier of every member after it.
    /// </summary>
    public enum PIDParams
    {
        PIDFloatBase = 33751360,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        DACLimit,

        /// <summary>
        /// KP through KILimit carry both Cmd and Preserve, while DACLimit above carries Cmd without
        /// Preserve.
        /// </summary>
        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KP,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KD,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KI,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KILimit,

        /// <summary>
        /// The _Whistle and _Whistle_LowGain entries keep Flash and Preserve but drop Cmd, unlike
        /// the first five gains.
        /// </summary>
        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        DACLimit_Whistle,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KP_Whistle,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KD_Whistle,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KI_Whistle,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KILimit_Whistle,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        DACLimit_Whistle_LowGain,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KP_Whistle_LowGain,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KD_Whistle_LowGain,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KI_Whistle_LowGain,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        KILimit_Whistle_LowGain
    }

    /// <summary>
    /// DACLimitHome, KPHome and KDHome (33756737 to 33756739) are Cmd without Preserve. The two
    /// whistle entries after them are the reverse: Preserve without Cmd.
    /// </summary>
    public enum PIDHomeParams
    {
        PIDHomeFloatBase = 33756736,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        DACLimitHome,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        KPHome,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        KDHome,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        DACLimitHome_Whistle,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel, Preserve = true)]
        DACLimitHome_Whistle_LowGain
    }

    /// <summary>
    /// V is 33754177 and A is 33754178. The trailing comma after A is legal C# and adds no member.
    /// </summary>
    public enum TrajectoryParams
    {
        TrajectoryBase = 33754176,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        V,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        A,
    }

    public enum TrajectoryHomeParams
    {
        TrajectoryHomeBase = 33756992,
        
        /// <summary>
        /// The explicit base + 1 gives the same value that implicit numbering would, 33756993, and
        /// AHome follows at 33756994.
        /// </summary>
        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        VHome = TrajectoryHomeBase + 1,

        [LexiconAttribute(Cmd = true, Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Devel)]
        AHome
    }

    public enum ScanParams
    {
        /// <summary>
        /// IsDepthScan resolves to 33755393 and is the only member here; it carries no
        /// LexiconAttribute at all.
        /// </summary>
        ScanModeParamsIntBase = 33755392,

        IsDepthScan = ScanModeParamsIntBase + 1   // 0 for TB, 1 for Depth
    }

    public enum SubState
    {
        SubStateBase = 33752576,

        /// <summary>
        /// The only member here, 33752577, is flagged both Status and EnumeratedStatusVal.
        /// </summary>
        [LexiconAttribute(Status = true, EnumeratedStatusVal = true)]
        SubState
    }

    /// <summary>
    /// Setup is 33752833 and ReachedGlass 33752847. The first nine names match the FastStage
    /// SubStates in the same order, and HoldFocus through ReachedGlass are six more after them.
    /// </summary>
    public enum SubStates
    {
        SubStatesBase = 33752832,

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
        NAPJ,

        [LexiconAttribute(StatusVal = true)]
        HoldFocus,

        [LexiconAttribute(StatusVal = true)]
        TrackFocus,

        [LexiconAttribute(StatusVal = true)]
        LeaveGlass,

        [LexiconAttribute(StatusVal = true)]
        TurnAround,

        [LexiconAttribute(StatusVal = true)]
        ReturnToGlass,

        [LexiconAttribute(StatusVal = true)]
        ReachedGlass
    }
    
    /// <summary>
    /// TTError (33756417) is the only trigger that also sets TraceTriggerError; TTHold (33756418)
    /// sets only Cmd and TraceTrigger.
    /// </summary>
    public enum TraceTriggers
    {
        TTBase = 33756416,

        [LexiconAttribute(Cmd = true, TraceTrigger = true, TraceTriggerError = true)]
        TTError,

        [LexiconAttribute(Cmd = true, TraceTrigger = true)]
        TTHold
    }

    /// <summary>
    /// Fifteen channels are numbered from TCMode at 33755905 to TCFFCurrent at 33755919. The block
    /// has no split, so every channel sits in the run just above TCBase.
    /// </summary>
    public enum TraceChannels
    {
        TCBase = 33755904,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCMode,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCSubState,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCCurrent,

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
        TCIntegralTerm,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCActualPSDPosition,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCPSDLowSignal,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCPSDHighSignal,
        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCFFIndex,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCFFSlope,

        [LexiconAttribute(Cmd = true, TraceChannel = true)]         // trace channel
        TCFFCurrent
    }

    public enum TraceResults
    {
        /// <summary>
        /// The lower run holds TRMode (base + 1) and TRSubState (base + 2). Any further explicit
        /// value here must stay below base + 64. C# accepts duplicate enum values without error, so
        /// base + 64 would silently equal TRFloatBase.
        /// </summary>
        TRIntBase = 33756160,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRMode = TRIntBase + 1,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRSubState = TRIntBase + 2,

        /// <summary>
        /// TRFloatBase is 33756224, so TRCurrent is 33756225 and each following result is one
        /// higher.
        /// </summary>
        TRFloatBase = TRIntBase + 64,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRCurrent,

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
        TRIntegralTerm,
        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRActualPSDPosition,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRPSDHighSignal,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRPSDLowSignal,
        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRFFIndex,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRFFSlope,

        [LexiconAttribute(TraceResult = true)]         // tracechannel result
        TRFFCurrent
    }

    public enum SysIDParams
    {
        /// <summary>
        /// SysIDType sits in the lower run at 33751553. SysIDBase opens the upper run at 33751616,
        /// giving Amp 33751617 through SysIDZero 33751621.
        /// </summary>
        SysIDIntBase = 33751552,
        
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

    /// <summary>
    /// Neutral resolves to 33755713 and is flashed at the Service level rather than Devel. It has
    /// no Cmd flag.
    /// </summary>
    public enum Positions
    {
        PositionsBase = 33755712,

        [LexiconAttribute(Flash = Agilent.MicroArrayScanner.UtilLib.Lexicon.LexiconAttribute.FlashLevel.Service)]
        Neutral = PositionsBase + 1
    }

    /// <summary>
    /// Nine StatusVal values are numbered from ClosedLoopSine at 33757697 to ClosedLoopFFScan at
    /// 33757705. This enum type is distinct from the SysIDParams.SysIDType member, although the two
    /// share a name.
    /// </summary>
    public enum SysIDType
    {
        SysIDTypeBase = 33757696,

        [LexiconAttribute(StatusVal = true)]
        ClosedLoopSine,

        [LexiconAttribute(StatusVal = true)]
        ClosedLoopStep,

        [LexiconAttribute(StatusVal = true)]
        OpenLoopSine,

        [LexiconAttribute(StatusVal = true)]
        ClosedPSDLoopSine,

        [LexiconAttribute(StatusVal = true)]
        OpenLoopFFGenerate,

        [LexiconAttribute(StatusVal = true)]
        OpenLoopFFTest,

        [LexiconAttribute(StatusVal = true)]
        ClosedLoopFFTest,

        [LexiconAttribute(StatusVal = true)]
        ClosedLoopJitter,

        [LexiconAttribute(StatusVal = true)]
        ClosedLoopFFScan
    }
}
