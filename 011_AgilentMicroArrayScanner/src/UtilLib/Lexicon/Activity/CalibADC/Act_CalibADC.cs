/*
 * Lists the message and setting codes of the ADC calibration activity as enums: one PC line per
 * group, then error and warning codes, info messages and nominals. Each group's codes lie in the
 * block of its PC line followed by two hex zeros, and the members count up by one from the base.
 * The nominals block is split into a float range at +0x40 and a string range at +0xC0. The Lexicon
 * attributes mark each code as a host error, a warning, an info message or a very high flash level
 * nominal.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CalibADC
{
    /// <summary>
    /// PC line reference for Activity.CalibADC (the codes Instrument logs and reads for the ADC
    /// calibration and the dark noise check)
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// Shifted left by eight bits, each line gives its group's block: 0x91100 becomes 0x9110000
        /// (ErrsBase), 0x91101 becomes 0x9110100 (InfoBase), and 0x91103 becomes 0x9110300, which
        /// holds both nominals ranges.
        /// </summary>
        PCErrs                = 0x91100,
        PCInfo                = 0x91101,
        PCNominals            = 0x91103
        }

    /// <summary>
    /// Enum for error and warning codes in Activity.CalibADC
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// Base values carry no attribute and only mark where a range starts. After the first pair,
        /// which covers the calibration as a whole, the codes alternate: a host error for a value
        /// outside its range, then a warning for the same value outside its normal range.
        /// </summary>
        ErrsBase = 0x9110000,
        [LexiconAttribute(HostError = true)]
        DataSystemCalibrationFailed = 0x9110001,
        [LexiconAttribute(Warning = true)]
        DataSystemCalibrationWarning = 0x9110002,
        [LexiconAttribute(HostError = true)]
        GainRatioOutOfRange = 0x9110003,
        [LexiconAttribute(Warning = true)]
        GainRatioOutOfNormalRange = 0x9110004,
        [LexiconAttribute(HostError = true)]
        DarkOffsetOutOfRange = 0x9110005,
        [LexiconAttribute(Warning = true)]
        DarkOffsetOutOfNormalRange = 0x9110006,
        [LexiconAttribute(HostError = true)]
        DarkNoiseOutOfRange = 0x9110007,
        [LexiconAttribute(Warning = true)]
        DarkNoiseOutOfNormalRange = 0x9110008,
        [LexiconAttribute(HostError = true)]
        OffsetOutOfRange = 0x9110009,
        [LexiconAttribute(Warning = true)]
        OffsetOutOfNormalRange = 0x911000A
        }

    /// <summary>
    /// Enum for info messages in Activity.CalibADC
    /// </summary>
    public enum Info
    {
        InfoBase = 0x9110100,
        [LexiconAttribute(Info = true)]
        MeasuredOffset = 0x9110101,
        [LexiconAttribute(Info = true)]
        MeasuredOffsetNoise = 0x9110102,
        [LexiconAttribute(Info = true)]
        MeasuredReference = 0x9110103,
        [LexiconAttribute(Info = true)]
        GainRatio = 0x9110104,
        [LexiconAttribute(Info = true)]
        MeasuredDarkOffset = 0x9110105,
        [LexiconAttribute(Info = true)]
        MeasuredDarkNoise = 0x9110106,
        [LexiconAttribute(Info = true)]
        CalibratingADC = 0x9110107
        }

    /// <summary>
    /// Enum for the nominals of Activity.CalibADC
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// Offset and GainRatio each have a nominal value plus relative error and warning
        /// tolerances. DarkOffset and DarkNoise have tolerances without the Rel prefix. The four
        /// quantities share their names with the measured values in Info and the range codes in
        /// Errs.
        /// </summary>
        NominalsFloatBase = 0x9110340,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        OffsetNominalValue = 0x9110341,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        OffsetRelToleranceError = 0x9110342,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        OffsetRelToleranceWarning = 0x9110343,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        GainRatioNominalValue = 0x9110344,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        GainRatioRelToleranceError = 0x9110345,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        GainRatioRelToleranceWarning = 0x9110346,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DarkOffsetNominalValue = 0x9110347,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DarkOffsetToleranceError = 0x9110348,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DarkOffsetToleranceWarning = 0x9110349,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DarkNoiseNominalValue = 0x911034A,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DarkNoiseToleranceError = 0x911034B,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DarkNoiseToleranceWarning = 0x911034C,
        /// <summary>
        /// The string range starts 0x80 above the float range, so DoADCCal is 0x91103C1, while the
        /// last float, DarkNoiseToleranceWarning, is 0x911034C.
        /// </summary>
        NominalsStringBase = 0x91103C0,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoADCCal = 0x91103C1
        }
    }
