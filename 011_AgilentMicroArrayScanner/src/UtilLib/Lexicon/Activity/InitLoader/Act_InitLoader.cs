/*
 * Defines the numeric lexicon codes for the loader-initialisation activity. PC numbers three
 * categories, and each category enum's block is that number times 0x100. Errs starts at 0x9090000
 * from PCErrs and Info starts at 0x9090200 from PCInfo, both counting up from the 0x00 point.
 * Nominals starts at 0x90901C0 from PCNominals, using the 0xC0 segment of its block.
 */
using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.InitLoader
{
    /// <summary>
    /// PC line reference for Activity.InitLoader
    /// </summary>
    public enum PC
    {
        PCErrs                = 0x90900,
        PCNominals            = 0x90901,
        PCInfo                = 0x90902
        }

    /// <summary>
    /// Enum for error codes in Activity.InitLoader
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// Each of the five entries, 0x01 to 0x05 above the PCErrs block, is flagged HostError,
        /// including the two named Error and Warning.
        /// </summary>
        ErrorCodesBase      = 0x9090000,
        [LexiconAttribute(HostError = true)]
        Error               = 0x9090001,
        [LexiconAttribute(HostError = true)]
        Warning             = 0x9090002,
        [LexiconAttribute(HostError = true)]
        UnknownScenario     = 0x9090003,
        [LexiconAttribute(HostError = true)]
        NoSlotForEject      = 0x9090004,
        [LexiconAttribute(HostError = true)]
        EjectSlideFailed    = 0x9090005
        }

    /// <summary>
    /// Enum for info messages in Activity.InitLoader
    /// </summary>
    public enum Info
    {
        /// <summary>
        /// Info fills the 0x00 segment of block 0x9090200 with entries 0x01 to 0x09. Each entry is
        /// tagged with Flash level VeryHigh rather than the Info flag.
        /// </summary>
        InfoIntBase = 0x9090200,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        OKToHome = 0x9090201,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SlowStageNotAtLoad = 0x9090202,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        CassetteNotAtSlot = 0x9090203,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        LoaderInCassette = 0x9090204,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        LoaderNotInCassette = 0x9090205,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SensorStates = 0x9090206,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        IndeterminateScenario = 0x9090207,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        InitializingLoader = 0x9090208,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        TurnOnLasers = 0x9090209
        }

    /// <summary>
    /// Enum for string-type nominals for Activities
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// The base sits at offset 0xC0 of block 0x9090100, the segment the names mark as
        /// string-type, so DoInitLoader is 0x90901C1.
        /// </summary>
        NominalsStringBase = 0x90901C0,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoInitLoader = 0x90901C1,
        }
    }
