namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CalibrateCassettePositions
{
    /// <summary>
    /// PC line reference for Activity.CalibrateCassettePositions
    /// </summary>
    public enum PC
    {
        PCErrs                = 0x91700
        }

    /// <summary>
    /// Enum for error codes in Activity.CalibrateCassettePositions
    /// </summary>
    public enum Errs
    {
        ErrsBase = 0x9170000,
        [LexiconAttribute(HostError = true)]
        SlotCalibrationFailed = 0x9170001
        }
    }
