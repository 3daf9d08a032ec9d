namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ClearLoader
{
    /// <summary>
    /// PC line reference for Activity.ClearLoader
    /// </summary>
    public enum PC
    {
        PCErrs                = 0x90B00
        }

    /// <summary>
    /// Enum for error codes in Activity.ClearLoader
    /// </summary>
    public enum Errs
    {
        ErrsBase = 0x90B0000,
        [LexiconAttribute(HostError = true)]
        NoEmptySlot = 0x90B0001,
        [LexiconAttribute(HostError = true)]
        ClearFailed = 0x90B0002
        }
    }
