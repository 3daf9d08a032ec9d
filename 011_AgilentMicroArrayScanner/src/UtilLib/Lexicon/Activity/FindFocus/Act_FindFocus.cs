/*
 * Defines the numeric lexicon codes for the find-focus activity. PC numbers seven categories,
 * 0x91400 to 0x91406. Each category enum's block is its PC value times 0x100, with the low byte
 * split into a 0x00 segment and a 0x40 segment. Info and Errs count up from their block's 0x00
 * point, and the parameter enums mostly live in the 0x40 segment. Every member past a base carries
 * a LexiconAttribute flag, and the base members carry none. The Warning enum has no base and
 * starts at 0.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.FindFocus
{
    /// <summary>
    /// PC line reference for Activity.FindFocus
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// The order of categories differs from the feed-forward lexicon, where PCHostErrorCodes is
        /// the third entry. Here it is 0x91401, so Errs is based at 0x9140100. In the same way
        /// PCDataQuality 0x91405 leads to DataQuality 0x9140540 in the 0x40 segment of that block.
        /// </summary>
        PCErrors              = 0x91400,
        PCHostErrorCodes      = 0x91401,
        PCInfo                = 0x91402,
        PCLinearFitParams     = 0x91403,
        PCSlideThicknessLimits= 0x91404,
        PCDataQuality         = 0x91405,
        PCNominals            = 0x91406
        }

    /// <summary>
    /// Enum for warning codes in Activity.FindFocus
    /// </summary>
    public enum Warning
    {
        [LexiconAttribute(Warning = true)]
        StageLinearity = 0
        }

    /// <summary>
    /// Enum for message codes for Activity.FindFocus.Debug
    /// </summary>
    public enum Info
    {
        /// <summary>
        /// The Info block 0x9140200 comes from PCInfo 0x91402, with entries 0x01 to 0x16 ending at
        /// FindingScanFocus 0x9140216. Info.StageLinearity (0x9140204) and Warning.StageLinearity
        /// (0) share a name but hold different values, so code that refers to them must qualify the
        /// enum.
        /// </summary>
        InfoBase = 0x9140200,
        [LexiconAttribute(Info = true)]
        BeginAFFindFocus = 0x9140201,
        [LexiconAttribute(Info = true)]
        EndAFFindFocus = 0x9140202,
        [LexiconAttribute(Info = true)]
        GlassThickness = 0x9140203,
        [LexiconAttribute(Info = true)]
        StageLinearity = 0x9140204,
        [LexiconAttribute(Info = true)]
        ExtractingTraceData = 0x9140205,
        [LexiconAttribute(Info = true)]
        SlopeAndIntercept = 0x9140206,
        [LexiconAttribute(Info = true)]
        XIntercept = 0x9140207,
        [LexiconAttribute(Info = true)]
        BeginFindFocusTrace = 0x9140208,
        [LexiconAttribute(Info = true)]
        PSDBaseline = 0x9140209,
        [LexiconAttribute(Info = true)]
        FindingFocus = 0x914020A,
        [LexiconAttribute(Info = true)]
        FindFocusPositionOnSR = 0x914020B,
        [LexiconAttribute(Info = true)]
        FindFocusPosition = 0x914020C,
        [LexiconAttribute(Info = true)]
        MovingStages = 0x914020D,
        [LexiconAttribute(Info = true)]
        FirstLinearPSDRegionIndices = 0x914020E,
        [LexiconAttribute(Info = true)]
        LinearPSDRegionNumPts = 0x914020F,
        [LexiconAttribute(Info = true)]
        SecondLinearPSDRegionIndices = 0x9140210,
        [LexiconAttribute(Info = true)]
        SlopeWarning = 0x9140211,
        [LexiconAttribute(Info = true)]
        AFPositionWarning = 0x9140212,
        [LexiconAttribute(Info = true)]
        MovingToLastFFLocation = 0x9140213,
        [LexiconAttribute(Info = true)]
        PSDTargetPosition = 0x9140214,
        [LexiconAttribute(Info = true)]
        BeginFrontSurfaceTrace = 0x9140215,
        [LexiconAttribute(Info = true)]
        FindingScanFocus = 0x9140216
        }

    /// <summary>
    /// double nominals for AF mode
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// Only the 0x40 segment of block 0x9140600 from PCNominals is used. The three entries are
        /// 0x41 to 0x43, and the 0x00 segment has no members.
        /// </summary>
        NominalsFloatBase = 0x9140640,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoFindFocus = 0x9140641,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        GlassReflectionIndex = 0x9140642,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        FrontSurfaceMinPos = 0x9140643
        }

    /// <summary>
    /// Enum for message codes for Activity.FindFocus
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// Errs is based on PCHostErrorCodes 0x91401 and runs from 0x01 to 0x13 above 0x9140100.
        /// FindFocusFailed is the last entry, at 0x9140113.
        /// </summary>
        ErrorCodesBase = 0x9140100,
        [LexiconAttribute(HostError = true)]
        DidNotFindInterceptPoint = 0x9140101,
        [LexiconAttribute(HostError = true)]
        NoFrontSurface = 0x9140102,
        [LexiconAttribute(HostError = true)]
        NoBackSurface = 0x9140103,
        [LexiconAttribute(HostError = true)]
        FoundTooManyInterceptPoints = 0x9140104,
        [LexiconAttribute(HostError = true)]
        MaxPSDTooSmall = 0x9140105,
        [LexiconAttribute(HostError = true)]
        MinPSDTooLarge = 0x9140106,
        [LexiconAttribute(HostError = true)]
        PSDRangeTooSmall = 0x9140107,
        [LexiconAttribute(HostError = true)]
        GlassThicknessNotInLimits = 0x9140108,
        [LexiconAttribute(HostError = true)]
        PSDBaselineTooHigh = 0x9140109,
        [LexiconAttribute(HostError = true)]
        PSDBaselineStdDevTooHigh = 0x914010A,
        [LexiconAttribute(HostError = true)]
        FitWindowTooNarrow = 0x914010B,
        [LexiconAttribute(HostError = true)]
        AFPositionError = 0x914010C,
        [LexiconAttribute(HostError = true)]
        InterceptNotInTolerance = 0x914010D,
        [LexiconAttribute(HostError = true)]
        SlopeError = 0x914010E,
        [LexiconAttribute(HostError = true)]
        NoValidFFPosition = 0x914010F,
        [LexiconAttribute(HostError = true)]
        WrongPSDPolarization = 0x9140110,
        [LexiconAttribute(HostError = true)]
        FrontSurfaceTooClose = 0x9140111,
        [LexiconAttribute(HostError = true)]
        AFPositionsUndefined = 0x9140112,
        [LexiconAttribute(HostError = true)]
        FindFocusFailed = 0x9140113
        }

    /// <summary>
    /// Enum for slide thickness parameter items in Activity.FindFocus
    /// </summary>
    public enum SlideThicknessLimits
    {
        /// <summary>
        /// The block comes from PCSlideThicknessLimits 0x91404 and uses only its 0x40 segment, so
        /// LowerLimit is 0x9140441 and UpperLimit is 0x9140442.
        /// </summary>
        SlideThicknessLimitsBase = 0x9140440,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        LowerLimit = 0x9140441,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        UpperLimit = 0x9140442
        }

    /// <summary>
    /// Enum for linear fit parameter items in Activity.FindFocus
    /// </summary>
    public enum LinearFitParams
    {
        /// <summary>
        /// The block comes from PCLinearFitParams 0x91403. MinNumPointsLinearFit alone sits in the
        /// 0x00 segment at 0x9140301. The remaining twelve entries fill 0x9140341 to 0x914034C
        /// under LinearFitParamsBase.
        /// </summary>
        LinearFitParamsIntBase = 0x9140300,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MinNumPointsLinearFit = 0x9140301,

        /// <summary>
        /// LinearFitParamsBase has no "Float" in its name, but it sits at the same 0x40 offset that
        /// NominalsFloatBase uses in the other blocks.
        /// </summary>
        LinearFitParamsBase = 0x9140340,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        PercentMaxPeakOne = 0x9140341,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        PercentMaxPeakTwo = 0x9140342,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        PercentMaxAFPosition = 0x9140343,
        /// <summary>
        /// Front side, back side and slope each get three consecutive codes in the same order:
        /// expected value, error tolerance, warning tolerance. For example, front side runs 0x44 to
        /// 0x46 and slope runs 0x4A to 0x4C.
        /// </summary>
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        FrontSideExpectedAFValue = 0x9140344,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        FrontSideAFPositionErrorTolerance = 0x9140345,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        FrontSideAFPositionWarningTolerance = 0x9140346,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        BackSideExpectedAFValue = 0x9140347,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        BackSideAFPositionErrorTolerance = 0x9140348,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        BackSideAFPositionWarningTolerance = 0x9140349,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SlopeExpectedValue = 0x914034A,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SlopeErrorTolerance = 0x914034B,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SlopeWarningTolerance = 0x914034C
        }

    /// <summary>
    /// Enum for message codes for Activity.FindFocus.Data
    /// </summary>
    public enum DataQuality
    {
        /// <summary>
        /// The block comes from PCDataQuality 0x91405 and uses only its 0x40 segment, with five
        /// limits at 0x41 to 0x45.
        /// </summary>
        DataQualityBase = 0x9140540,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MaxPositionError = 0x9140541,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MaxValueOffset = 0x9140542,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MaxValueStdDevOffset = 0x9140543,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MaxValuePSDMin = 0x9140544,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MinValuePSDMax = 0x9140545
        }
    }
