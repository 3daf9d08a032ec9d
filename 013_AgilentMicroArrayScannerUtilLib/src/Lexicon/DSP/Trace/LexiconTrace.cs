/*
 * Codes for the DSP trace facility. TraceParams hold the trigger sizes and the rate, and TraceMode
 * is the enumerated mode item with TraceModes beside it. TraceChannels name what can be recorded
 * and TraceResults name the recorded data. The diagnostic DAC enums number four channels with
 * their scales and offsets. Each base is its PC number shifted left 8 bits.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Trace
{
    public enum ChannelModes
    {
        /// <summary>
        /// This enum carries no Lexicon attributes, and its first member shares the enum's name,
        /// which C# allows.
        /// </summary>
        ChannelModes = 0x7e020600,
        ChannelOn = 0x7e020601,
        ChannelOff = 0x7e020602,
    }

    public enum DSPExecErrorCodes
    {
        DSPExecErrorCodesBase = 0x7e020b00,
        [Lexicon(StatusVal = true)]    NoError = 0x7e020b01,
        [Lexicon(StatusVal = true)]    IllegalModeChangeError = 0x7e020b02,
        [Lexicon(StatusVal = true)]    CantSendTraceMessageError = 0x7e020b03,
    }

    public enum DSPExecErrors
    {
        DSPExecErrorsBase = 0x7e020a00,
        /// <summary>
        /// LastErrorCode is both a command and an enumerated status, next to the DSPExecErrorCodes
        /// list at 0x7e020b00.
        /// </summary>
        [Lexicon(Cmd = true, Status = true, EnumeratedStatusVal = true)]     LastErrorCode = 0x7e020a01,
    }

    public enum DiagnosticDACChannels
    {
        DiagnosticDACChannelsBase = 0x7e020700,
        /// <summary>
        /// Implicit numbering gives DACChannel0Channel 0x7e020701 through DACChannel3Channel
        /// 0x7e020704.
        /// </summary>
        DACChannel0Channel,
        DACChannel1Channel,
        DACChannel2Channel,
        DACChannel3Channel,
    }

    public enum DiagnosticDACOffsets
    {
        /// <summary>
        /// The offsets start at 0x40 within area 0x7e0209, like TRFloatBase in the results, so
        /// DACChannel0Offset is 0x7e020941.
        /// </summary>
        DiagnosticDACOffsetsBase = 0x7e020940,
        DACChannel0Offset,
        DACChannel1Offset,
        DACChannel2Offset,
        DACChannel3Offset,
    }

    public enum DiagnosticDACScales
    {
        /// <summary>
        /// Scales use the same 0x40 start within area 0x7e0208, so DACChannel3Scale is 0x7e020844.
        /// </summary>
        DiagnosticDACScalesBase = 0x7e020840,
        DACChannel0Scale,
        DACChannel1Scale,
        DACChannel2Scale,
        DACChannel3Scale,
    }

    public enum PC
    {
        PCTraceParams = 0x7e0200,
        PCTraceMode,
        PCTraceModes,
        PCTraceChannels,
        PCTraceResults,
        PCTraceTriggers,
        PCChannelModes,
        PCDiagnosticDACChannels,
        PCDiagnosticDACScales,
        PCDiagnosticDACOffsets,
        PCDSPExecErrors,
        PCDSPExecErrorCodes,
        PCHostErrorCodes,
        PCInfoCodes,
    }

    public enum TraceChannels
    {
        TCBase = 0x7e020300,
        /// <summary>
        /// Channel codes do not map to result codes by a fixed step. TCIntChannel0 0x7e020302 and
        /// TRIntChannel0 0x7e020402 differ by 0x100, but TCFloatChannel0 0x7e020306 goes with
        /// TRFloatChannel0 0x7e020441.
        /// </summary>
        [Lexicon(Cmd = true, TraceChannel = true)]   TCTimeStamp = 0x7e020301,
        [Lexicon(Cmd = true, TraceChannel = true)]   TCIntChannel0 = 0x7e020302,
        [Lexicon(Cmd = true, TraceChannel = true)]   TCIntChannel1 = 0x7e020303,
        [Lexicon(Cmd = true, TraceChannel = true)]   TCIntChannel2 = 0x7e020304,
        [Lexicon(Cmd = true, TraceChannel = true)]   TCIntChannel3 = 0x7e020305,
        [Lexicon(Cmd = true, TraceChannel = true)]   TCFloatChannel0 = 0x7e020306,
        [Lexicon(Cmd = true, TraceChannel = true)]   TCFloatChannel1 = 0x7e020307,
        [Lexicon(Cmd = true, TraceChannel = true)]   TCFloatChannel2 = 0x7e020308,
        [Lexicon(Cmd = true, TraceChannel = true)]   TCFloatChannel3 = 0x7e020309,
    }

    public enum TraceMode
    {
        TraceModeBase = 0x7e020100,
        [Lexicon(Cmd = true, Status = true, EnumeratedStatusVal = true)]     Mode = 0x7e020101,
    }

    public enum TraceModes
    {
        TraceModesBase = 0x7e020200,
        /// <summary>
        /// Each mode is marked both StatusVal and CmdVal, so the same codes serve as command values
        /// and as status values.
        /// </summary>
        [Lexicon(StatusVal = true, CmdVal = true)]     ModeIdle = 0x7e020201,
        [Lexicon(StatusVal = true, CmdVal = true)]     ModeTrace = 0x7e020202,
        [Lexicon(StatusVal = true, CmdVal = true)]     ModeTriggered = 0x7e020203,
        [Lexicon(StatusVal = true, CmdVal = true)]     ModeComplete = 0x7e020204,
        [Lexicon(StatusVal = true, CmdVal = true)]     ModeDump = 0x7e020205,
    }

    public enum TraceParams
    {
        TraceParamsBase = 0x7e020000,
        [Lexicon(Cmd = true, Status = true)]      PreTriggerSize = 0x7e020001,
        [Lexicon(Cmd = true, Status = true)]      PostTriggerSize = 0x7e020002,
        [Lexicon(Cmd = true, Status = true)]      TraceRate = 0x7e020003,
    }

    public enum TraceResults
    {
        TRIntBase = 0x7e020400,
        [Lexicon(TraceResult = true)]                TRTimeStamp = 0x7e020401,
        [Lexicon(TraceResult = true)]                TRIntChannel0 = 0x7e020402,
        [Lexicon(TraceResult = true)]                TRIntChannel1 = 0x7e020403,
        [Lexicon(TraceResult = true)]                TRIntChannel2 = 0x7e020404,
        [Lexicon(TraceResult = true)]                TRIntChannel3 = 0x7e020405,
        /// <summary>
        /// Float results restart at offset 0x40 of the area, leaving room between the two groups.
        /// </summary>
        TRFloatBase = 0x7e020440,
        [Lexicon(TraceResult = true)]                TRFloatChannel0 = 0x7e020441,
        [Lexicon(TraceResult = true)]                TRFloatChannel1 = 0x7e020442,
        [Lexicon(TraceResult = true)]                TRFloatChannel2 = 0x7e020443,
        [Lexicon(TraceResult = true)]                TRFloatChannel3 = 0x7e020444,
    }

    public enum TraceTriggers
    {
        /// <summary>
        /// Only the base exists here, and no trigger items are defined under it.
        /// </summary>
        TraceTriggersBase = 0x7e020500,
    }
}
