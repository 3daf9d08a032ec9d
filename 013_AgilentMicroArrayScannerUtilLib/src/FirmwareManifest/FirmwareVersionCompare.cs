/*
 * Decides whether a host's released firmware package is newer than, older than or the same as the
 * installed one. It hashes each package's ScanServer, DSP and FPGA files and checks those hashes
 * against the ones recorded in that package's manifest CSV. CompareFirmwareVersions drives the
 * work: it points the inherited ManifestDir at each folder in turn, reads the manifest through
 * VersionInfo, gathers file data through GetFirmwareData and validates it before comparing. The
 * two ManifestData fields and the single CompareResult are reused, so each call overwrites the
 * previous result.
 */
using System;
using System.Text;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.FirmwareManifest
{
    public class FirmwareVersionCompare : ManifestBase
    {
        #region class CompareResult
        public class CompareResult
        {
            /// <summary>
            /// Unknown is the first member, so a new result reads as Unknown until a comparison
            /// finishes.
            /// </summary>
            public enum ResultType
            {
                Unknown,
                Same,
                HostNewer,
                HostOlder
            }

            public CompareResult()
            {

            }

            public string InstalledManifestFileHash { get; set; }
            public string ReleasedManifestFileHash { get; set; }

            public string InstalledVersion { get; set; }
            public string ReleasedVersion { get; set; }

            /// <summary>
            /// Holds twenty-four comma-separated values built by PackData: name, time, length and
            /// hash for ScanServer, FPGA and DSP, with the installed package first and then the
            /// released one.
            /// </summary>
            public string PackedFirmwareInfo { get; set; }

            public ResultType ResultCode { get; set; }
        }
        #endregion

        ManifestData MDInstalled;
        ManifestData MDReleased;

        public ManifestFileDataClass ManifestFileInstalled { get; protected set; }
        public ManifestFileDataClass ManifestFileReleased { get; protected set; }

        private CompareResult m_Result = new CompareResult();
        public CompareResult Result
        {
            get { return m_Result; }
        }

        public FirmwareVersionCompare()
        {
            MDInstalled = new ManifestData();
            MDReleased = new ManifestData();
            ManifestFileInstalled = new ManifestFileDataClass();
            ManifestFileReleased = new ManifestFileDataClass();
            m_Result.ResultCode = CompareResult.ResultType.Unknown;
        }

        public FirmwareVersionCompare(string[] args)
        {
            ManifestDir = ParseArgs(args);
            MDInstalled = new ManifestData();
            MDReleased = new ManifestData();
            ManifestFileInstalled = new ManifestFileDataClass();
            ManifestFileReleased = new ManifestFileDataClass();
        }

        /// <summary>
        /// Only the last value has no trailing comma, so the string splits into exactly 24 fields.
        /// Installed times come from the installed manifest, while released times stay as file
        /// write times.
        /// </summary>
        private void PackData()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("{0},", MDInstalled.scanServerInfo.Name);
            sb.AppendFormat("{0},", MDInstalled.scanServerTime);
            sb.AppendFormat("{0},", MDInstalled.scanServerInfo.Length);
            sb.AppendFormat("{0},", MDInstalled.scanServerCrc);

            sb.AppendFormat("{0},", MDInstalled.fpgaInfo.Name);
            sb.AppendFormat("{0},", MDInstalled.fpgaTime);
            sb.AppendFormat("{0},", MDInstalled.fpgaInfo.Length);
            sb.AppendFormat("{0},", MDInstalled.fpgaCrc);

            sb.AppendFormat("{0},", MDInstalled.dspInfo.Name);
            sb.AppendFormat("{0},", MDInstalled.dspTime);
            sb.AppendFormat("{0},", MDInstalled.dspInfo.Length);
            sb.AppendFormat("{0},", MDInstalled.dspCrc);


            sb.AppendFormat("{0},", MDReleased.scanServerInfo.Name);
            sb.AppendFormat("{0},", MDReleased.scanServerTime);
            sb.AppendFormat("{0},", MDReleased.scanServerInfo.Length);
            sb.AppendFormat("{0},", MDReleased.scanServerCrc);

            sb.AppendFormat("{0},", MDReleased.fpgaInfo.Name);
            sb.AppendFormat("{0},", MDReleased.fpgaTime);
            sb.AppendFormat("{0},", MDReleased.fpgaInfo.Length);
            sb.AppendFormat("{0},", MDReleased.fpgaCrc);

            sb.AppendFormat("{0},", MDReleased.dspInfo.Name);
            sb.AppendFormat("{0},", MDReleased.dspTime);
            sb.AppendFormat("{0},", MDReleased.dspInfo.Length);
            sb.AppendFormat("{0}", MDReleased.dspCrc);

            m_Result.PackedFirmwareInfo = sb.ToString();
        }

        public string GetFirmwareInfo()
        {
            return m_Result.PackedFirmwareInfo;
        }

        /// <summary>
        /// Does no work and reports failure; comparisons run through CompareFirmwareVersions.
        /// </summary>
        public override bool Run()
        {
            return false;
        }

        /// <summary>
        /// A mismatch in any one of the three hashes fails the package, and then all three pairs
        /// are logged, matching or not.
        /// </summary>
        private bool ValidateManifestPackage(ManifestData package, ManifestFileDataClass manifest)
        {
            if ((manifest.ScanServer.Hash != package.scanServerCrc) ||
                (manifest.Dsp.Hash != package.dspCrc) ||
                (manifest.Fpga.Hash != package.fpgaCrc))
            {
                Logger.Instance.Log(202179081, manifest.ScanServer.Name, package.scanServerCrc, manifest.ScanServer.Hash);
                Logger.Instance.Log(202179081, manifest.Dsp.Name, package.dspCrc, manifest.Dsp.Hash);
                Logger.Instance.Log(202179081, manifest.Fpga.Name, package.fpgaCrc, manifest.Fpga.Hash);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Both folders are joined directly with file names, so each must end with a path
        /// separator. Released is read and validated before installed. A failed validation throws
        /// ScannerException before Result is touched.
        /// </summary>
        public CompareResult CompareFirmwareVersions(string targetFWFolder, string referenceFWFolder)
        {
            Logger.Instance.Log(202179080, "released" );
            // ManifestDir is shared state that every path property reads, so it must be set before
            // reading the manifest and hashing.
            ManifestDir = referenceFWFolder;
            ManifestFileReleased = VersionInfo.ReadManifestFileData(ManifestFilePath);
            GetFirmwareData(MDReleased);
            if (!ValidateManifestPackage(MDReleased, ManifestFileReleased))
            {
                throw new ScannerException(202178575, "Released");
            }

            Logger.Instance.Log(202179080, "installed");
            ManifestDir = targetFWFolder;
            ManifestFileInstalled = VersionInfo.ReadManifestFileData(ManifestFilePath);
            GetFirmwareData(MDInstalled);
            if (!ValidateManifestPackage(MDInstalled, ManifestFileInstalled))
            {
                throw new ScannerException(202178575, "Installed");
            }
            // Replaces the installed file write times with the times recorded in the installed
            // manifest. A time that can't be parsed becomes DateTime.MinValue.
            MDInstalled.scanServerTime = ManifestFileInstalled.ScanServer.Time;
            MDInstalled.dspTime = ManifestFileInstalled.Dsp.Time;
            MDInstalled.fpgaTime = ManifestFileInstalled.Fpga.Time;

            PackData();

            // Stays 0, giving Same, when the manifest hashes match, or when they differ but all
            // three component hashes match. Otherwise the first differing component, in the order
            // ScanServer, DSP, FPGA, decides. DateTime.Compare is positive when the released
            // manifest time is later: an installed time of MinValue makes any parsed released time
            // give HostNewer.
            int result = 0;

            if (MDReleased.manifestFileCrc != MDInstalled.manifestFileCrc)
            {
                if (MDReleased.scanServerCrc != MDInstalled.scanServerCrc)
                {
                    result = DateTime.Compare(ManifestFileReleased.ScanServer.Time, ManifestFileInstalled.ScanServer.Time);
                }
                else if (MDReleased.dspCrc != MDInstalled.dspCrc)
                {
                    result = DateTime.Compare(ManifestFileReleased.Dsp.Time, ManifestFileInstalled.Dsp.Time);
                }
                else if (MDReleased.fpgaCrc != MDInstalled.fpgaCrc)
                {
                    result = DateTime.Compare(ManifestFileReleased.Fpga.Time, ManifestFileInstalled.Fpga.Time);
                }
            }
            if (result > 0)
            {
                m_Result.ResultCode = CompareResult.ResultType.HostNewer;
            }
            else if (result < 0)
            {
                m_Result.ResultCode = CompareResult.ResultType.HostOlder;
            }
            else
            {
                m_Result.ResultCode = CompareResult.ResultType.Same;
            }

            // Each version comes from the UtilLib row of its manifest and stays "NA" when that row
            // is absent or malformed.
            m_Result.ReleasedVersion = ManifestFileReleased.UtilLib.Version;
            m_Result.InstalledVersion = ManifestFileInstalled.UtilLib.Version;

            m_Result.ReleasedManifestFileHash = MDReleased.manifestFileCrc;
            m_Result.InstalledManifestFileHash = MDInstalled.manifestFileCrc;

            Logger.Instance.Log(202179082, m_Result.ReleasedVersion, m_Result.InstalledVersion);
            return m_Result;
        }
    }
}
