namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.EjectSlide
{
    /// <summary>
    /// PC line reference for Activity.EjectSlide (laid out like Activity.LoadSlide)
    /// </summary>
    public enum PC
    {
        PCErrs                = 0x91300,
        PCNominals            = 0x91301,
        PCInfo                = 0x91302
        }

    /// <summary>
    /// Enum for error codes in Activity.EjectSlide
    /// </summary>
    public enum Errs
    {
        ErrsBase = 0x9130000,
        [LexiconAttribute(HostError = true)]
        EjectSlideSlotNotEmpty = 0x9130001,
        [LexiconAttribute(HostError = true)]
        EjectSlideNotReturned = 0x9130002,
        [LexiconAttribute(HostError = true)]
        EjectSlideFollowingError = 0x9130003,
        [LexiconAttribute(HostError = true)]
        Error = 0x9130004,
        [LexiconAttribute(HostError = true)]
        EjectSlideObstructedPath = 0x9130005,
        [LexiconAttribute(HostError = true)]
        EjectSlideBadPosition = 0x9130006
        }

    /// <summary>
    /// Enum for info messages in Activity.EjectSlide
    /// </summary>
    public enum Info
    {
        InfoBase = 0x9130200,
        [LexiconAttribute(Info = true)]
        EjectingSlide = 0x9130201,
        [LexiconAttribute(Info = true)]
        RetryEjectingSlide = 0x9130202
        }

    /// <summary>
    /// Enum for double-type nominals for Activities
    /// </summary>
    public enum Nominals
    {
        NominalsFloatBase = 0x9130140,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoEjectSlide = 0x9130141,
        }
    }
