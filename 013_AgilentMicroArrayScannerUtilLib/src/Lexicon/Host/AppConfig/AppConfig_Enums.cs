/*
 * Numbers the host application-configuration keys: scan file paths, the UI start mode, instrument
 * config paths, Addresses entries, application settings and support links. Each enum counts up
 * from its own base under one PC group list. Apart from a single Preserve flag, these keys carry
 * no LexiconAttribute.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.AppConfig
{
    using HEC = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.AppConfig;

    public enum PC
    {
        PCProtocol = 790016,
        PCUI = HEC.PC.PCProtocol + 1,
        PCPaths = HEC.PC.PCProtocol + 2,
        PCAddresses = HEC.PC.PCProtocol + 3,

        /// <summary>
        /// History has no PC prefix but is numbered like the other members, as 790016 + 4 = 790020.
        /// </summary>
        History = HEC.PC.PCProtocol + 4,
        PCApplicationSettings = HEC.PC.PCProtocol + 5,
        PCSupportHyperlinks = HEC.PC.PCProtocol + 6,
    }

    public enum Protocol
    {
        ProtocolBase = 202244288,
        ScanProtocolsFilePath = HEC.Protocol.ProtocolBase + 1,
        ScanRegionsFilePath = HEC.Protocol.ProtocolBase + 2,
        ChipPackagesFilePath = HEC.Protocol.ProtocolBase + 3,
    }

    public enum UI
    {
        UIBase = 202244544,
        StartMode = HEC.UI.UIBase + 1,
    }

    public enum Paths
    {
        PathsBase = 202244800,
        InstrumentConfigFilePath = HEC.Paths.PathsBase + 1,
        InstrumentReadOnlyConfigFilePath = HEC.Paths.PathsBase + 2,
        InstrumentReadWriteConfigFilePath = HEC.Paths.PathsBase + 3,
        InstrumentReadWriteConfigDirectory = HEC.Paths.PathsBase + 4,
        InstrumentReadWriteDefaultConfigFilePath = HEC.Paths.PathsBase + 5,
    }

    public enum Addresses
    {
        /// <summary>
        /// Each PathsBase is scoped to its own enum, so HEC.Addresses.PathsBase (202245056) differs
        /// from HEC.Paths.PathsBase (202244800). IPAddress is 202245057 and is the only key in this
        /// namespace marked Preserve.
        /// </summary>
        PathsBase = 202245056,
        [LexiconAttribute(Preserve = true)]
        IPAddress = HEC.Addresses.PathsBase + 1,
        TCPPort = HEC.Addresses.PathsBase + 2,
        FTPUserName = HEC.Addresses.PathsBase + 3,
        FTPPassword = HEC.Addresses.PathsBase + 4,
        DIAGPassword = HEC.Addresses.PathsBase + 5,
        /// <summary>
        /// Address (host[:port]) of the instrument's FTP storage; FTP URIs are built from it.
        /// </summary>
        FTPAddress = HEC.Addresses.PathsBase + 6,
    }

    public enum ApplicationSettings
    {
        /// <summary>
        /// This is the same member name with a separate value: this PathsBase is 202245568, so
        /// DefaultScanDataFolder is 202245569.
        /// </summary>
        PathsBase = 202245568,
        DefaultScanDataFolder = HEC.ApplicationSettings.PathsBase + 1,
        FEPath = HEC.ApplicationSettings.PathsBase + 2,
        StartFE = HEC.ApplicationSettings.PathsBase + 3,
        AutoLaserTimeout = HEC.ApplicationSettings.PathsBase + 4,
        UserGuideFile = HEC.ApplicationSettings.PathsBase + 5,
    }

    public enum SupportHyperlinks
    {
        PathsBase = 202245824,
        TechSupportHyperlink = HEC.SupportHyperlinks.PathsBase + 1,
        SWUpdateInfoHyperlink = HEC.SupportHyperlinks.PathsBase + 2,
        SWVersionInfoKey = HEC.SupportHyperlinks.PathsBase + 3,
    }
}
