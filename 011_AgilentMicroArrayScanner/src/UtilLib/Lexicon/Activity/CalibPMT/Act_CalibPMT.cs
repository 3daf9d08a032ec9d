/*
 * Lists the codes of the PMT calibration activity: errors and warnings, info messages and
 * nominals. Each group's codes lie in the block of its PC line followed by two hex zeros. The PC
 * lines here end in 1, 2 and 3, and the nominals block holds three ranges, for int, float and
 * string values. Base members carry no attribute, and the members after each base count up by one.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CalibPMT
{
    /// <summary>
    /// PC line reference for Activity.CalibPMT (the codes Instrument logs and reads for the PMT
    /// calibration)
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// Shifted left by eight bits, 0x91001 gives ErrsBase 0x9100100, 0x91002 gives InfoBase
        /// 0x9100200, and 0x91003 gives NominalsIntBase 0x9100300.
        /// </summary>
        PCErrs                = 0x91001,
        PCInfo                = 0x91002,
        PCNominals            = 0x91003
        }

    /// <summary>
    /// Enum for error and warning codes in Activity.CalibPMT
    /// </summary>
    public enum Errs
    {
        ErrsBase = 0x9100100,
        [LexiconAttribute(HostError = true)]
        PMTCalibrationFailed = 0x9100101,
        /// <summary>
        /// The warnings are split by channel, green and red, while PMTCalibrationFailed is a single
        /// host error for both.
        /// </summary>
        [LexiconAttribute(Warning = true)]
        GreenPMTCalibrationWarning = 0x9100102,
        [LexiconAttribute(Warning = true)]
        RedPMTCalibrationWarning = 0x9100103,
        [LexiconAttribute(HostError = true)]
        ADCNotCalibrated = 0x9100104,
        [LexiconAttribute(HostError = true)]
        NoReferenceLightSignal = 0x9100105,
        [LexiconAttribute(HostError = true)]
        TargetSensitivityNotReached = 0x9100106,
        [LexiconAttribute(HostError = true)]
        SensitivityChangeTooLarge = 0x9100107,
        [LexiconAttribute(HostError = true)]
        MaximumVoltageExceeded = 0x9100108,
        [LexiconAttribute(Warning = true)]
        CalibrationNotTrusted = 0x9100109,
        [LexiconAttribute(Warning = true)]
        CalibrationWarningFlagSet = 0x910010A
        }

    /// <summary>
    /// Enum for info messages in Activity.CalibPMT
    /// </summary>
    public enum Info
    {
        InfoBase = 0x9100200,
        [LexiconAttribute(Info = true)]
        BeginPMTCalibration = 0x9100201,
        [LexiconAttribute(Info = true)]
        StartingVoltage = 0x9100202,
        [LexiconAttribute(Info = true)]
        TargetCalibrationSignal = 0x9100203,
        [LexiconAttribute(Info = true)]
        FactoryDefaultStart = 0x9100204,
        [LexiconAttribute(Info = true)]
        SettingPMTVoltage = 0x9100205,
        [LexiconAttribute(Info = true)]
        SettingLastGoodVoltage = 0x9100206,
        [LexiconAttribute(Info = true)]
        MeasuredPMTSignal = 0x9100207,
        [LexiconAttribute(Info = true)]
        CalibrationSignal = 0x9100208,
        [LexiconAttribute(Info = true)]
        SignalRatio = 0x9100209,
        [LexiconAttribute(Info = true)]
        RelativeSensitivity = 0x910020A,
        [LexiconAttribute(Info = true)]
        CalibratingPMT = 0x910020B
        }

    /// <summary>
    /// Enum for the nominals of Activity.CalibPMT
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// Ints start at the nominals block itself, floats 0x40 above it and strings 0xC0 above it.
        /// So MaxPMTIterations is 0x9100301, MaxPMTDelta is 0x9100341 and DoPMTCal is 0x91003C1.
        /// </summary>
        NominalsIntBase = 0x9100300,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MaxPMTIterations = 0x9100301,
        NominalsFloatBase = 0x9100340,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        MaxPMTDelta = 0x9100341,
        NominalsStringBase = 0x91003C0,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoPMTCal = 0x91003C1
        }
    }
