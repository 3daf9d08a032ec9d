namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CalibPMTRefLight
{
    /// <summary>
    /// PC line reference for Activity.CalibPMTRefLight (the codes Instrument logs for the PMT
    /// reference light set point calibration)
    /// </summary>
    public enum PC
    {
        PCErrs                = 0x92601,
        PCInfo                = 0x92602,
        PCWarnings            = 0x92603
        }

    /// <summary>
    /// Enum for error codes in Activity.CalibPMTRefLight
    /// </summary>
    public enum Errs
    {
        ErrsBase = 0x9260100,
        [LexiconAttribute(HostError = true)]
        CalibrationFailed = 0x9260101,
        [LexiconAttribute(HostError = true)]
        LowerChannelOutputTooLow = 0x9260102,
        [LexiconAttribute(HostError = true)]
        KneePointNotFound = 0x9260103
        }

    /// <summary>
    /// Enum for info messages in Activity.CalibPMTRefLight
    /// </summary>
    public enum Info
    {
        InfoBase = 0x9260200,
        [LexiconAttribute(Info = true)]
        CalibratingPMTRefLight = 0x9260201,
        [LexiconAttribute(Info = true)]
        BeginCalibration = 0x9260202,
        [LexiconAttribute(Info = true)]
        KneePointIndices = 0x9260203,
        [LexiconAttribute(Info = true)]
        SelectedKneePoint = 0x9260204,
        [LexiconAttribute(Info = true)]
        SelectedSetPoint = 0x9260205,
        [LexiconAttribute(Info = true)]
        EstimatedOutput = 0x9260206,
        [LexiconAttribute(Info = true)]
        HigherChannelLimited = 0x9260207,
        [LexiconAttribute(Info = true)]
        HiGainRising = 0x9260208
        }

    /// <summary>
    /// Enum for warning codes in Activity.CalibPMTRefLight
    /// </summary>
    public enum Warnings
    {
        WarningsBase = 0x9260300,
        [LexiconAttribute(Warning = true)]
        StoppedByUser = 0x9260301,
        [LexiconAttribute(Warning = true)]
        PMTSignalLimitReached = 0x9260302,
        [LexiconAttribute(Warning = true)]
        OutputsUnbalanced = 0x9260303
        }
    }
