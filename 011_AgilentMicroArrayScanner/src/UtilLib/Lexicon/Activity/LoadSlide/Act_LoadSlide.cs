namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.LoadSlide
{
    /// <summary>
    /// PC line reference for Activity.LoadSlide
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// This is the LoadSlide line reference set. Its errors start at PCErrs shifted left by 8,
        /// which is 0x9120000.
        /// </summary>
        PCErrs                = 0x91200,
        PCNominals            = 0x91201,
        PCInfo                = 0x91202
        }

    /// <summary>
    /// Enum for error codes in Activity.LoadSlide
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// All six codes are host errors. Error at 0x9120006 is the generic one, placed after the
        /// specific failures.
        /// </summary>
        ErrsBase = 0x9120000,
        [LexiconAttribute(HostError = true)]
        LoadSlideEmptySlot = 0x9120001,
        [LexiconAttribute(HostError = true)]
        LoadSlideBadPosition = 0x9120002,
        [LexiconAttribute(HostError = true)]
        LoadSlideObstructedPathSlidePosition = 0x9120003,
        [LexiconAttribute(HostError = true)]
        LoadSlideFollowingError = 0x9120004,
        [LexiconAttribute(HostError = true)]
        LoadSlideFailedToLoad = 0x9120005,
        [LexiconAttribute(HostError = true)]
        Error = 0x9120006
        }

    /// <summary>
    /// Enum for info messages in Activity.LoadSlide
    /// </summary>
    public enum Info
    {
        InfoBase = 0x9120200,
        [LexiconAttribute(Info = true)]
        LoadingSlide = 0x9120201,
        [LexiconAttribute(Info = true)]
        RetryLoadingSlide = 0x9120202
        }

    /// <summary>
    /// Enum for double-type nominals for Activities
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// This nominal is at the float offset 0x40 of PCNominals 0x91201, while comparable "Do"
        /// switches in other activities use the string offset 0xC0.
        /// </summary>
        NominalsFloatBase = 0x9120140,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoLoadSlide = 0x9120141,
        }
    }
