namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.UpdateDSPStatusLed
{
    /// <summary>
    /// PC line reference for Activity.UpdateDSPStatusLed
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// Status LED updates have only an error line reference.
        /// </summary>
        PCErrs                = 0x92500
        }

    /// <summary>
    /// Enum for error messages in Activity.UpdateDSPStatusLed
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// The base is 0x92500 shifted left by 8. It is kept apart from the slot LED code 0x9230001
        /// even though both are named UpdateFailed.
        /// </summary>
        ErrorCodesBase = 0x9250000,
        [LexiconAttribute(HostError = true)]
        UpdateFailed = 0x9250001
        }
    }
