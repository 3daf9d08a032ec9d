/*
 * Declares what an external data source provides. It covers authentication and copying protocol,
 * region and chip-package lists to cache paths. It also covers creating, updating, locking and
 * removing protocols and regions, looking up and annotating barcodes, and sending scan results.
 * Every method takes an AuthenticationRecord. FileDataLink implements it with files, and
 * SimpleDataLink only logs.
 */
using System.Collections.Generic;
using Agilent.MicroArrayScanner.ExtDataLib;

namespace Agilent.MicroArrayScanner.ExtDataLib
{
    public interface iExtDataLink
    {
        // Security
        AuthenticationRecord Authenticate(AuthenticationRecord login);
        /// <summary>
        /// FileDataLink copies its source file over this path and remembers the path;
        /// SimpleDataLink only logs it.
        /// </summary>
        void GetAllScanProtocols(AuthenticationRecord login, string scanProtocolsCacheFilePath);
        void GetAllScanRegions(AuthenticationRecord login, string scanRegionsCacheFilePath);
        void GetAllChipPackages(AuthenticationRecord login, string chipPackagesCacheFilePath);
        void SaveAndCreateNewScanProtocol(AuthenticationRecord login, UtilLib.ScanProtocolClass scanProtocol);
        void UpdateScanProtocol(AuthenticationRecord login, UtilLib.ScanProtocolClass scanProtocol);
        void LockScanProtocol(AuthenticationRecord login, string scanProtocolName);
        void SaveAndCreateNewScanRegion(AuthenticationRecord login, UtilLib.ScanRegionClass scanRegion);
        void UpdateScanRegion(AuthenticationRecord login, UtilLib.ScanRegionClass scanRegion);
        void RemoveScanRegion(AuthenticationRecord login, string scanRegionName);
        void RemoveScanProtocol(AuthenticationRecord login, string scanProtocolName);
        void AnnotateSamples(AuthenticationRecord login, List<string> barcodes);
        /// <summary>
        /// FileDataLink returns one entry per barcode; SimpleDataLink returns an empty list.
        /// </summary>
        List<UtilLib.BarcodeInfo> GetByBarcode(AuthenticationRecord login, List<string> barcodes);
        void SendResults(AuthenticationRecord login, string barcode, ScanResults results);
    }
}
