/*
 * Defines the numeric lexicon codes for the feed-forward activity. The PC enum numbers each
 * category, and each category enum below takes its base from one of those numbers. A category's
 * base is its PC value shifted left by eight bits, so PCInfo 0x91503 becomes InfoBase 0x9150300,
 * and the entries count up in the low byte. Every member past a base carries a LexiconAttribute
 * flag: Info, Warning, HostError or a Flash level. The base members carry none.
 */
using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.FeedForward
{
    /// <summary>
    /// PC line reference for Activity.FeedForward
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// All eight categories share the prefix 0x915 and differ only in the last hex digit, 0 to
        /// 7. Multiplying by 0x100 gives a category's block, for example PCNominals 0x91504 gives
        /// Nominals block 0x9150400 and PCTimeOutConstant 0x91505 gives TimeOutBase 0x9150500.
        /// </summary>
        PCErrors              = 0x91500,
        PCWarnings            = 0x91501,
        PCHostErrorCodes      = 0x91502,
        PCInfo                = 0x91503,
        PCNominals            = 0x91504,
        PCTimeOutConstant     = 0x91505,
        PCSlopeQuality        = 0x91506,
        PCFFCalculation       = 0x91507,
        }

    /// <summary>
    /// Enum for message codes for Activity.FeedForward.DebugStuff
    /// </summary>
    public enum Info
    {
        /// <summary>
        /// Info entries run from 0x01 to 0x10 above InfoBase. SlopeTooSmall, at 0x9150310, is the
        /// sixteenth and still lies inside the 0x9150300 block taken from PCInfo.
        /// </summary>
        InfoBase = 0x9150300,
        [LexiconAttribute(Info = true)]
        BeginAFFF = 0x9150301,
        [LexiconAttribute(Info = true)]
        EndAFFF = 0x9150302,
        [LexiconAttribute(Info = true)]
        BeginSlideSlopeTrace = 0x9150303,
        [LexiconAttribute(Info = true)]
        EndSlideSlopeTrace = 0x9150304,
        [LexiconAttribute(Info = true)]
        ExtractingSlideSlope = 0x9150305,
        [LexiconAttribute(Info = true)]
        CalculatingSlideSlope = 0x9150306,
        [LexiconAttribute(Info = true)]
        ReportSlideSlope = 0x9150307,
        [LexiconAttribute(Info = true)]
        BeginFSTrajectory = 0x9150308,
        [LexiconAttribute(Info = true)]
        FinishedFSTrajectory = 0x9150309,
        [LexiconAttribute(Info = true)]
        BeginFFSysIDTrace = 0x915030A,
        [LexiconAttribute(Info = true)]
        FinishedFFSysIDTrace = 0x915030B,
        [LexiconAttribute(Info = true)]
        ExtractingFFSysIDTrace = 0x915030C,
        [LexiconAttribute(Info = true)]
        CalculatingFFDrive = 0x915030D,
        [LexiconAttribute(Info = true)]
        FinishedFFDrive = 0x915030E,
        [LexiconAttribute(Info = true)]
        DownloadingFFDrive = 0x915030F,
    	[LexiconAttribute(Info = true)]
        SlopeTooSmall = 0x9150310,
        }

    /// <summary>
    /// Enum for nominals for Activity.FeedForward
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// Nominals splits its block by low byte. Items from 0x00 sit under NominalsIntBase and
        /// items from 0x40 sit under NominalsFloatBase, so fftN is 0x9150401 and DoFeedForward is
        /// 0x9150441. The int segment can hold entries 0x01 to 0x3F before it would reach the float
        /// base.
        /// </summary>
        NominalsIntBase = 0x9150400,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        fftN = 0x9150401,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        NumSkippedCycles = 0x9150402,

        NominalsFloatBase = 0x9150440,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoFeedForward = 0x9150441,
        }

    /// <summary>
    /// Enum for slope quality parameters for Activity.FeedForward
    /// </summary>
    public enum SlopeQuality
    {
        /// <summary>
        /// Uses the same split as Nominals inside block 0x9150600 from PCSlopeQuality.
        /// MinNumPointsSlopeFit is in the 0x00 segment, and the two slide-slope limits are in the
        /// 0x40 segment at 0x41 and 0x42.
        /// </summary>
        SlopeQualityIntBase = 0x9150600,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MinNumPointsSlopeFit = 0x9150601,

        SlopeQualityBase = 0x9150640,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MaxSlideSlope = 0x9150641,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MinSlideSlope = 0x9150642,
        }

    /// <summary>
    /// Enum for time-out constants for Activity.FeedForward
    /// </summary>
    public enum TimeOutConstant
    {
        /// <summary>
        /// Block 0x9150500 comes from PCTimeOutConstant. The three time-out entries take 0x01 to
        /// 0x03 and are flagged with Flash level VeryHigh like the other parameter enums here.
        /// </summary>
        TimeOutBase = 0x9150500,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MoveTimeOutConstant = 0x9150501,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        TraceTimeOutConstant = 0x9150502,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SysIDTimeOutConstant = 0x9150503,
        }

    /// <summary>
    /// Enum for host error codes of Activity.FeedForward (PCHostErrorCodes)
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// This block is taken from PCHostErrorCodes 0x91502, not from PCErrors 0x91500, so it
        /// starts at 0x9150200. Each entry is flagged HostError.
        /// </summary>
        ErrorCodesBase = 0x9150200,
        [LexiconAttribute(HostError = true)]
        UnexpectedActivityError = 0x9150201,
        [LexiconAttribute(HostError = true)]
        TraceTimedOut = 0x9150203,
        [LexiconAttribute(HostError = true)]
        SysIDTimedOut = 0x9150204,
        [LexiconAttribute(HostError = true)]
        FastStageMoveTimedOut = 0x9150205,
        [LexiconAttribute(HostError = true)]
        FeedForwardFailed = 0x9150206
        }

    /// <summary>
    /// Enum for warning codes for Activity.FeedForward
    /// </summary>
    public enum Warnings
    {
        /// <summary>
        /// The warning block 0x9150100 comes from PCWarnings 0x91501. Its three entries are flagged
        /// Warning rather than HostError.
        /// </summary>
        WarningCodesBase = 0x9150100,
        [LexiconAttribute(Warning = true)]
        SlopeFitWindowTooNarrow = 0x9150101,
        [LexiconAttribute(Warning = true)]
        SlopeTooLarge = 0x9150102,
        [LexiconAttribute(Warning = true)]
        WrongFFIndexRange = 0x9150103
        }
    }
