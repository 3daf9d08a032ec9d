/*
 * Numeric codes for external data messages. Each enum names a base value, and the codes after it
 * are base plus an offset. FileDataLink passes these codes as literal numbers, e.g. 202113303 is
 * ErrsBase + 23, ScanProtocolAlreadyExists, and 202114565 is InfoBase + 5, CreateScanProtocol. The
 * PC values equal the Errs and Info bases divided by 256.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ExtData
{
    public enum AnonUser
    {
        /// <summary>
        /// Members count up from the base: UserName is 202113985 and Password 202113986.
        /// </summary>
        AnonUserBase = 202113984,
        UserName,
        Password
    }

    public enum ClientDataLibComands
    {
        /// <summary>
        /// Members count up by one, so Authenticate is base + 1 and GetServerDetails base + 15,
        /// 202115279.
        /// </summary>
        ClientDataLibCommandBase = 202115264,
        Authenticate,
        GetAllScanProtocols,
        GetAllScanRegions,
        GetAllChipPackages,
        CreateScanProtocol,
        UpdateScanProtocol,
        RemoveScanProtocol,
        LockScanProtocol,
        CreateScanRegion,
        UpdateScanRegion,
        RemoveScanRegion,
        GetByBarcode,
        AnnotateSamples,
        SendResults,
        GetServerDetails
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ExtData
{
    using HED = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ExtData;

    /// <summary>
    /// What the external data links (FileDataLink, SimpleDataLink) throw: ErrsBase + n.
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// Offsets are not contiguous; each code is fixed by its explicit offset, so adding a
        /// member never shifts the others.
        /// </summary>
        ErrsBase = 202113280, // = 0x0C0C0100

        /// <summary>
        /// Every Errs code carries HostError = true.
        /// </summary>
        [LexiconAttribute(HostError = true)]
        GetAllScanProtocolsFailed = HED.Errs.ErrsBase + 15,
        [LexiconAttribute(HostError = true)]
        ScanProtocolLocked = HED.Errs.ErrsBase + 19,
        [LexiconAttribute(HostError = true)]
        ScanProtocolNotFound = HED.Errs.ErrsBase + 22,
        [LexiconAttribute(HostError = true)]
        ScanProtocolAlreadyExists = HED.Errs.ErrsBase + 23,
        [LexiconAttribute(HostError = true)]
        AgilentScanProtocol = HED.Errs.ErrsBase + 24,
        [LexiconAttribute(HostError = true)]
        GetAllScanRegionsFailed = HED.Errs.ErrsBase + 29,
        [LexiconAttribute(HostError = true)]
        ScanRegionLocked = HED.Errs.ErrsBase + 33,
        [LexiconAttribute(HostError = true)]
        AgilentScanRegion = HED.Errs.ErrsBase + 34,
        [LexiconAttribute(HostError = true)]
        ScanRegionNotFound = HED.Errs.ErrsBase + 37,
        [LexiconAttribute(HostError = true)]
        ScanRegionAlreadyExists = HED.Errs.ErrsBase + 38,
        [LexiconAttribute(HostError = true)]
        ScanRegionUsedByProtocol = HED.Errs.ErrsBase + 40,
        [LexiconAttribute(HostError = true)]
        GetAllChipPackagesFailed = HED.Errs.ErrsBase + 43
    }

    /// <summary>
    /// One entry per data link call, logged as the call starts: InfoBase + n.
    /// </summary>
    public enum Info
    {
        /// <summary>
        /// Offsets 1 to 15 are contiguous, but their order differs from the interface:
        /// LockScanRegion is + 8, between the protocol lock and region create.
        /// </summary>
        InfoBase = 202114560, // = 0x0C0C0600

        [LexiconAttribute(Info = true)]
        Authenticate = HED.Info.InfoBase + 1,
        [LexiconAttribute(Info = true)]
        GetAllScanProtocols = HED.Info.InfoBase + 2,
        [LexiconAttribute(Info = true)]
        GetAllScanRegions = HED.Info.InfoBase + 3,
        [LexiconAttribute(Info = true)]
        GetAllChipPackages = HED.Info.InfoBase + 4,
        [LexiconAttribute(Info = true)]
        CreateScanProtocol = HED.Info.InfoBase + 5,
        [LexiconAttribute(Info = true)]
        UpdateScanProtocol = HED.Info.InfoBase + 6,
        [LexiconAttribute(Info = true)]
        LockScanProtocol = HED.Info.InfoBase + 7,
        [LexiconAttribute(Info = true)]
        LockScanRegion = HED.Info.InfoBase + 8,
        [LexiconAttribute(Info = true)]
        CreateScanRegion = HED.Info.InfoBase + 9,
        [LexiconAttribute(Info = true)]
        UpdateScanRegion = HED.Info.InfoBase + 10,
        [LexiconAttribute(Info = true)]
        RemoveScanProtocol = HED.Info.InfoBase + 11,
        [LexiconAttribute(Info = true)]
        RemoveScanRegion = HED.Info.InfoBase + 12,
        [LexiconAttribute(Info = true)]
        AnnotateSamples = HED.Info.InfoBase + 13,
        [LexiconAttribute(Info = true)]
        GetByBarcode = HED.Info.InfoBase + 14,
        [LexiconAttribute(Info = true)]
        SendResults = HED.Info.InfoBase + 15
    }

    /// <summary>
    /// PCErrs × 256 = 202113280 = ErrsBase and PCInfo × 256 = 202114560 = InfoBase.
    /// </summary>
    public enum PC
    {
        PCErrs = 789505, // = 0x000C0C01
        PCInfo = 789510  // = 0x000C0C06
    }
}
