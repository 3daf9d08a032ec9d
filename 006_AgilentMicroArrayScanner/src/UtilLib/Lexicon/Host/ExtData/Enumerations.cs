namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ExtData
{
    public enum AnonUser
    {
        AnonUserBase = 202113984,
        UserName,
        Password
    }

    public enum ClientDataLibComands
    {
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
