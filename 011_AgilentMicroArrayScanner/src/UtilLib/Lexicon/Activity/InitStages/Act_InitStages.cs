using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.InitStages
{
    /// <summary>
    /// PC line reference for Activity.InitStages
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// The layout matches InitLoader, with errors, nominals and info at 0x90A00, 0x90A01 and
        /// 0x90A02.
        /// </summary>
        PCErrs                = 0x90A00,
        PCNominals            = 0x90A01,
        PCInfo                = 0x90A02
        }

    /// <summary>
    /// Enum for error codes in Activity.InitStages
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// Error and Warning are both flagged as host errors.
        /// </summary>
        ErrorCodesBase      = 0x90A0000,
        [LexiconAttribute(HostError = true)]
        Error               = 0x90A0001,
        [LexiconAttribute(HostError = true)]
        Warning             = 0x90A0002
        }

    /// <summary>
    /// Enum for string-type nominals for Activities
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// The string offset 0xC0 is under PCNominals 0x90A01. No info enum is defined even though
        /// PCInfo 0x90A02 is reserved.
        /// </summary>
        NominalsStringBase = 0x90A01C0,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoInitStages = 0x90A01C1,
        }
    }
