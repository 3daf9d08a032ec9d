/*
 * Defines the numeric lexicon codes for the slide-scanning activity. PC numbers five categories,
 * 0x91D00 to 0x91D04. Each enum below takes its block from one of them times 0x100: Errs from
 * PCHostErrorCodes, Info from PCInfo and Nominals from PCNominals. Every member past a base is
 * flagged with a LexiconAttribute.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ScanSlide
{
    /// <summary>
    /// PC line reference for Activity.ScanSlide
    /// </summary>
    public enum PC
    {
        PCErrors              = 0x91D00,
        PCHostErrorCodes      = 0x91D01,
        PCInfo                = 0x91D02,
        PCUICodes             = 0x91D03,
        PCNominals            = 0x91D04
        }

    /// <summary>
    /// Enum for error codes in Activity.ScanSlide
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// The block is based on PCHostErrorCodes 0x91D01, giving 0x91D0100. Its two entries,
        /// UserAbort and ScanSlideFailed, are flagged HostError.
        /// </summary>
        ErrorCodesBase = 0x91D0100,
        [LexiconAttribute(HostError = true)]
        UserAbort = 0x91D0101,
        [LexiconAttribute(HostError = true)]
        ScanSlideFailed = 0x91D0102
        }

    /// <summary>
    /// Enum for message codes for Activity.ScanSlide.Status
    /// </summary>
    public enum Info
    {
        /// <summary>
        /// Info entries run from 0x01 to 0x0A above 0x91D0200, the block of PCInfo 0x91D02.
        /// </summary>
        InfoBase = 0x91D0200,
        [LexiconAttribute(Info = true)]
        MovingSlowStage = 0x91D0201,
        [LexiconAttribute(Info = true)]
        BeginScan = 0x91D0202,
        [LexiconAttribute(Info = true)]
        SettingUpScan = 0x91D0203,
        [LexiconAttribute(Info = true)]
        BeginReadingScanLines = 0x91D0204,
        [LexiconAttribute(Info = true)]
        EndReadingScanLines = 0x91D0205,
        [LexiconAttribute(Info = true)]
        ImageFileDeletedByUserStop = 0x91D0206,
        [LexiconAttribute(Info = true)]
        ImageFileDeletedByCollectingErr = 0x91D0207,
        [LexiconAttribute(Info = true)]
        ScanningSlide = 0x91D0208,
        [LexiconAttribute(Info = true)]
        CurrentScanParams = 0x91D0209,
        [LexiconAttribute(Info = true)]
        ScanPercentAutoFocusHold = 0x91D020A
        }

    /// <summary>
    /// double nominals for scan
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// Only the 0x40 segment of block 0x91D0400 is used, so DoScanSlide is 0x91D0441.
        /// </summary>
        NominalsFloatBase = 0x91D0440,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoScanSlide = 0x91D0441
        }
    }
