using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.Shutdown
{
    /// <summary>
    /// PC line reference for Activity.Shutdown
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// Shutdown defines only an error line reference.
        /// </summary>
        PCErrs                = 0x90D00
        }

    /// <summary>
    /// Enum for error messages for Activity.Shutdown
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// All three codes, including Warning, are flagged as host errors.
        /// </summary>
        ErrorCodesBase      = 0x90D0000,
        [LexiconAttribute(HostError = true)]
        Error               = 0x90D0001,
        [LexiconAttribute(HostError = true)]
        Warning             = 0x90D0002,
        [LexiconAttribute(HostError = true)]
        UnknownError        = 0x90D0003
        }
    }
