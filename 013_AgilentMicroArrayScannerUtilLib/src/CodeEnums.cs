/*
 * Gives the UtilLib classes short code names for lexicon entries. Every constant and enum member
 * below takes its value from a lexicon entry reached through the aliases above, so the lexicon
 * stays the only place a number is defined. Several groups alias one another: UtilLibErrors and
 * ScannerUtilLibErrors take their values from LogMsgId, so one code matches under any of its
 * names. The int members are const, so other assemblies copy their values when they are compiled
 * and must be rebuilt after a lexicon code changes.
 */
using CfgLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Config;
using AppCfgLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.AppConfig;
using ScanCfgLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;
using LoggerLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Logger;
using TimeOutLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerTimeOuts;
using CryptLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Crypt;
using InstrLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument;

namespace Agilent.MicroArrayScanner.UtilLib
{
    // The names below are the code names the UtilLib classes use; each one is the byte code of
    // its lexicon entry (the lexicon is the one table of codes, these only name them).

    /// <summary>Log and error codes of the configuration classes (Lexicon Host.Config).</summary>
    public static class LogMsgId
    {
        /// <summary>
        /// Info group: codes logged when a configuration or firmware step runs, apart from the
        /// Warning and Errs groups below. The cast gives each one a plain int value.
        /// </summary>
        public const int CommonCFLoad = (int)CfgLex.Info.LoadConfigFile;
        public const int CommonCFSaveAll = (int)CfgLex.Info.SaveAllConfigFiles;
        public const int CommonCFSave = (int)CfgLex.Info.SaveConfigFile;
        public const int CommonCFAddItem = (int)CfgLex.Info.AddConfigItem;
        public const int CommonCFSetItem = (int)CfgLex.Info.SetConfigItem;
        public const int CommonCFDump = (int)CfgLex.Info.DumpConfigFile;
        public const int CommonCFRestore = (int)CfgLex.Info.RestoreConfigFile;
        /// <summary>
        /// The firmware names differ from their lexicon names. Validating is the
        /// version-to-manifest compare, Checksum is the file-hash-to-manifest compare, Version is
        /// the version check itself, and Upload is the file upload.
        /// </summary>
        public const int CommonFirmwareValidating = (int)CfgLex.Info.FWVersionCompareWithManifest;
        public const int CommonFirmwareChecksum = (int)CfgLex.Info.FWHashCompareFileToManifest;
        public const int CommonFirmwareVersion = (int)CfgLex.Info.FirmwareVersionCheckInfo;
        public const int CommonFirmwareUpload = (int)CfgLex.Info.UploadFirmwareFile;

        /// <summary>
        /// This is the only Warning-group code here: a read-write instrument item that was not
        /// found when it was set.
        /// </summary>
        public const int CommonCFNotFoundToSet = (int)CfgLex.Warning.InstrumentReadWriteConfigItemNotFound;

        /// <summary>
        /// The Errs group starts here with three missing-file codes, one per file kind: application
        /// config, instrument read-only, and instrument read-write default.
        /// </summary>
        public const int CommonAppConfigNotFound = (int)CfgLex.Errs.AppConfigFileNotFound;
        public const int CommonReadConfigNotFound = (int)CfgLex.Errs.InstrumentReadOnlyConfigFileNotFound;
        public const int CommonReadWriteConfigNotFound = (int)CfgLex.Errs.InstrumentReadWriteDefaultConfigFileNotFound;
        public const int CommonCFInvalidXML = (int)CfgLex.Errs.ConfigFileInvalid;
        /// <summary>
        /// CommonConfigMultiple is an entry repeated inside one file. CommonConfigMultipleFiles is
        /// the same entry found in more than one file.
        /// </summary>
        public const int CommonConfigMultiple = (int)CfgLex.Errs.MultipleEntriesInFile;
        public const int CommonConfigMultipleFiles = (int)CfgLex.Errs.EntryInMultipleFiles;
        public const int CommonConfigNotFound = (int)CfgLex.Errs.EntryNotFound;
        public const int CommonCFMissingLexEntry = (int)CfgLex.Errs.EntryNotInLexicon;
        /// <summary>
        /// CommonConfigTypeErr carries the lexicon's ParseError code: a value that could not be
        /// read as its type.
        /// </summary>
        public const int CommonConfigTypeErr = (int)CfgLex.Errs.ParseError;
        public const int CommonCFLoadFailed = (int)CfgLex.Errs.LoadFailed;
        public const int CommonCFSaveFailed = (int)CfgLex.Errs.SaveFailed;
        public const int CommonCFDumpFailed = (int)CfgLex.Errs.DumpFailed;
        public const int CommonCFRestoreFailed = (int)CfgLex.Errs.RestoreFailed;
        public const int CommonWrongFirmware = (int)CfgLex.Errs.VersionCheckFailed;
        public const int CommonFirmwareChecksumFailed = (int)CfgLex.Errs.FirmwarePackageError;
        public const int CommonFirmwareVersionFailed = (int)CfgLex.Errs.FirmwareVersionCheckFailed;
        public const int CommonFirmwareUpdateFailed = (int)CfgLex.Errs.FirmwareVersionUpdateFailed;
        /// <summary>
        /// The FTP codes from here to the end take the same lexicon entries that LogMsg.ErrId uses
        /// under other names, so both name sets carry equal numbers.
        /// </summary>
        public const int CommonFTPConnectivityFailed = (int)CfgLex.Errs.FtpServiceUnreachable;
        /// <summary>
        /// CommonConfigUpdateNotSupported carries the lexicon's ConfigUpdateFailed code, and
        /// UtilLibErrors re-exports it under the same name.
        /// </summary>
        public const int CommonConfigUpdateNotSupported = (int)CfgLex.Errs.ConfigUpdateFailed;
        public const int CommonConfigUpdateRWDirFailed = (int)CfgLex.Errs.ErrorUpdatingReadWriteFiles;
        public const int CommonConfigUpdateFTPNotInit = (int)CfgLex.Errs.VersionCheckFtpNotInitialized;
        public const int CommonConfigUpdateFailed = (int)CfgLex.Errs.ErrorUpdatingInstrumentConfigFiles;
        public const int CommonConfigUpdateFCFailed = (int)CfgLex.Errs.ErrorCheckingForFirstConnection;
        public const int CommonFtpRetrieveFailed = (int)CfgLex.Errs.FtpRetrieveFailed;
        public const int CommonFtpStoreFailed = (int)CfgLex.Errs.FtpStoreFailed;
        public const int CommonFtpRenameFailed = (int)CfgLex.Errs.FtpRenameFailed;
        public const int CommonFtpDeleteFailed = (int)CfgLex.Errs.FtpDeleteFailed;
        public const int CommonFtpMakeDirFailed = (int)CfgLex.Errs.FtpMakeDirFailed;
    }

    /// <summary>Error codes thrown by Config.</summary>
    public static class UtilLibErrors
    {
        /// <summary>
        /// Each member repeats a LogMsgId value. An exception thrown with one of these codes and a
        /// log line using the LogMsgId name therefore carry the same number.
        /// </summary>
        public const int CommonConfigNotFound = LogMsgId.CommonConfigNotFound;
        public const int CommonConfigTypeErr = LogMsgId.CommonConfigTypeErr;
        public const int CommonCFSaveFailed = LogMsgId.CommonCFSaveFailed;
        public const int CommonCFLoadFailed = LogMsgId.CommonCFLoadFailed;
        public const int CommonConfigUpdateNotSupported = LogMsgId.CommonConfigUpdateNotSupported;
        public const int CommonConfigMultipleFiles = LogMsgId.CommonConfigMultipleFiles;
        public const int CommonConfigMultiple = LogMsgId.CommonConfigMultiple;
        public const int CommonCFMissingLexEntry = LogMsgId.CommonCFMissingLexEntry;
        public const int CommonCFInvalidXML = LogMsgId.CommonCFInvalidXML;
    }

    /// <summary>Log and error codes of ConfigMgrClass and InstrumentConfigClass.</summary>
    public static class ScannerUtilLibErrors
    {
        /// <summary>
        /// Not every member here is an error code. Config_Update_Firmware,
        /// Config_Restore_FROM_BACKUP_IN_SCANNER, Config_Get_Flash_From_Scanner and Flash_Save take
        /// Info codes, and Flash_Update takes the Warning code.
        /// </summary>
        public const int Config_File_Not_Exist = LogMsgId.CommonAppConfigNotFound;
        public const int Config_InstrReadOnly_File_Not_Exist = LogMsgId.CommonReadConfigNotFound;
        public const int Config_InstrReadWrite_File_Not_Exist = LogMsgId.CommonReadWriteConfigNotFound;
        public const int Config_Upgrade_Scanner_Firmware = LogMsgId.CommonFirmwareUpdateFailed;
        public const int Config_Check_Scanner_Firmware = LogMsgId.CommonFirmwareVersionFailed;
        public const int Config_FtpUtils_Null = LogMsgId.CommonConfigUpdateFTPNotInit;
        public const int Config_Update_Firmware = LogMsgId.CommonFirmwareUpload;
        /// <summary>
        /// Config_Dump_Snapshot and Config_Restore_FROM_BACKUP take the failure codes of the dump
        /// and restore steps. The two members after them take the Info codes of the same steps.
        /// </summary>
        public const int Config_Dump_Snapshot = LogMsgId.CommonCFDumpFailed;
        public const int Config_Restore_FROM_BACKUP = LogMsgId.CommonCFRestoreFailed;
        public const int Config_Restore_FROM_BACKUP_IN_SCANNER = LogMsgId.CommonCFRestore;
        public const int Config_Get_Flash_From_Scanner = LogMsgId.CommonCFDump;
        public const int Flash_Update = LogMsgId.CommonCFNotFoundToSet;
        public const int Flash_Save = LogMsgId.CommonCFSaveAll;
    }

    /// <summary>Application configuration keys read by ConfigMgrClass (Lexicon Host.AppConfig).</summary>
    public enum HostConfigEnum
    {
        /// <summary>
        /// Enum members get lexicon values here without a cast, so these entries must be integral
        /// constants that convert implicitly to int; a value of another enum type would not
        /// compile. The three FTP keys equal LogMsg.ProgId's members, since both use the same
        /// entries.
        /// </summary>
        iCFG_FTP_SERVER_IP_ADDRESS = AppCfgLex.Addresses.FTPAddress,
        iCFG_FTP_USERNAME = AppCfgLex.Addresses.FTPUserName,
        iCFG_FTP_PASSWORD = AppCfgLex.Addresses.FTPPassword,
        /// <summary>
        /// These three keys locate the instrument configuration: the read-only file path, the
        /// read-write default file path, and the read-write configuration directory. The directory
        /// key is the one named iCFG_INSTR_READWRITE_CONFIG_VERSION.
        /// </summary>
        iCFG_INSTR_READONLY_CONFIG_FILE = AppCfgLex.Paths.InstrumentReadOnlyConfigFilePath,
        iCFG_INSTR_READWRITE_CONFIG_FILE = AppCfgLex.Paths.InstrumentReadWriteDefaultConfigFilePath,
        iCFG_INSTR_READWRITE_CONFIG_VERSION = AppCfgLex.Paths.InstrumentReadWriteConfigDirectory,
    }

    /// <summary>Instrument read-write configuration keys (Lexicon Instrument.Instrument).</summary>
    public enum FlashReadWriteEntry
    {
        /// <summary>
        /// The single key is the instrument's identification serial number in the read-write
        /// configuration.
        /// </summary>
        iSCANNER_INSTRUMENT_NUMBER = InstrLex.Identification.SerialNumber,
    }

    /// <summary>Time-out keys read by ScannerTimeOut (Lexicon Host.ScannerTimeOuts).</summary>
    public static class ScannerTimeOutLexicon
    {
        /// <summary>
        /// As int constants these need no cast where an int key is expected. They follow the
        /// lexicon's groups: communication, DAQ, fast stage, slow stage, auto focus, cassette,
        /// loader, door, laser, trace and scanner manager.
        /// </summary>
        public const int e_StatusPeriod = (int)TimeOutLex.Comm.StatusPeriod;
        public const int e_ConnectionTimeOut = (int)TimeOutLex.Comm.Connection;
        public const int e_CommandAckTimeOut = (int)TimeOutLex.Comm.CommandAck;
        public const int e_CalDataTimeOut = (int)TimeOutLex.Comm.CalData;
        public const int e_LineDataTimeOut = (int)TimeOutLex.Comm.LineData;
        public const int e_TraceDataTimeOut = (int)TimeOutLex.Comm.TraceData;
        public const int e_WatchDogTimeOut = (int)TimeOutLex.Comm.WatchDogTimeOut;
        public const int e_DumpDataTimeOut = (int)TimeOutLex.Comm.DumpData;
        public const int e_PMTStableVoltageTimeOut = (int)TimeOutLex.DAQ.PMTStableVoltage;
        public const int e_FSHomeTimeOut = (int)TimeOutLex.FastStage.Home;
        public const int e_FSMoveTimeOut = (int)TimeOutLex.FastStage.Move;
        public const int e_FSFFTimeOut = (int)TimeOutLex.FastStage.FF;
        public const int e_SSHomeTimeOut = (int)TimeOutLex.SlowStage.Home;
        public const int e_SSMoveTimeOut = (int)TimeOutLex.SlowStage.Move;
        public const int e_AFHomeTimeOut = (int)TimeOutLex.AutoFocus.Home;
        public const int e_AFMoveTimeOut = (int)TimeOutLex.AutoFocus.Move;
        public const int e_AFFFSysIDTimeOut = (int)TimeOutLex.AutoFocus.FFSysID;
        public const int e_CassetteHomeTimeOut = (int)TimeOutLex.Cassette.Home;
        public const int e_CassetteMoveTimeOut = (int)TimeOutLex.Cassette.Move;
        public const int e_ScanBarcodesTimeOut = (int)TimeOutLex.Cassette.ScanBarcodes;
        public const int e_LoaderHomeTimeOut = (int)TimeOutLex.Loader.Home;
        public const int e_LoaderMoveTimeOut = (int)TimeOutLex.Loader.Move;
        public const int e_DoorHomeTimeOut = (int)TimeOutLex.Door.Home;
        public const int e_DoorMoveTimeOut = (int)TimeOutLex.Door.Move;
        /// <summary>
        /// The two laser members drop the TimeOut suffix, but they are keys of the same timeout
        /// lexicon section as the rest.
        /// </summary>
        public const int e_LaserTECTempOK = (int)TimeOutLex.Laser.TECTempOK;
        public const int e_LaserWarmup = (int)TimeOutLex.Laser.Warmup;
        public const int e_TraceCompletion = (int)TimeOutLex.Trace.Completion;
        /// <summary>
        /// The two door prompt keys come from the scanner manager group, not from the Door group
        /// above.
        /// </summary>
        public const int e_AutoCloseDoorPrompt = (int)TimeOutLex.ScannerMgr.AutoCloseDoorPrompt;
        public const int e_AutoCloseDoorAfterPrompt = (int)TimeOutLex.ScannerMgr.AutoCloseDoorAfterPrompt;
    }

    /// <summary>Log policy keys of LogConfig.xml (Lexicon Host.Logger.Policy).</summary>
    public enum LogSysParamIDs
    {
        /// <summary>
        /// Each member is a policy entry of LogConfig.xml. LogPaneColumns is the only name that
        /// differs from its lexicon entry, LogColumns.
        /// </summary>
        MaxFileLines = LoggerLex.Policy.MaxFileLines,
        MaxViewLines = LoggerLex.Policy.MaxViewLines,
        SysLogRetentionPeriod = LoggerLex.Policy.SysLogRetentionPeriod,
        ScanLogRetentionPeriod = LoggerLex.Policy.ScanLogRetentionPeriod,
        ScanLogDisplayPeriod = LoggerLex.Policy.ScanLogDisplayPeriod,
        StatusMonitorRate = LoggerLex.Policy.StatusMonitorRate,
        LogLevel = LoggerLex.Policy.LogLevel,
        LogPaneColumns = LoggerLex.Policy.LogColumns,
        StatusMonitorFQNames = LoggerLex.Policy.StatusMonitorFQNames,
    }

    /// <summary>Errors of the log policy (Lexicon Host.Logger.Errs).</summary>
    public enum ExceptionIdentity
    {
        /// <summary>
        /// Both are configuration errors of the log policy: a log level or a column name that the
        /// policy does not know.
        /// </summary>
        UnknownLogLevel = LoggerLex.Errs.LogConfigLogLevel,
        UnknownLogPaneColumn = LoggerLex.Errs.LogConfigColumnName,
    }

    /// <summary>Scan log messages (Lexicon Host.Logger.ScanLogMsgs).</summary>
    public enum LogMsgIdentity
    {
        /// <summary>
        /// Scan log entries for starting the software, connecting, and starting a scan.
        /// </summary>
        CreateStartSWId = LoggerLex.ScanLogMsgs.StartSW,
        CreateConnectMsgId = LoggerLex.ScanLogMsgs.Connect,
        CreateStartScanMsgId = LoggerLex.ScanLogMsgs.StartScan,
    }

    /// <summary>Error messages of Crypt (Lexicon Host.Crypt).</summary>
    public class ErrMsgs
    {
        /// <summary>
        /// The enum is nested in a class, so its members are written as
        /// ErrMsgs.EM.EM_CantHashCompute and ErrMsgs.EM.EM_CantParseFile.
        /// </summary>
        public enum EM
        {
            /// <summary>
            /// The two cases are: hashing a file failed, or an MD5 file could not be parsed.
            /// </summary>
            EM_CantHashCompute = CryptLex.Errs.HashFile,
            EM_CantParseFile = CryptLex.Errs.ParseMD5File,
        }
    }

    /// <summary>Codes of ScanConfigDataMgr (Lexicon Host.ScanConfig).</summary>
    public static class ScanConfigDataMgrLogMsg
    {
        /// <summary>
        /// Raised when a cached scan-configuration data file is missing. The three managers below
        /// each have their own group from the same lexicon section.
        /// </summary>
        public const int e_FileNotFound = (int)ScanCfgLex.Errs.CachedScanCfgDataFileNotFound;
    }

    /// <summary>Codes of ChipPackageDataMgr (Lexicon Host.ScanConfig).</summary>
    public static class ChipPackageDataMgrLogMsg
    {
        /// <summary>
        /// A missing package, an existing package and a package file with corrupted data each have
        /// a separate code.
        /// </summary>
        public const int e_PackageNotFound = (int)ScanCfgLex.Errs.PackageNotFound;
        public const int e_PackageAlreadyExists = (int)ScanCfgLex.Errs.PackageAlreadyExist;
        public const int e_PackageDataCorrupted = (int)ScanCfgLex.Errs.ChipPackageFileDataCorrupted;
    }

    /// <summary>Codes of ScanRegionDataMgr (Lexicon Host.ScanConfig).</summary>
    public static class ScanRegionDataMgrLogMsg
    {
        /// <summary>
        /// e_ChipPackNotFound carries the lexicon's RegionNoPackage code: a region whose chip
        /// package is unknown.
        /// </summary>
        public const int e_RegionNotFound = (int)ScanCfgLex.Errs.RegionNotFound;
        public const int e_RegionAlreadyExists = (int)ScanCfgLex.Errs.RegionAlreadyExist;
        public const int e_ChipPackNotFound = (int)ScanCfgLex.Errs.RegionNoPackage;
        public const int e_RegionDataCorrupted = (int)ScanCfgLex.Errs.ScanRegionFileDataCorrupted;
    }

    /// <summary>Codes of ScanProtocolDataMgr (Lexicon Host.ScanConfig).</summary>
    public static class ScanProtocolDataMgrLogMsg
    {
        /// <summary>
        /// The i_ codes are the Info entries ScanProtocolDataMgr logs at the start of each add,
        /// update and remove. The e_ codes are errors.
        /// </summary>
        public const int i_AddProtocol = (int)ScanCfgLex.Info.AddProtocol;
        public const int i_UpdateProtocol = (int)ScanCfgLex.Info.UpdateProtocol;
        public const int i_RemoveProtocol = (int)ScanCfgLex.Info.RemoveProtocol;
        public const int e_NoProtocolLoaded = (int)ScanCfgLex.Errs.NoneProtocolLoaded;
        public const int e_ProtocolNotFound = (int)ScanCfgLex.Errs.ProtocolNotFound;
        public const int e_ProtocolAlreadyExists = (int)ScanCfgLex.Errs.ProtocolAlreadyExist;
        /// <summary>
        /// ScanProtocolDataMgr throws e_ProtocolRegionNotFound when a protocol's region is unknown
        /// to the region manager. It logs e_ProtocolDataCorrupted, naming the protocols it drops
        /// from a file, rather than throwing it.
        /// </summary>
        public const int e_ProtocolRegionNotFound = (int)ScanCfgLex.Errs.ProtocolNoRegion;
        public const int e_ProtocolDataCorrupted = (int)ScanCfgLex.Errs.ScanProtocolFileDataCorrupted;
    }
}
