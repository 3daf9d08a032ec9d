/*
 * Defines the numeric lexicon codes for the laser warm-up activity. PC numbers three categories,
 * and each category enum's block is that number times 0x100. Errs starts at 0x90C0000 and Info at
 * 0x90C0200, and Nominals sits in the 0xC0 segment of block 0x90C0100.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.WarmupLasers
{

    /// <summary>
    /// PC line reference for Activity.WarmupLasers
    /// </summary>
    public enum PC
    {
        PCErrs                = 0x90C00,
        PCNominals            = 0x90C01,
        PCInfo                = 0x90C02
        }

    /// <summary>
    /// Enum for error messages for Activity.WarmupLasers
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// The block is taken straight from PCErrs 0x90C00, with five HostError entries at 0x01 to
        /// 0x05.
        /// </summary>
        ErrorCodesBase      = 0x90C0000,
        [LexiconAttribute(HostError = true)]
        Error               = 0x90C0001,
        [LexiconAttribute(HostError = true)]
        Warning             = 0x90C0002,
        [LexiconAttribute(HostError = true)]
        WarmupFailed        = 0x90C0003,
        [LexiconAttribute(HostError = true)]
        InternalPowerMaxError = 0x90C0004,
        [LexiconAttribute(HostError = true)]
        InternalPowerMaxWarning = 0x90C0005
        }

    /// <summary>
    /// Enum for info messages in Activity.WarmupLasers
    /// </summary>
    public enum Info
    {
        /// <summary>
        /// From PCInfo 0x90C02, with five Info entries at 0x90C0201 to 0x90C0205.
        /// </summary>
        InfoBase = 0x90C0200,
        [LexiconAttribute(Info = true)]
        WarmingUpLasers = 0x90C0201,
        [LexiconAttribute(Info = true)]
        LasersWarmedUp = 0x90C0202,
        [LexiconAttribute(Info = true)]
        LaserPowerAfterWarmup = 0x90C0203,
        [LexiconAttribute(Info = true)]
        StabilizingLaser = 0x90C0204,
        [LexiconAttribute(Info = true)]
        LaserStabilized = 0x90C0205
        }

    /// <summary>
    /// Enum for string-type nominals for Activities
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// Uses the 0xC0 segment of block 0x90C0100, the segment the names mark as string-type.
        /// DoWarmupLasers is 0xC1 and DoExtPowerCheckAfterWarmup is 0xC2.
        /// </summary>
        NominalsStringBase = 0x90C01C0,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoWarmupLasers = 0x90C01C1,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoExtPowerCheckAfterWarmup = 0x90C01C2
        }
    }
