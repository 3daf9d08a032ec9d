namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.SubmitScan
{
    /// <summary>
    /// PC line reference for Activity.SubmitScan
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// SubmitScan errors take their base from PCHostErrorCodes 0x92101, not from PCErrors
        /// 0x92100.
        /// </summary>
        PCErrors              = 0x92100,
        PCHostErrorCodes      = 0x92101,
        PCInfo                = 0x92102
        }

    /// <summary>
    /// Enum for error codes in Activity.SubmitScan
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// The host error indices run from 1 to 5. New codes go at 0x9210106 onward.
        /// </summary>
        ErrorCodesBase = 0x9210100,
        [LexiconAttribute(HostError = true)]
        UnknownError = 0x9210101,
        [LexiconAttribute(HostError = true)]
        ErrorAccessingOutputFolder = 0x9210102,    
        [LexiconAttribute(HostError = true)]
        PercentAFHoldExceededLimit = 0x9210103, 
        [LexiconAttribute(HostError = true)]
        UnableToCreateFEFile = 0x9210104,
        [LexiconAttribute(HostError = true)]
        UnableToLaunchFE = 0x9210105
        }

    /// <summary>
    /// Enum for message codes for Activity.SubmitScan.Status
    /// </summary>
    public enum Info
    {
        /// <summary>
        /// The info base is PCInfo 0x92102 shifted left by 8.
        /// </summary>
        InfoBase = 0x9210200,
        [LexiconAttribute(Info = true)]
        CopyingImage = 0x9210201,
		[LexiconAttribute(Info = true)]
		SaveImageForEvaluation = 0x9210202
        }
    }
