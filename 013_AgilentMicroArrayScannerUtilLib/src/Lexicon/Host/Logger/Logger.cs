/*
 * Numbers the host logger's codes under a six-member PC list: information and log-file messages,
 * configuration errors, policy settings and scan-log messages. Each enum counts from its own base.
 * Only Errs entries carry HostError and only ScanLogMsgs entries carry Info, while Info, LogCodes
 * and Policy carry no LexiconAttribute.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Logger
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using HEC = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Logger;
    
    public enum PC
    {
        PCHostErrorCodes = 789248,
        PCUICodes = HEC.PC.PCHostErrorCodes + 1,
        PCInfoCodes = HEC.PC.PCHostErrorCodes + 2,

        PCLogCodes = HEC.PC.PCHostErrorCodes + 3,

        PCPolicy = HEC.PC.PCHostErrorCodes + 4,

        PCScanLogMsgs = HEC.PC.PCHostErrorCodes + 5,
    }

    public enum Info
    {
        /// <summary>
        /// This ErrorCodesBase belongs to Info and equals 202048000. It is not the 202047488 of
        /// Errs.ErrorCodesBase, even though the two share a name.
        /// </summary>
        ErrorCodesBase = 202048000,

        LogInitialized = HEC.Info.ErrorCodesBase + 1,

        LogFilterSetting = HEC.Info.ErrorCodesBase + 2,

        ConnectToSysLogPane = HEC.Info.ErrorCodesBase + 3,

        ConnectToUserLogPane = HEC.Info.ErrorCodesBase + 4,

        ConnectToScanLogPane = HEC.Info.ErrorCodesBase + 5,

        NewScanLogSession = HEC.Info.ErrorCodesBase + 6,

        InstrumentAndSoftwareDetails = HEC.Info.ErrorCodesBase + 7,
    }

    public enum Errs
    {
        ErrorCodesBase = 202047488,

        [LexiconAttribute(HostError = true)]
        LogConfigLogLevel = HEC.Errs.ErrorCodesBase + 1,

        [LexiconAttribute(HostError = true)]
        LogConfigColumnName = HEC.Errs.ErrorCodesBase + 2,
        
        [LexiconAttribute(HostError = true)]
        LogFileAccessErr = HEC.Errs.ErrorCodesBase + 3,
    }

    public enum Policy
    {
        /// <summary>
        /// Integer policies sit at offsets 1 to 6, and string policies start at PolicyStringBase =
        /// PolicyIntBase + 192, so LogLevel is 202048512 + 192 + 1 = 202048705. This leaves offsets
        /// 7 to 191 free for integer entries. The string offsets stay below 256, the point where
        /// ScanLogMsgsBase begins.
        /// </summary>
        PolicyIntBase = 202048512,

        MaxFileLines = HEC.Policy.PolicyIntBase + 1,

        MaxViewLines = HEC.Policy.PolicyIntBase + 2,

        SysLogRetentionPeriod = HEC.Policy.PolicyIntBase + 3,

        ScanLogRetentionPeriod = HEC.Policy.PolicyIntBase + 4,
        
        ScanLogDisplayPeriod = HEC.Policy.PolicyIntBase + 5,

        StatusMonitorRate = HEC.Policy.PolicyIntBase + 6,

        PolicyStringBase = HEC.Policy.PolicyIntBase + 192,

        LogLevel = HEC.Policy.PolicyStringBase + 1,

        LogColumns = HEC.Policy.PolicyStringBase + 2,
        
        StatusMonitorFQNames = HEC.Policy.PolicyStringBase + 3,
    }

    public enum LogCodes
    {
        LogCodesBase = 202048256,

        CleanupLogFiles = HEC.LogCodes.LogCodesBase + 1,

        OpenLogFile = HEC.LogCodes.LogCodesBase + 2,

        RollLogFile = HEC.LogCodes.LogCodesBase + 3,
    }

    public enum ScanLogMsgs
    {
        ScanLogMsgsBase = 202048768,

        [LexiconAttribute(Info = true)]
        StartSW = HEC.ScanLogMsgs.ScanLogMsgsBase + 1,

        [LexiconAttribute(Info = true)]
        Connect = HEC.ScanLogMsgs.ScanLogMsgsBase + 2,

        [LexiconAttribute(Info = true)]
        Ready = HEC.ScanLogMsgs.ScanLogMsgsBase + 3,

        [LexiconAttribute(Info = true)]
        StartScan = HEC.ScanLogMsgs.ScanLogMsgsBase + 4,

        [LexiconAttribute(Info = true)]
        EndScan = HEC.ScanLogMsgs.ScanLogMsgsBase + 5,

        [LexiconAttribute(Info = true)]
        Shutdown = HEC.ScanLogMsgs.ScanLogMsgsBase + 6,
    }
}
