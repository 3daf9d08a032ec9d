namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ReadBarcodes
{
    /// <summary>
    /// PC line reference for Activity.ReadBarcodes
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// ReadBarcodes line references are 0x91600 to 0x91602.
        /// </summary>
        PCErrs                = 0x91600,
        PCNominals            = 0x91601,
        PCInfo                = 0x91602
        }

    /// <summary>
    /// Enum for error codes in Activity.ReadBarcodes
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// These names match the OpenDoor errors, but the values come from PCErrs 0x91600, so
        /// handlers must compare the whole code and not the name or index.
        /// </summary>
        ErrsBase = 0x9160000,
        [LexiconAttribute(HostError = true)]
        IllegalLoaderArmPos = 0x9160001,
        [LexiconAttribute(HostError = true)]
        IllegalCassettePos = 0x9160002,
        [LexiconAttribute(HostError = true)]
        IllegalDoorPos = 0x9160003,
        [LexiconAttribute(HostError = true)]
        ReadCurrentBarcodeFailed = 0x9160004
        }

    /// <summary>
    /// Enum for info messages in Activity.ReadBarcodes
    /// </summary>
    public enum Info
    {
        InfoBase = 0x9160200,
        [LexiconAttribute(Info = true)]
        ReadingBarcodes = 0x9160201
        }

    /// <summary>
    /// Enum for string-type nominals for Activities
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// The string setting is at offset 0xC0 of PCNominals 0x91601.
        /// </summary>
        NominalsStringBase = 0x91601C0,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoReadBarcodes = 0x91601C1
        }
    }
