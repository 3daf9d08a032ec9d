/*
 * Declares the scan collator's error codes, flash configuration ids, info codes and package ids.
 * Most members take the previous value plus one, and a few are pinned explicitly.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DataCollection.ScanCollator
{
    //**********************************
    // Error Codes
    public enum Errs : int
    {
        Base = 100794880,
        [LexiconAttribute(HostError = true)]
        OutOfMemory,
        [LexiconAttribute(HostError = true)]
        RedChannelFileName,
        [LexiconAttribute(HostError = true)]
        GreenChannelFileName,
        [LexiconAttribute(HostError = true)]
        OutputFileName,
        [LexiconAttribute(HostError = true)]
        TransformInUse,
        [LexiconAttribute(HostError = true)]
        UnknownError
    }

    public enum ScanCollationConfig : int
    {
        /// <summary>
        /// Sits 256 below the Errs base. CollationCacheSize becomes 100794625 and is tagged at the
        /// Operational flash level, while MaxAFHoldPercent is tagged Custom.
        /// </summary>
        Base = 100794624,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Operational)]
        CollationCacheSize,
        /// <summary>
        /// Set explicitly to 100794626, the value it would get implicitly. Adding a member before
        /// it would therefore make two names share a value rather than shift this one.
        /// </summary>
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Custom)]
        MaxAFHoldPercent = 100794626,
        /// <summary>
        /// Set explicitly to 192 above Base, so it does not follow on from MaxAFHoldPercent.
        /// </summary>
        SBase = 100794816
    }

    //**********************************
    // Package Ids
    //**********************************
    // Info Codes
    public enum Info : int
    {
        /// <summary>
        /// RedChannelFileOpened is 100795137.
        /// </summary>
        InfoBase = 100795136,
        [LexiconAttribute(Info = true)]
        RedChannelFileOpened,
        [LexiconAttribute(Info = true)]
        GreenChannelFileOpened,
        [LexiconAttribute(Info = true)]
        TransformAppliedToScan,
        [LexiconAttribute(Info = true)]
        TransformComplete
    }

    public enum PC : int
    {
        PCScanCollationConfig = 393729,
        PCScanCollationErrors = 393730,
        PCScanCollationInfo = 393731
    }
}
