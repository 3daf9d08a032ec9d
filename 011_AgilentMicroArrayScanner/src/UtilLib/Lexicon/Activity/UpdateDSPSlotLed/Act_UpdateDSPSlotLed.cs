namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.UpdateDSPSlotLed
{
    /// <summary>
    /// PC line reference for Activity.UpdateDSPSlotLed
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// Slot LED updates have only an error line reference.
        /// </summary>
        PCErrs                = 0x92300
        }

    /// <summary>
    /// Enum for error messages in Activity.UpdateDSPSlotLed
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// The one host error code is 0x92300 shifted left by 8, plus 1.
        /// </summary>
        ErrsBase = 0x9230000,
        [LexiconAttribute(HostError = true)]
        UpdateFailed = 0x9230001
        }
    }
