/*
 * Lists scanner-manager informational codes, counted from InfoBase in steps of one up to offset
 * 0x14.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr // Info
{
    public enum Info
    {
        /// <summary>
        /// Info is the lowest of the three scanner-manager blocks. Its offsets must stay below
        /// 0x100 so they never reach WarningBase at 0x0C030100.
        /// </summary>
        InfoBase = 0x0C030000,
        LoadedPackage = InfoBase + 0x01,
        LoadedRegion = InfoBase + 0x02,
        LoadedProtocol = InfoBase + 0x03,
        OutputFileNameLocked = InfoBase + 0x04,
        ScanProtocolDetails = InfoBase + 0x05,
        HiResLicLoaded = InfoBase + 0x06,
        DemoLicExpired = InfoBase + 0x07,
        NoLicense = InfoBase + 0x08,
        NoDemoDaysRemaining = InfoBase + 0x09,
        NoValidLicense = InfoBase + 0x0A,
        LicenseDetails = InfoBase + 0x0B,
        DefaultDataDirNotDefined = InfoBase + 0x0C,
        DefaultDataDirError = InfoBase + 0x0D,
        ScanProtocolNameDetails = InfoBase + 0x0E,
        SlideIDDetails = InfoBase + 0x0F,
        RedLaserPowerIsReduced = InfoBase + 0x10,
        GreenLaserPowerIsReduced = InfoBase + 0x11,
        PreferredUserGuideNotDefined = InfoBase + 0x12,
        PreferredUserGuideNotMatchDx = InfoBase + 0x13,
        UsageUpdatingDetails = InfoBase + 0x14,
    }
}
