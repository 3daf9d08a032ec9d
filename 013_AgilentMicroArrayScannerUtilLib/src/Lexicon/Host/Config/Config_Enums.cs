/*
 * Lists host configuration message codes under a three-member PC group list. The Info entries are
 * flagged Info, the error entries HostError, and the single Warning entry Warning. Each enum
 * counts up from its own base, and the bases sit 256 apart in the order Errs, Warning, Info, so
 * Errs and Warning offsets below 256 stay out of the next range.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Config
{
    using HEC = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Config;
    
    #region Listing Definitions.
    /// <summary>
    /// PCWarningCodes and PCInfoCodes follow PCHostErrorCodes as 789761 and 789762.
    /// </summary>
    public enum PC
    {
        PCHostErrorCodes = 789760,
        PCWarningCodes = HEC.PC.PCHostErrorCodes + 1,
        PCInfoCodes = HEC.PC.PCHostErrorCodes + 2,
    }

    public enum Info
    {
        InfoBase = 202179072,

        /// <summary>
        /// Every Info entry is flagged Info = true. The eleven offsets run without gaps and end at
        /// UploadFirmwareFile = 202179072 + 11 = 202179083.
        /// </summary>
        [LexiconAttribute(Info = true)]
        LoadConfigFile = HEC.Info.InfoBase + 1,

        [LexiconAttribute(Info = true)]
        SaveAllConfigFiles = HEC.Info.InfoBase + 2,

        [LexiconAttribute(Info = true)]
        SaveConfigFile = HEC.Info.InfoBase + 3,

        [LexiconAttribute(Info = true)]
        AddConfigItem = HEC.Info.InfoBase + 4,

        [LexiconAttribute(Info = true)]
        SetConfigItem = HEC.Info.InfoBase + 5,

        [LexiconAttribute(Info = true)]
        DumpConfigFile = HEC.Info.InfoBase + 6,

        [LexiconAttribute(Info = true)]
        RestoreConfigFile = HEC.Info.InfoBase + 7,

        [LexiconAttribute(Info = true)]
        FWVersionCompareWithManifest = HEC.Info.InfoBase + 8,

        [LexiconAttribute(Info = true)]
        FWHashCompareFileToManifest = HEC.Info.InfoBase + 9,

        [LexiconAttribute(Info = true)]
        FirmwareVersionCheckInfo = HEC.Info.InfoBase + 10,
        
        [LexiconAttribute(Info = true)]
        UploadFirmwareFile = HEC.Info.InfoBase + 11,
    }

    public enum Errs
    {
        /// <summary>
        /// ErrorCodesBase is the lowest of the three bases, so error codes are numerically smaller
        /// than the warning and info codes.
        /// </summary>
        ErrorCodesBase = 202178560,

        /// <summary>
        /// All twenty-nine error codes carry HostError = true and are numbered 1 to 29 with no
        /// gaps. The next unused offset is 30, which gives 202178590.
        /// </summary>
        [LexiconAttribute(HostError = true)]
        AppConfigFileNotFound = HEC.Errs.ErrorCodesBase + 1,

        [LexiconAttribute(HostError = true)]
        InstrumentReadOnlyConfigFileNotFound = HEC.Errs.ErrorCodesBase + 2,

        [LexiconAttribute(HostError = true)]
        InstrumentReadWriteDefaultConfigFileNotFound = HEC.Errs.ErrorCodesBase + 3,

        [LexiconAttribute(HostError = true)]
        ConfigFileInvalid = HEC.Errs.ErrorCodesBase + 4,

        [LexiconAttribute(HostError = true)]
        MultipleEntriesInFile = HEC.Errs.ErrorCodesBase + 5,

        [LexiconAttribute(HostError = true)]
        EntryInMultipleFiles = HEC.Errs.ErrorCodesBase + 6,

        [LexiconAttribute(HostError = true)]
        EntryNotFound = HEC.Errs.ErrorCodesBase + 7,

        [LexiconAttribute(HostError = true)]
        EntryNotInLexicon = HEC.Errs.ErrorCodesBase + 8,

        [LexiconAttribute(HostError = true)]
        ParseError = HEC.Errs.ErrorCodesBase + 9,

        [LexiconAttribute(HostError = true)]
        LoadFailed = HEC.Errs.ErrorCodesBase + 10,

        [LexiconAttribute(HostError = true)]
        SaveFailed = HEC.Errs.ErrorCodesBase + 11,

        [LexiconAttribute(HostError = true)]
        DumpFailed = HEC.Errs.ErrorCodesBase + 12,

        [LexiconAttribute(HostError = true)]
        RestoreFailed = HEC.Errs.ErrorCodesBase + 13,

        [LexiconAttribute(HostError = true)]
        VersionCheckFailed = HEC.Errs.ErrorCodesBase + 14,

        [LexiconAttribute(HostError = true)]
        FirmwarePackageError = HEC.Errs.ErrorCodesBase + 15,

        [LexiconAttribute(HostError = true)]
        FirmwareVersionCheckFailed = HEC.Errs.ErrorCodesBase + 16,

        [LexiconAttribute(HostError = true)]
        FirmwareVersionUpdateFailed = HEC.Errs.ErrorCodesBase + 17,

        [LexiconAttribute(HostError = true)]
        ExtDataLinkConfigFileNotFound = HEC.Errs.ErrorCodesBase + 18,

        [LexiconAttribute(HostError = true)]
        FtpServiceUnreachable = HEC.Errs.ErrorCodesBase + 19,
        
        [LexiconAttribute(HostError = true)]
        ConfigUpdateFailed = HEC.Errs.ErrorCodesBase + 20,

        [LexiconAttribute(HostError = true)]
        ErrorUpdatingReadWriteFiles = HEC.Errs.ErrorCodesBase + 21,
        
        [LexiconAttribute(HostError = true)]
        VersionCheckFtpNotInitialized = HEC.Errs.ErrorCodesBase + 22,

        [LexiconAttribute(HostError = true)]
        ErrorUpdatingInstrumentConfigFiles = HEC.Errs.ErrorCodesBase + 23,
        
        [LexiconAttribute(HostError = true)]
        ErrorCheckingForFirstConnection = HEC.Errs.ErrorCodesBase + 24,

        /// <summary>
        /// Offsets 25 to 29 give each FTP operation (retrieve, store, rename, delete, make
        /// directory) its own code, separate from FtpServiceUnreachable at offset 19.
        /// </summary>
        [LexiconAttribute(HostError = true)]
        FtpRetrieveFailed = HEC.Errs.ErrorCodesBase + 25,

        [LexiconAttribute(HostError = true)]
        FtpStoreFailed = HEC.Errs.ErrorCodesBase + 26,

        [LexiconAttribute(HostError = true)]
        FtpRenameFailed = HEC.Errs.ErrorCodesBase + 27,

        [LexiconAttribute(HostError = true)]
        FtpDeleteFailed = HEC.Errs.ErrorCodesBase + 28,

        [LexiconAttribute(HostError = true)]
        FtpMakeDirFailed = HEC.Errs.ErrorCodesBase + 29,
    }

    /// <summary>
    /// Application warning codes.
    /// </summary>
    public enum Warning
    {
        /// <summary>
        /// WarningBase equals Errs.ErrorCodesBase + 256, which leaves Errs room for offsets up to
        /// 255.
        /// </summary>
        WarningBase = 202178816,

        /// <summary>
        /// This is the only warning code: 202178816 + 1 = 202178817.
        /// </summary>
        [LexiconAttribute(Warning = true)]
        InstrumentReadWriteConfigItemNotFound = HEC.Warning.WarningBase + 1,

    }
    #endregion
}
