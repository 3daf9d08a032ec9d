/*
 * Collects the line data processor's error codes, info codes, flash parameter ids and package ids.
 * Errors, Info and Params each count up by one from an explicit base. PC lists four explicit,
 * consecutive ids whose names match those groups, with the flash id first.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DataCollection.LineDataProcessor
{
    //**********************************
    // Error Codes

    public enum Errors : int
    {
        /// <summary>
        /// LineDataTimeOut is 100729345, and UnknownError, the fourteenth member, is 100729358.
        /// Because UnknownError comes last, any code inserted before it changes its value.
        /// </summary>
        Base = 100729344,
        [LexiconAttribute(HostError = true)]
        LineDataTimeOut,
        [LexiconAttribute(HostError = true)]
        InvalidScanLineHeader,
        [LexiconAttribute(HostError = true)]
        InvalidScanLineHeaderIncorrectNumPixels,
        [LexiconAttribute(HostError = true)]
        InvalidScanLineHeaderIncorrectLineNumber,
        [LexiconAttribute(HostError = true)]
        InvalidScanLineHeaderIncorrectDirection,
        [LexiconAttribute(HostError = true)]
        TooManyScanLines,
        [LexiconAttribute(HostError = true)]
        NotEnoughScanLines,
        [LexiconAttribute(HostError = true)]
        LineNotAvailable,
        [LexiconAttribute(HostError = true)]
        ReadStoreDataFlagsConflict,
        [LexiconAttribute(HostError = true)]
        LaserPowerCorrectionError,
        [LexiconAttribute(HostError = true)]
        LaserExternalPowerError,
        [LexiconAttribute(HostError = true)]
        LasersMisaligned,
        [LexiconAttribute(HostError = true)]
        DSPErrorReceivedWhileScanning,
        [LexiconAttribute(HostError = true)]
        UnknownError
    }

    //**********************************
    // Info Codes
    public enum Info : int
    {
        /// <summary>
        /// ExternalPowerAtBeginScan is 100729601.
        /// </summary>
        InfoBase = 100729600,
        [LexiconAttribute(Info = true)]
        ExternalPowerAtBeginScan,
        [LexiconAttribute(Info = true)]
        LaserPowerAdjusted,
        [LexiconAttribute(Info = true)]
        ImageSourceFileNotFound
    }

    public enum Params : int
    {
        /// <summary>
        /// Params start 448 above InfoBase. StoreDataToDisk is 100730049 and
        /// RedLaserPowerCorrectionOption is 100730053, and every parameter is tagged at the Custom
        /// flash level.
        /// </summary>
        Base = 100730048,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Custom)]
        StoreDataToDisk,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Custom)]
        ReadDataFromDisk,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Custom)]
        GreenLaserPowerCorrectionOption,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Custom)]
        NoOfScanLinesForLaserCorrection,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Custom)]
        RedLaserPowerCorrectionOption
    }

    //**********************************
    // Package Ids
    public enum PC : int
    {
        /// <summary>
        /// These ids are explicit, so reordering them does not change their values, unlike the
        /// implicitly numbered enums above.
        /// </summary>
        PCLineDataProcessorFlash = 393473,
        PCErrors = 393474,
        PCInfo = 393475,
        PCParams = 393476    // used for Flash Data
    }
}
