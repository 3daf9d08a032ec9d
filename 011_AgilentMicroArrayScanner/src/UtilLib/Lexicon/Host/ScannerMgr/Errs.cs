/*
 * Lists scanner-manager error codes as offsets 0x01 to 0x0F from ErrorBase, which gives 0x0C030201
 * to 0x0C03020F.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr // Errs
{
    public enum Errs
    {
        /// <summary>
        /// Info starts at 0x0C030000 and warnings at 0x0C030100, so the three scanner-manager
        /// blocks are spaced 0x100 apart and each can hold offsets up to 0xFF.
        /// </summary>
        ErrorBase = 0x0C030200,
        LoadScanConfigFailed = ErrorBase + 0x01,
        LoadChipPackagesFailed = ErrorBase + 0x02,
        LoadScanRegionsFailed  = ErrorBase + 0x03,
        LoadScanProtocolsFailed = ErrorBase + 0x04,
        LoadConfigFailed = ErrorBase + 0x05,
        LoadAppConfigFailed = ErrorBase + 0x06,
        LoadInstrReadOnlyConfigFailed = ErrorBase + 0x07,
        LoadInstrRWDefaultConfigFailed = ErrorBase + 0x08,
        LoadAmadidMapFailed = ErrorBase + 0x09,
        LoadInstrReadWriteConfigFailed = ErrorBase + 0x0A,
        SaveAppConfigFailed = ErrorBase + 0x0B,
        SaveInstrConfigFailed = ErrorBase + 0x0C,
        IllegalStateMachineChange = ErrorBase + 0x0D,
        OnExitException = ErrorBase + 0x0E,
        StopWfTreadFailed = ErrorBase + 0x0F,
    }
}
