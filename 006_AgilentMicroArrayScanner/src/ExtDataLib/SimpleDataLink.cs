/*
 * Implements the data link interface with no storage behind it. Each interface method logs its
 * Info code and does nothing more, except that Authenticate grants every user admin role with weak
 * authentication, and GetByBarcode returns an empty list. No cache files are written, and protocol
 * and region edits are neither checked nor applied, so none of the Errs codes are thrown.
 */
using System.Collections.Generic;
using System.Linq;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.ExtDataLib
{
    public class SimpleDataLink : iExtDataLink
    {
        /// <summary>
        /// Holds no state, so one instance can serve every call.
        /// </summary>
        public SimpleDataLink()
        {
        }

        /// <summary>
        /// Mutates and returns the caller's record whatever the server or user name; no files are
        /// read.
        /// </summary>
        public AuthenticationRecord Authenticate(AuthenticationRecord login)
        {
            Logger.Instance.Log(202114561, login.AGWServer, login.UserName);
            login.AuthenticationStrength = eAuthentication.eWeakAuthentication;
            login.Role = eAGWRoles.eAdmin;
            return login;
        }

        public void GetAllScanProtocols(AuthenticationRecord login, string scanProtocolsCacheFilePath)
        {
            Logger.Instance.Log(202114562, scanProtocolsCacheFilePath);
        }

        public void GetAllScanRegions(AuthenticationRecord login, string scanRegionsCacheFilePath)
        {
            Logger.Instance.Log(202114563, scanRegionsCacheFilePath);
        }

        public void GetAllChipPackages(AuthenticationRecord login, string chipPackagesCacheFilePath)
        {
            Logger.Instance.Log(202114564, chipPackagesCacheFilePath);
        }

        public void SaveAndCreateNewScanProtocol(AuthenticationRecord login, ScanProtocolClass scanProtocol)
        {
            Logger.Instance.Log(202114565, scanProtocol.Name);
        }

        public void UpdateScanProtocol(AuthenticationRecord login, ScanProtocolClass scanProtocol)
        {
            Logger.Instance.Log(202114566, scanProtocol.Name);
        }

        public void LockScanProtocol(AuthenticationRecord login, string scanProtocolName)
        {
            Logger.Instance.Log(202114567, scanProtocolName);
        }

        public void SaveAndCreateNewScanRegion(AuthenticationRecord login, ScanRegionClass scanRegion)
        {
            Logger.Instance.Log(202114569, scanRegion.Name);
        }

        public void UpdateScanRegion(AuthenticationRecord login, ScanRegionClass scanRegion)
        {
            Logger.Instance.Log(202114570, scanRegion.Name);
        }

        public void RemoveScanRegion(AuthenticationRecord login, string scanRegionName)
        {
            Logger.Instance.Log(202114572, scanRegionName);
        }

        public void RemoveScanProtocol(AuthenticationRecord login, string scanProtocolName)
        {
            Logger.Instance.Log(202114571, scanProtocolName);
        }

        public void AnnotateSamples(AuthenticationRecord login, List<string> barcodes)
        {
            // Joins with commas, whereas FileDataLink joins with semicolons, so the same barcodes
            // log differently.
            string barcodesString = string.Join(",", barcodes);
            Logger.Instance.Log(202114573, barcodesString);
        }

        public List<BarcodeInfo> GetByBarcode(AuthenticationRecord login, List<string> barcodes)
        {
            string barcodesString = string.Join(",", barcodes);
            Logger.Instance.Log(202114574, barcodesString);
            // A new empty list on each call, so the result never has one entry per barcode as
            // FileDataLink's does.
            return new List<BarcodeInfo>();
        }

        public void SendResults(AuthenticationRecord login, string barcode, ScanResults results)
        {
            Logger.Instance.Log(202114575, barcode);
        }
    }
}
