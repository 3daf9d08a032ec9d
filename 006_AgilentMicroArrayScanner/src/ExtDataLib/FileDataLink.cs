/*
 * Implements the external data link on plain files: a source directory plus three configured
 * source files for chip packages, scan regions and scan protocols. Authenticate fills role and
 * authentication strength from text files, and the three GetAll methods copy a source file over a
 * caller-given cache path. Every protocol or region edit first calls Load, which rebuilds the
 * three data managers from the source files. It then checks existence, shipped status and lock
 * state in a fixed order before changing the managers. GetByBarcode turns each barcode into a key
 * and looks it up in a CSV file. Failures are ScannerException codes from Errs, and calls log
 * codes from Info.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ExtData;

namespace Agilent.MicroArrayScanner.ExtDataLib
{
    public class FileDataLink : iExtDataLink
    {
        /// <summary>
        /// Built together by Load and null until the first call that runs it; each later Load
        /// replaces all three, so no state carries over between calls.
        /// </summary>
        private ChipPackageDataMgr CPDM;
        private ScanRegionDataMgr SRDM;
        private ScanProtocolDataMgr SPDM;

        /// <summary>
        /// Directory holding AnonAuthentication.txt, UserAuthentication.txt and AMADIDDatabase.csv;
        /// paths are built by appending a backslash and the file name.
        /// </summary>
        public string SourceDirPath { get; set; }
        /// <summary>
        /// Read both by the GetAll copies and by Load; nothing in this class assigns them, so they
        /// must be set before either runs.
        /// </summary>
        public string ScanProtocolsSourceFilePath { get; set; }
        public string ScanRegionsSourceFilePath { get; set; }
        public string ChipPackagesSourceFilePath { get; set; }

        /// <summary>
        /// Assigned only by the matching GetAll method, before its copy, so each holds the last
        /// requested path even when that copy failed.
        /// </summary>
        public string ScanProtocolsCacheFilePath { get; set; }
        public string ScanRegionsCacheFilePath { get; set; }
        public string ChipPackagesCacheFilePath { get; set; }

        /// <summary>
        /// Mutates and returns the same record; if either authentication file is missing, Role and
        /// AuthenticationStrength come back as the caller set them.
        /// </summary>
        public AuthenticationRecord Authenticate(AuthenticationRecord login)
        {
            Logger.Instance.Log(202114561, login.AGWServer, login.UserName);
            string AnonAuthenticationFile = SourceDirPath + "\\AnonAuthentication.txt";
            string UserAuthenticationFile = SourceDirPath + "\\UserAuthentication.txt";

            if (File.Exists(AnonAuthenticationFile) && File.Exists(UserAuthenticationFile))
            {
                // User names are compared case-sensitively, so "anonymous" falls through to the
                // general branch.
                if (login.UserName == "Anonymous")
                {
                    login.Role = eAGWRoles.eAdmin;
                    using (StreamReader reader = new StreamReader(AnonAuthenticationFile))
                    {
                        // Only the first line is read and parsed by name ignoring case, e.g.
                        // "eweakauthentication" gives eWeakAuthentication; an empty file yields a
                        // null line and Enum.Parse throws.
                        login.AuthenticationStrength = (eAuthentication)Enum.Parse(typeof(eAuthentication), reader.ReadLine(), true);
                    }
                }
                else if (login.UserName == "DScanner")
                {
                    // No file is read here, so AuthenticationStrength keeps the caller's value.
                    login.Role = eAGWRoles.eAdmin;
                }
                else
                {
                    using (StreamReader reader = new StreamReader(UserAuthenticationFile))
                    {
                        // Line one is the role, line two the strength; every other user name gets
                        // these same two values.
                        login.Role = (eAGWRoles)Enum.Parse(typeof(eAGWRoles), reader.ReadLine(), true);
                        login.AuthenticationStrength = (eAuthentication)Enum.Parse(typeof(eAuthentication), reader.ReadLine(), true);
                    }
                }
            }

            return login;
        }

        public void GetAllScanProtocols(AuthenticationRecord login, string scanProtocolsCacheFilePath)
        {
            Logger.Instance.Log(202114562, scanProtocolsCacheFilePath);
            this.ScanProtocolsCacheFilePath = scanProtocolsCacheFilePath;
            try
            {
                // File.Copy with overwrite fails on a read-only destination, so the flag is
                // cleared first; setting Normal also drops any other attributes on that file.
                if (File.Exists(scanProtocolsCacheFilePath) && ((File.GetAttributes(scanProtocolsCacheFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
                {
                    File.SetAttributes(scanProtocolsCacheFilePath, FileAttributes.Normal);
                }
                File.Copy(this.ScanProtocolsSourceFilePath, scanProtocolsCacheFilePath, true);
            }
            catch (Exception exc)
            {
                // Any failure, such as a missing source or a null path, becomes
                // GetAllScanProtocolsFailed (ErrsBase + 15) with the caught exception passed
                // along.
                throw new ScannerException(202113295, exc);
            }
        }

        public void GetAllScanRegions(AuthenticationRecord login, string scanRegionsCacheFilePath)
        {
            Logger.Instance.Log(202114563, scanRegionsCacheFilePath);
            this.ScanRegionsCacheFilePath = scanRegionsCacheFilePath;
            try
            {
                if (File.Exists(scanRegionsCacheFilePath) && ((File.GetAttributes(scanRegionsCacheFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
                {
                    File.SetAttributes(scanRegionsCacheFilePath, FileAttributes.Normal);
                }
                File.Copy(this.ScanRegionsSourceFilePath, scanRegionsCacheFilePath, true);
            }
            catch (Exception exc)
            {
                // GetAllScanRegionsFailed, ErrsBase + 29.
                throw new ScannerException(202113309, exc);
            }
        }

        public void GetAllChipPackages(AuthenticationRecord login, string chipPackagesCacheFilePath)
        {
            Logger.Instance.Log(202114564, chipPackagesCacheFilePath);
            this.ChipPackagesCacheFilePath = chipPackagesCacheFilePath;
            try
            {
                if (File.Exists(chipPackagesCacheFilePath) && ((File.GetAttributes(chipPackagesCacheFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
                {
                    File.SetAttributes(chipPackagesCacheFilePath, FileAttributes.Normal);
                }
                File.Copy(this.ChipPackagesSourceFilePath, chipPackagesCacheFilePath, true);
            }
            catch (Exception exc)
            {
                // GetAllChipPackagesFailed, ErrsBase + 43.
                throw new ScannerException(202113323, exc);
            }
        }

        public void SaveAndCreateNewScanProtocol(AuthenticationRecord login, ScanProtocolClass scanProtocol)
        {
            Logger.Instance.Log(202114565, scanProtocol.Name);

            // Reloads from the source files so the duplicate check sees their current contents.
            Load();

            // Create checks only for a duplicate name (ScanProtocolAlreadyExists); shipped and
            // lock checks apply to existing protocols only.
            if (SPDM.HasProtocol(scanProtocol.Name))
            {
                throw new ScannerException(202113303, scanProtocol.Name);
            }

            SPDM.AddProtocol(scanProtocol);
        }

        /// <summary>
        /// The protocol is matched by Name. Checks run in order: not found, shipped, locked. A
        /// shipped protocol that is also locked therefore reports AgilentScanProtocol.
        /// </summary>
        public void UpdateScanProtocol(AuthenticationRecord login, ScanProtocolClass scanProtocol)
        {
            Logger.Instance.Log(202114566, scanProtocol.Name);

            Load();

            if (!SPDM.HasProtocol(scanProtocol.Name))
            {
                // The first argument fills {0} of the message, naming the operation that failed.
                throw new ScannerException(202113302, "Update", scanProtocol.Name);
            }

            if (SPDM.IsAgilentProtocol(scanProtocol.Name))
            {
                throw new ScannerException(202113304, "Update", scanProtocol.Name);
            }

            if (SPDM.IsProtocolLocked(scanProtocol.Name))
            {
                throw new ScannerException(202113299, "Update", scanProtocol.Name);
            }

            SPDM.UpdateProtocol(scanProtocol);
        }

        /// <summary>
        /// Same three checks in the same order as UpdateScanProtocol, with "Remove" as the
        /// operation name.
        /// </summary>
        public void RemoveScanProtocol(AuthenticationRecord login, string scanProtocolName)
        {
            Logger.Instance.Log(202114571, scanProtocolName);

            Load();

            if (!SPDM.HasProtocol(scanProtocolName))
            {
                throw new ScannerException(202113302, "Remove", scanProtocolName);
            }

            if (SPDM.IsAgilentProtocol(scanProtocolName))
            {
                throw new ScannerException(202113304, "Remove", scanProtocolName);
            }

            if (SPDM.IsProtocolLocked(scanProtocolName))
            {
                throw new ScannerException(202113299, "Remove", scanProtocolName);
            }

            SPDM.RemoveProtocol(scanProtocolName);
        }

        public void LockScanProtocol(AuthenticationRecord login, string scanProtocolName)
        {
            Logger.Instance.Log(202114567, scanProtocolName);

            Load();

            // Existence is the only check: a shipped or already locked protocol is still locked,
            // because SPDM is called directly rather than through UpdateScanProtocol.
            if (!SPDM.HasProtocol(scanProtocolName))
            {
                throw new ScannerException(202113302, "Lock", scanProtocolName);
            }

            ScanProtocolClass scanProtocol = SPDM.GetProtocol(scanProtocolName);
            // The flag is set on the object GetProtocol returned, then passed back through
            // UpdateProtocol.
            scanProtocol.IsLocked = true;

            SPDM.UpdateProtocol(scanProtocol);
        }

        public void SaveAndCreateNewScanRegion(AuthenticationRecord login, ScanRegionClass scanRegion)
        {
            Logger.Instance.Log(202114569, scanRegion.Name);

            Load();

            // A duplicate name gives ScanRegionAlreadyExists (ErrsBase + 38).
            if (SRDM.HasRegion(scanRegion.Name))
            {
                throw new ScannerException(202113318, scanRegion.Name);
            }

            SRDM.AddRegion(scanRegion);
        }

        /// <summary>
        /// Runs the three region checks, then refuses if any protocol refers to the region.
        /// </summary>
        public void UpdateScanRegion(AuthenticationRecord login, ScanRegionClass scanRegion)
        {
            Logger.Instance.Log(202114570, scanRegion.Name);

            Load();

            if (!SRDM.HasRegion(scanRegion.Name))
            {
                throw new ScannerException(202113317, "Update", scanRegion.Name);
            }

            if (SRDM.IsAgilentRegion(scanRegion.Name))
            {
                throw new ScannerException(202113314, "Update", scanRegion.Name);
            }

            if (SRDM.IsRegionLocked(scanRegion.Name))
            {
                throw new ScannerException(202113313, "Update", scanRegion.Name);
            }

            // Walks every protocol name and throws on the first whose region name equals this one
            // exactly. For example, region "R1" used by protocol "P" throws
            // ScanRegionUsedByProtocol with ("R1", "P").
            foreach (string name in SPDM.ProtocolNames)
            {
                if (SPDM.GetRegionName(name) == scanRegion.Name)
                {
                    throw new ScannerException(202113320, scanRegion.Name, name);
                }
            }

            SRDM.UpdateRegion(scanRegion);
        }

        /// <summary>
        /// Same checks as UpdateScanRegion, including the protocol reference check, so a region in
        /// use cannot be removed.
        /// </summary>
        public void RemoveScanRegion(AuthenticationRecord login, string scanRegionName)
        {
            Logger.Instance.Log(202114572, scanRegionName);

            Load();

            if (!SRDM.HasRegion(scanRegionName))
            {
                throw new ScannerException(202113317, "Remove", scanRegionName);
            }

            if (SRDM.IsAgilentRegion(scanRegionName))
            {
                throw new ScannerException(202113314, "Remove", scanRegionName);
            }

            if (SRDM.IsRegionLocked(scanRegionName))
            {
                throw new ScannerException(202113313, "Remove", scanRegionName);
            }

            foreach (string name in SPDM.ProtocolNames)
            {
                if (SPDM.GetRegionName(name) == scanRegionName)
                {
                    throw new ScannerException(202113320, scanRegionName, name);
                }
            }

            SRDM.RemoveRegion(scanRegionName);
        }

        public void LockScanRegion(AuthenticationRecord login, string scanRegionName)
        {
            Logger.Instance.Log(202114568, scanRegionName);

            Load();

            // Existence is the only check, so a shipped or already locked region is still locked.
            if (!SRDM.HasRegion(scanRegionName))
            {
                throw new ScannerException(202113317, "Lock", scanRegionName);
            }

            ScanRegionClass scanRegion = SRDM.GetRegion(scanRegionName);
            scanRegion.IsLocked = true;

            SRDM.UpdateRegion(scanRegion);
        }

        /// <summary>
        /// Joins the barcodes with semicolons for the log entry; nothing else happens here.
        /// </summary>
        public void AnnotateSamples(AuthenticationRecord login, List<string> barcodes)
        {
            string inputBarcodes = string.Join(";", barcodes);
            Logger.Instance.Log(202114573, inputBarcodes);
        }

        /// <summary>
        /// Returns one BarcodeInfo per input barcode, in input order, duplicates included. A
        /// barcode without a matching row keeps only InputBarcode.
        /// </summary>
        public List<BarcodeInfo> GetByBarcode(AuthenticationRecord login, List<string> barcodes)
        {
            string inputBarcodes = string.Join(";", barcodes);
            // Three arguments are logged, but the GetByBarcode message only uses {0}.
            Logger.Instance.Log(202114574, inputBarcodes, login.UserName, login.AuthenticationStrength);

            // parse AMADID database
            Dictionary<string, string[]> parsedAMADIDCSV = new Dictionary<string, string[]>();

            // The whole CSV is read on every call; a missing file throws here, outside any
            // wrapping into ScannerException.
            using (StreamReader AMADIDCSV = new StreamReader(SourceDirPath + "\\AMADIDDatabase.csv"))
            {
                // Discards the header line.
                AMADIDCSV.ReadLine();
                while (AMADIDCSV.Peek() != -1)
                {
                    // A plain comma split with no quoting, so a field containing a comma shifts
                    // every later column.
                    string[] fields = AMADIDCSV.ReadLine().Split(',');
                    // Column 0 is the key; a repeated key makes Dictionary.Add throw.
                    parsedAMADIDCSV.Add(fields[0],fields);
                }
            }

            // match barcodes against database
            List<BarcodeInfo> barcodeInfoList = new List<BarcodeInfo>();
            foreach (string barcode in barcodes)
            {
                BarcodeInfo info = new BarcodeInfo();
                info.InputBarcode = barcode;
                string AMADID = ResolveAMADID(barcode);

                // Barcodes with an unrecognised prefix resolve to an empty key, so normally no row
                // matches.
                if (parsedAMADIDCSV.ContainsKey(AMADID))
                {
                    string[] match = parsedAMADIDCSV[AMADID];
                    // Columns 1 to 7 in order; a matched row with fewer than eight fields throws
                    // IndexOutOfRangeException.
                    info.PreferredProtocolName = match[1];
                    info.PreferredWorkflowName = match[2];
                    // Column 3 holds several workflow names separated by semicolons.
                    info.PossibleWorkflows = new List<string>(match[3].Split(';'));
                    info.DesignName = match[4];
                    info.DesignDescription = match[5];
                    info.ArrayFormat = match[6];
                    info.ApplicationType = match[7];
                }

                barcodeInfoList.Add(info);
            }

            return barcodeInfoList;
        }

        /// <summary>
        /// Only logs the barcode; the results are not used.
        /// </summary>
        public void SendResults(AuthenticationRecord login, string barcode, ScanResults results)
        {
            Logger.Instance.Log(202114575, barcode);
        }

        #region Private/Helper Functions

        /// <summary>
        /// Order matters: regions are built on the chip package manager and protocols on the region
        /// manager, and the files load in the same order.
        /// </summary>
        private void Load()
        {
            CPDM = new ChipPackageDataMgr();
            SRDM = new ScanRegionDataMgr(CPDM);
            SPDM = new ScanProtocolDataMgr(SRDM);

            CPDM.LoadConfigFiles(ChipPackagesSourceFilePath, true);
            SRDM.LoadConfigFiles(ScanRegionsSourceFilePath, true);
            SPDM.LoadConfigFiles(ScanProtocolsSourceFilePath, true);
        }

        /// <summary>
        /// Derives the lookup key from the barcode's first characters; the other prefix checks are
        /// not tried once one matches.
        /// </summary>
        private string ResolveAMADID(string barcode)
        {
            if (barcode.StartsWith("25"))
            {
                // Takes 5 characters after the two-character prefix, e.g. "2512345678" gives
                // "12345"; a barcode shorter than 7 characters throws ArgumentOutOfRangeException.
                return barcode.Substring(2, 5);
            }
            else if (barcode.StartsWith("16"))
            {
                // Starts at index 1, so the prefix's second digit is kept, e.g. "1612345678" gives
                // "612345"; this also needs at least 7 characters.
                return barcode.Substring(1, 6);
            }

            // Any other prefix, or an empty barcode, gives an empty key.
            return "";
        }

        #endregion

        /// <summary>
        /// Constructs the log messages of the external data links (FileDataLink and
        /// SimpleDataLink log the same codes).</summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            const LogMsg.LogScope scope = LogMsg.LogScope.Library;

            LogMsg.LogLevel level = LogMsg.LogLevel.Info;
            // Placeholders follow the argument order of the matching Log call; Authenticate logs
            // (AGWServer, UserName), so the user is {1} and the server {0}.
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.Authenticate, "Authenticating user '{1}' at data server '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.GetAllScanProtocols, "Getting all scan protocols into '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.GetAllScanRegions, "Getting all scan regions into '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.GetAllChipPackages, "Getting all chip packages into '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.CreateScanProtocol, "Creating scan protocol '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.UpdateScanProtocol, "Updating scan protocol '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.LockScanProtocol, "Locking scan protocol '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.LockScanRegion, "Locking scan region '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.CreateScanRegion, "Creating scan region '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.UpdateScanRegion, "Updating scan region '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.RemoveScanProtocol, "Removing scan protocol '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.RemoveScanRegion, "Removing scan region '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.AnnotateSamples, "Annotating samples '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.GetByBarcode, "Getting barcode information for '{0}'."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Info.SendResults, "Sending scan results of barcode '{0}'."));

            // The remaining entries register the Errs codes at error level.
            level = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.GetAllScanProtocolsFailed, "Get all scan protocols failed."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.GetAllScanRegionsFailed, "Get all scan regions failed."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.GetAllChipPackagesFailed, "Get all chip packages failed."));
            // {0} is the operation passed with the exception ("Update", "Remove" or "Lock") and
            // {1} the protocol name; the region messages follow the same pattern.
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.ScanProtocolNotFound, "{0} scan protocol '{1}' failed: Protocol not found."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.ScanProtocolAlreadyExists, "Create scan protocol '{0}' failed: A protocol with the same name already exists."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.AgilentScanProtocol, "{0} scan protocol '{1}' failed: protocols shipped with the program cannot be changed."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.ScanProtocolLocked, "{0} scan protocol '{1}' failed: Protocol is locked."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.ScanRegionNotFound, "{0} scan region '{1}' failed: Region not found."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.ScanRegionAlreadyExists, "Create scan region '{0}' failed: A region with the same name already exists."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.AgilentScanRegion, "{0} scan region '{1}' failed: regions shipped with the program cannot be changed."));
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.ScanRegionLocked, "{0} scan region '{1}' failed: Region is locked."));
            // {0} is the region and {1} the first protocol found using it.
            LogMsgs.Add(new LogMsg(level, scope, (int)Errs.ScanRegionUsedByProtocol, "Change scan region '{0}' failed: Region is used by protocol '{1}'."));
        }
    }
}
