/*
 * Holds the program's folder and file locations as static properties, all derived when ExePath is
 * assigned. That one setter works out the install-relative folders from the executable's directory
 * and the writable data folders under the shared application-data folder, creating each missing
 * one. It also grants built-in Users modify rights on a newly made application folder, seeds
 * scripts and read-write configs from the shipped defaults without overwriting them, and refreshes
 * the released firmware files on every call. Until ExePath is set every derived property is null,
 * so it must run before anything reads them. Expand turns keyword-bearing path templates into real
 * paths from those values, and TimeStamp gives the same local-time text Expand inserts.
 */
using System;
using Agilent.MicroArrayScanner.LogLib;
using System.Reflection;
using System.IO;
using Agilent.MicroArrayScanner.UtilLib.FirmwareManifest;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// Every member is static, so the locations are shared by the whole process, and a second
    /// ExePath assignment recomputes all of them and seeds the defaults again.
    /// </summary>
    public class Globals
    {
        /// <summary>
        /// Not touched by the ExePath setter; it stays null until a caller assigns it.
        /// </summary>
        public static string DspDataFileName { get; set; }

        static string m_ExePath;

        public static string ExePath
        {
            get { return m_ExePath; }
            // Order matters throughout: each later path is built from ExeDir,
            // CommonApplicationDataDir or a folder set just above. Any exception from a copy or
            // directory call ends the setter early, leaving the properties after that point at
            // their previous values, which is null on first use.
            set
            {
                m_ExePath = value;

                // ExeDir and all others must be set after ExePath is set
                ExeDir = Path.GetDirectoryName(ExePath);

                // Starts as the common data folder plus the top-level company folder, with
                // separators written as backslashes. It is extended by one more level further
                // down, so every data folder below hangs under that deeper path.
                CommonApplicationDataDir
                    = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Agilent";

                // make sure the Agilent top-level folder is there
                DirectorySecurity secInfo;
                FileSystemAccessRule access;
                // The built-in Users group is resolved by its well-known SID rather than by
                // account name, so the lookup does not depend on the system's display language.
                SecurityIdentifier users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

                // CreateDirectory also succeeds on an existing folder; the check only skips a
                // needless call.
                if (!Directory.Exists(CommonApplicationDataDir))
                {
                    Directory.CreateDirectory(CommonApplicationDataDir);
                }

                // build the app's top-level folder if it doesnt yet exist
                // make sure the users can MODIFY (read, write, delete) but not take full control;
                //  DATA collection does not work if set to only READ ACCESS
                CommonApplicationDataDir += "\\MicroArrayScanner";

                
                // The rights below are added only when this folder is created here. A folder that
                // already exists keeps whatever access list it has, so changing the rule does not
                // alter machines where the folder is already present.
                if (!Directory.Exists(CommonApplicationDataDir))
                {
                    DirectoryInfo dirInfo = Directory.CreateDirectory(CommonApplicationDataDir);

                    // since we just newly created the directory, this next section shouldn't fail...
                    try
                    {
                        secInfo = dirInfo.GetAccessControl();
                        access = new FileSystemAccessRule(
                            users,
                            FileSystemRights.Modify,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow);
                        bool modified;
                        // Add merges this Modify rule with any existing Allow entry for Users
                        // instead of replacing it. The inherit flags pass the rule on to files and
                        // subfolders created later, such as Logs and the copied configs.
                        secInfo.ModifyAccessRule(AccessControlModification.Add, access, out modified);
                        // The edited descriptor reaches the disk only here; the changes above act
                        // on an in-memory copy.
                        dirInfo.SetAccessControl(secInfo);
                    }
                    catch (PlatformNotSupportedException)
                    {
                        // access rules are a Windows file system feature; elsewhere the folder keeps
                        // the permissions it was created with
                    }
                }

                LogDir = CommonApplicationDataDir + "\\Logs";
                if (!Directory.Exists(LogDir))
                {
                    Directory.CreateDirectory(LogDir);
                }

                // The install-relative folders below are only computed, never created or checked,
                // unlike the data folders.
                ReadOnlyConfigDir = ExeDir + "\\ReadOnlyConfig";

                // this is where the factory defaults to for the read-write instrument and host configs
                FactoryDefaultHostConfigDir = ExeDir + "\\FactoryDefaultConfig\\ReadWriteConfig";
                FactoryDefaultInstrumentConfigDir = ExeDir + "\\FactoryDefaultConfig\\InstrumentConfig";

                // directory for protocols installed by the customer via the install package purchased
                //  this shouldn't be part of the installer. this doesn't support auto discovery
                AdditionalProtocolsDir = ExeDir + "\\AdditionalProtocols";

                FactoryDefaultFirmwareDir = ExeDir + "\\Firmware";

                // the hardware test scripts shipped with the program (<set>\<group>\<test>.cs)
                FactoryDefaultScriptDir = ExeDir + "\\Scripts";

                // This is the writable copy of the scripts. It is not created here on its own; it
                // appears only when at least one shipped script is copied into it.
                ScriptDir = CommonApplicationDataDir + "\\Scripts";

                // default the test scripts on startup: a shipped script that is not there yet is put in place
                if (Directory.Exists(FactoryDefaultScriptDir))
                {
                    foreach (string fname in Directory.GetFiles(FactoryDefaultScriptDir, "*.cs", SearchOption.AllDirectories))
                    {
                        // Cutting off the source root's length keeps the relative part with its
                        // leading separator. For example, ExeDir\Scripts\SetA\Group1\Test.cs
                        // becomes ScriptDir + \SetA\Group1\Test.cs.
                        string destinationFile = ScriptDir + fname.Substring(FactoryDefaultScriptDir.Length);
                        // Existing files are left alone, so scripts edited in the writable folder
                        // survive restarts. A shipped script that has changed is not refreshed
                        // while an older copy is in place.
                        if (!File.Exists(destinationFile))
                        {
                            // Creates the set and group subfolders the script needs, which also
                            // creates ScriptDir itself the first time.
                            Directory.CreateDirectory(Path.GetDirectoryName(destinationFile));
                            File.Copy(fname, destinationFile);
                        }
                    }
                }

                ReadWriteConfigDir = CommonApplicationDataDir + "\\ReadWriteConfig";
                if (!Directory.Exists(ReadWriteConfigDir))
                {
                    Directory.CreateDirectory(ReadWriteConfigDir);
                }

                // default the RW files on startup
                string fileName = @"\HostReadWriteConfig.xml";
                // Each of the four files is copied only when absent, so user edits persist. If the
                // factory copy is missing, File.Copy throws and the setter stops at that point.
                if (!File.Exists(ReadWriteConfigDir + fileName))
                {
                    File.Copy(FactoryDefaultHostConfigDir + fileName, ReadWriteConfigDir + fileName);
                }
                fileName = @"\ChipPackages.xml";
                if (!File.Exists(ReadWriteConfigDir + fileName))
                {
                    File.Copy(FactoryDefaultHostConfigDir + fileName, ReadWriteConfigDir + fileName);
                }
                fileName = @"\ScanRegions.xml";
                if (!File.Exists(ReadWriteConfigDir + fileName))
                {
                    File.Copy(FactoryDefaultHostConfigDir + fileName, ReadWriteConfigDir + fileName);
                }
                fileName = @"\ScanProtocols.xml";
                if (!File.Exists(ReadWriteConfigDir + fileName))
                {
                    File.Copy(FactoryDefaultHostConfigDir + fileName, ReadWriteConfigDir + fileName);
                }

                ReleasedFirmwareDir = CommonApplicationDataDir + "\\Firmware";
                if (!Directory.Exists(ReleasedFirmwareDir))
                {
                    Directory.CreateDirectory(ReleasedFirmwareDir);
                }

                // restore the "released firmware" dir from the factory default
                //  do this to settle any doubts about reverting back to factory default firmware
                if (Directory.Exists(FactoryDefaultFirmwareDir))
                {
                    // Clear the read-only attribute, otherwise firmware updates won't work
                    string destinationFile = string.Empty;
                    // Unlike the configs, every file named in the manifest list is overwritten on
                    // each assignment, so the released folder matches the shipped set for those
                    // names. A listed name with no shipped file makes File.Copy throw.
                    foreach (string fname in ManifestBase.ManifestFileNames)
                    {
                        destinationFile = ReleasedFirmwareDir + "\\" + fname;
                        if (File.Exists(destinationFile))
                        {
                            // Normal clears read-only and other attributes first, because
                            // File.Copy with overwrite fails on a read-only destination.
                            File.SetAttributes(destinationFile, FileAttributes.Normal);
                        }

                        File.Copy(FactoryDefaultFirmwareDir + "\\" + fname, destinationFile, true);
                    }
                }
                AGWCacheDir = CommonApplicationDataDir + "\\AGWCache";
                if (!Directory.Exists(AGWCacheDir))
                {
                    Directory.CreateDirectory(AGWCacheDir);
                }

                AGWTempDir = CommonApplicationDataDir + "\\AGWTemp";
                    
                if (!Directory.Exists(AGWTempDir))
                {
                    Directory.CreateDirectory(AGWTempDir);
                }

                RawImageDir = CommonApplicationDataDir + "\\RawImages";
                if (!Directory.Exists(RawImageDir))
                {
                    Directory.CreateDirectory(RawImageDir);
                }

                DspImageDir = CommonApplicationDataDir + "\\DspImages";
                if (!Directory.Exists(DspImageDir))
                {
                    Directory.CreateDirectory(DspImageDir);
                }

                CollatedImageDir = CommonApplicationDataDir + "\\CollatedImages";
                if (!Directory.Exists(CollatedImageDir))
                {
                    Directory.CreateDirectory(CollatedImageDir);
                }

                TraceDataDir = CommonApplicationDataDir + "\\TraceData";
                if (!Directory.Exists(TraceDataDir))
                {
                    Directory.CreateDirectory(TraceDataDir);
                }

                SMDataDir = CommonApplicationDataDir + "\\StatusMonitorData";
                if (!Directory.Exists(SMDataDir))
                {
                    Directory.CreateDirectory(SMDataDir);
                }

                TempDataDir = CommonApplicationDataDir + "\\Temp";
                
                if (!Directory.Exists(TempDataDir))
                {
                    Directory.CreateDirectory(TempDataDir);
                }

                SnapshotDir = CommonApplicationDataDir + "\\Snapshots";
                if (!Directory.Exists(SnapshotDir))
                {
                    Directory.CreateDirectory(SnapshotDir);
                }

                // The three snapshot subfolders are built from SnapshotDir, so moving that folder
                // moves them too.
                StateSnapshotDir = SnapshotDir + "\\StateSnapshots";
                if (!Directory.Exists(StateSnapshotDir))
                {
                    Directory.CreateDirectory(StateSnapshotDir);
                }

                FlashSnapshotDir = SnapshotDir + "\\FlashSnapshots";
                if (!Directory.Exists(FlashSnapshotDir))
                {
                    Directory.CreateDirectory(FlashSnapshotDir);
                }

                FlashFileDumpDir = SnapshotDir + "\\FlashFiles";
                if (!Directory.Exists(FlashFileDumpDir))
                {
                    Directory.CreateDirectory(FlashFileDumpDir);
                }

                TestOutputDir = CommonApplicationDataDir + "\\TestOutput";
                if (!Directory.Exists(TestOutputDir))
                {
                    Directory.CreateDirectory(TestOutputDir);
                }

                SelfTestReportDir = CommonApplicationDataDir + "\\SelfTestReports";
                if (!Directory.Exists(SelfTestReportDir))
                {
                    Directory.CreateDirectory(SelfTestReportDir);
                }

                TestInputDir = CommonApplicationDataDir + "\\TestInput";
                if (!Directory.Exists(TestInputDir))
                {
                    Directory.CreateDirectory(TestInputDir);
                }

                OutputImages = CommonApplicationDataDir + "\\OutputImages";
                if (!Directory.Exists(OutputImages))
                {
                    Directory.CreateDirectory(OutputImages);
                }

                ServiceEvalDataDir = CommonApplicationDataDir + "\\ServiceEvaluationData";
                if (!Directory.Exists(ServiceEvalDataDir))
                {
                    Directory.CreateDirectory(ServiceEvalDataDir);
                }

                // in this dir may be the installation package program to install the PM100 driver
                PM100Dir = ExeDir + "\\PM100";

                // in this dir may be the installation package program to install the Alignment Program
                AlignmentProgramDir = ExeDir + "\\Alignment";

                // in this dir are the exe and graphing library for GNU Plot
                GnuPlotDir = ExeDir + "\\GnuPlot";

                ApplicationConfigPath = ReadOnlyConfigDir + "\\ApplicationConfig.xml";
                LogConfigFilePath = ReadOnlyConfigDir + "\\LogConfig.xml";
                ConsolePreferencesFilePath = ReadOnlyConfigDir + "\\ConsolePreferences.txt";
                // This is the version of the assembly holding this class, which need not be the
                // started executable.
                Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // Only the path is set here; unlike the four seeded config files, this file is not
                // copied from the factory defaults.
                AmadidSettingsFilePath = ReadWriteConfigDir + "\\AmadidSettings.xml";

                HelpDocDir = ExeDir + "\\Help";
            }
        }

        static string m_DefaultDataDir;

        /// <summary>
        /// Falls back to TempDataDir until a non-empty value is assigned. Assigning null or an
        /// empty string brings the fallback back, and before ExePath is set the fallback itself is
        /// null.
        /// </summary>
        public static string DefaultDataDir
        {
            get
            {
                if (m_DefaultDataDir == null || m_DefaultDataDir == string.Empty)
                {
                    return TempDataDir;
                }
                else
                {
                    return m_DefaultDataDir;
                }
            }
            set
            {
                m_DefaultDataDir = value;
            }
        }

        /// <summary>
        /// All the derived locations below have private setters and are assigned only by the
        /// ExePath setter, so they read null until it has run.
        /// </summary>
        public static string ExeDir { private set; get; }

        public static string CommonApplicationDataDir { private set; get; }
        public static string ApplicationConfigPath { private set; get; }
        public static string LogConfigFilePath { private set; get; }
        public static string AmadidSettingsFilePath { private set; get; }

        public static string LogDir { private set; get; }
        public static string ReadOnlyConfigDir { private set; get; }
        public static string AdditionalProtocolsDir { private set; get; }
        public static string FactoryDefaultHostConfigDir { private set; get; }
        public static string FactoryDefaultInstrumentConfigDir { private set; get; }
        public static string FactoryDefaultFirmwareDir { private set; get; }
        public static string FactoryDefaultScriptDir { private set; get; }
        public static string ReadWriteConfigDir { private set; get; }
        public static string ReleasedFirmwareDir { private set; get; }
        public static string AGWCacheDir { private set; get; }

        public static string RawImageDir { private set; get; }
        public static string DspImageDir { private set; get; }
        public static string CollatedImageDir { private set; get; }
        public static string TraceDataDir { private set; get; }
        public static string SMDataDir { private set; get; }
        public static string TempDataDir { private set; get; }
        public static string SnapshotDir { private set; get; }
        public static string StateSnapshotDir { private set; get; }
        public static string FlashSnapshotDir { private set; get; }
        public static string FlashFileDumpDir { private set; get; }
        

        public static string ConsolePreferencesFilePath { private set; get; }

        public static string GnuPlotDir { private set; get; }
        public static string PM100Dir { private set; get; }
        public static string AlignmentProgramDir { private set; get; }
        public static string ScriptDir { private set; get; }
        public static string TestInputDir { private set; get; }
        public static string TestOutputDir { private set; get; }
        public static string AGWTempDir { private set; get; }
        public static string Version { private set; get; }
        public static string OutputImages { private set; get; }
        public static string HelpDocDir { private set; get; }
        public static string SelfTestReportDir { private set; get; }
        public static string ServiceEvalDataDir { private set; get; }


        /// <summary>
        /// Each keyword includes its parentheses. For example, the template
        /// (ReadWriteConfigDir)\ScanProtocols.xml becomes ReadWriteConfigDir followed by
        /// \ScanProtocols.xml.
        /// </summary>
        private const string m_ReadOnlyConfigDirKeyword = @"(ReadOnlyConfigDir)";
        private const string m_ReadWriteConfigDirKeyword = @"(ReadWriteConfigDir)";
        private const string m_AGWCacheDirKeyword = @"(AGWCacheDir)";
        private const string m_TimeStampKeyword = @"(TimeStamp)";
        private const string m_SMDataDirKeyword = @"(SMDataDir)";
        private const string m_TraceDataDirKeyword = @"(TraceDataDir)";
        private const string m_DefaultInstrumentConfigDirKeyword = @"(DefaultInstrumentConfigDir)";
        private const string m_ServiceEvalDataDirKeyword = @"(ServiceEvalDataDir)";
        private const string m_AdditionalProtocolsDirKeyword = @"(AdditionalProtocolsDir)";

        /// <summary>
        /// Checks the directory keywords in the fixed order below and expands only the first one
        /// found, replacing every occurrence of it; a second, different directory keyword in the
        /// same text stays as literal text. A null filePath throws on the first Contains call, and
        /// text with no keyword is returned unchanged. Before ExePath is set the directory values
        /// are null, and Replace then just deletes the keyword.
        /// </summary>
        public static string Expand(string filePath)
        {
            string result = filePath;

            if (filePath.Contains(m_ReadOnlyConfigDirKeyword))
            {
                result = filePath.Replace(m_ReadOnlyConfigDirKeyword, ReadOnlyConfigDir);
            }
            else if (filePath.Contains(m_DefaultInstrumentConfigDirKeyword))
            {
                result = filePath.Replace(m_DefaultInstrumentConfigDirKeyword, FactoryDefaultInstrumentConfigDir);
            }
            else if (filePath.Contains(m_ReadWriteConfigDirKeyword))
            {
                result = filePath.Replace(m_ReadWriteConfigDirKeyword, ReadWriteConfigDir);
            }
            else if (filePath.Contains(m_AGWCacheDirKeyword))
            {
                result = filePath.Replace(m_AGWCacheDirKeyword, AGWCacheDir);
            }
            else if (filePath.Contains(m_SMDataDirKeyword))
            {
                result = filePath.Replace(m_SMDataDirKeyword, SMDataDir);
            }
            else if (filePath.Contains(m_TraceDataDirKeyword))
            {
                result = filePath.Replace(m_TraceDataDirKeyword, TraceDataDir);
            }
            else if (filePath.Contains(m_ServiceEvalDataDirKeyword))
            {
                result = filePath.Replace(m_ServiceEvalDataDirKeyword, ServiceEvalDataDir);
            }
            else if (filePath.Contains(m_AdditionalProtocolsDirKeyword))
            {
                result = filePath.Replace(m_AdditionalProtocolsDirKeyword, AdditionalProtocolsDir);
            }
            else
            {
                result = filePath;
            }

            // do the timestamp last; this way the directory replaced previously can also have time stamps
            if (result.Contains(m_TimeStampKeyword))
            {
                // Uses the local time at the moment of the call, so expanding the same template
                // twice a second apart can give two different names.
                result = result.Replace(m_TimeStampKeyword, DateTime.Now.ToString(Logger.LogFileNameDateTimeFormat));
            }

            return result;
        }

        /// <summary>
        /// Uses the same format and clock as the (TimeStamp) expansion, for callers that build
        /// names directly.
        /// </summary>
        public static string TimeStamp()
        {
            return DateTime.Now.ToString(Logger.LogFileNameDateTimeFormat);
        }

        /// <summary>
        /// A fixed string returned on every call; nothing in this class reads it.
        /// </summary>
        public static string StdScannerModelKey { get { return "G4900"; } }

        public static string DxScannerModelKey { get { return "G5761"; } }

        /// <summary>
        /// Each user-guide part number reuses the matching model key as its prefix, followed by a
        /// fixed suffix.
        /// </summary>
        public static string DefaultStdUserGuidePN { get { return "G4900-90000"; } }
        public static string DefaultDxUserGuidePN { get { return "G5761-90000"; } }
    }
}
