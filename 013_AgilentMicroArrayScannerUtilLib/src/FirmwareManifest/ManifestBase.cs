/*
 * Holds the file-name constants and directory state shared by the manifest tools, and gathers
 * hashes, write times and sizes of firmware files into a ManifestData. Every path property joins
 * ManifestDir or StartDir with a fixed name. Subclasses therefore set ManifestDir first, then call
 * GetFirmwareData or GetReleasedFirmwareData. StartDir comes from the first argument or a relative
 * default.
 */
using System;
using System.IO;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using System.Diagnostics;
using System.Reflection;

namespace Agilent.MicroArrayScanner.UtilLib.FirmwareManifest
{
    public abstract class ManifestBase
    {
        public static string ScanServerFileDir { get { return "/ScanServer"; } }
        public static string ScanServerFileName { get { return "ScanServer"; } }
        public static string DspFileName { get { return "DspProgram.ldr"; } }
        public static string FpgaFileName { get { return "FpgaProgram.bit"; } }
        public static string UtilLibFileName { get { return "UtilLib.dll"; } }
        public static string ManifestFileName { get { return "VersionManifest.csv"; } }
        public static string ManifestErrorFileName { get { return "VersionManifestErr.txt"; } }
        
        public static string[] ManifestFileNames = new string[] { ScanServerFileName, DspFileName, FpgaFileName, ManifestFileName };

        public string StartDir { get; protected set; }
        public string ManifestDir { get; protected set; }
        /// <summary>
        /// StartDir must end with a separator; for example, the default ..\Host\ gives
        /// ..\Host\Debug\Firmware\.
        /// </summary>
        public string FirmwareDebugDir { get { return StartDir + "Debug\\Firmware\\"; } }
        public string FirmwareReleaseDir { get { return StartDir + "Release\\Firmware\\"; } }

        /// <summary>
        /// No separator is inserted, so ManifestDir must end with one; each path is rebuilt from
        /// the current ManifestDir on every read.
        /// </summary>
        public string ManifestFilePath { get { return ManifestDir + ManifestFileName; } }
        public string ManifestErrorFilePath { get { return ManifestDir + ManifestErrorFileName; } }
        public string ScanServerFilePath { get { return ManifestDir + ScanServerFileName; } }
        public string FpgaFilePath { get { return ManifestDir + FpgaFileName; } }
        public string DspFilePath { get { return ManifestDir + DspFileName; } }

        /// <summary>
        /// Set to the bare file name, so it resolves against the process's current directory, not
        /// ManifestDir.
        /// </summary>
        public string UtilLibFilePath { get; protected set; }

        public abstract bool Run();

        public ManifestBase()
        {
            SetupFilePaths(null);
        }
        public void Init(string[] args)
        {
            SetupFilePaths(args);
        }
        
        /// <summary>
        /// The base constructor passes null, so StartDir starts at the default until Init replaces
        /// it.
        /// </summary>
        private void SetupFilePaths(string[] args)
        {
            StartDir = ParseArgs(args);
            UtilLibFilePath =  UtilLibFileName;
        }

        /// <summary>
        /// Only the first argument is used; a null or empty array falls back to a relative Host
        /// folder.
        /// </summary>
        protected string ParseArgs(string[] args)
        {
            string rootDir;
            if ((args != null) && (args.Length >= 1))
            {
                rootDir = args[0];
            }
            else 
            {
                rootDir = @"..\Host\";
            }
            return rootDir;
        }

        /// <summary>
        /// Used when writing a manifest. It also covers UtilLib and the lexicon versions and
        /// hashes, but not the manifest file's own hash. The UtilLib assembly is loaded for
        /// reflection only, to read its version.
        /// </summary>
        public void GetReleasedFirmwareData(ManifestData md)
        {
            md.scanServerCrc = Crypt.MD5FileStreamHash(ScanServerFilePath);
            md.fpgaCrc = Crypt.MD5FileStreamHash(FpgaFilePath);
            md.dspCrc = Crypt.MD5FileStreamHash(DspFilePath);
            md.utilLibCrc = Crypt.MD5FileStreamHash(UtilLibFilePath);

            md.scanServerTime = File.GetLastWriteTime(ScanServerFilePath);
            md.fpgaTime = File.GetLastWriteTime(FpgaFilePath);
            md.dspTime = File.GetLastWriteTime(DspFilePath);
            md.utilLibTime = File.GetLastWriteTime(UtilLibFilePath);

            md.scanServerInfo = new FileInfo(ScanServerFilePath);
            md.fpgaInfo = new FileInfo(FpgaFilePath);
            md.dspInfo = new FileInfo(DspFilePath);
            md.utilLibInfo = new FileInfo(UtilLibFilePath);

            md.utilAssem = Assembly.ReflectionOnlyLoadFrom(UtilLibFilePath);
            md.utilAssemName = md.utilAssem.GetName();
            md.utilWinVer = md.utilAssemName.Version;

            ScannerLexicon lexicon = ScannerLexicon.Instance;
            md.LexDspVer = lexicon.DSPLexiconVersion();
            md.LexFpgaVer = lexicon.FPGALexiconVersion();
            md.lexDspCrc = lexicon.DSPLexiconHash();
            md.lexFpgaCrc = lexicon.FPGALexiconHash();
        }

        /// <summary>
        /// Used when comparing. It adds the manifest file's own hash, which CompareFirmwareVersions
        /// checks first, and skips UtilLib and the lexicon.
        /// </summary>
        public void GetFirmwareData(ManifestData md)
        {
            md.manifestFileCrc = Crypt.MD5FileStreamHash(ManifestFilePath);
            md.scanServerCrc = Crypt.MD5FileStreamHash(ScanServerFilePath);
            md.fpgaCrc = Crypt.MD5FileStreamHash(FpgaFilePath);
            md.dspCrc = Crypt.MD5FileStreamHash(DspFilePath);

            md.scanServerTime = File.GetLastWriteTime(ScanServerFilePath);
            md.fpgaTime = File.GetLastWriteTime(FpgaFilePath);
            md.dspTime = File.GetLastWriteTime(DspFilePath);

            md.scanServerInfo = new FileInfo(ScanServerFilePath);
            md.fpgaInfo = new FileInfo(FpgaFilePath);
            md.dspInfo = new FileInfo(DspFilePath);
        }

        /// <summary>
        /// Cuts the current directory after the last occurrence of Host: C:\A\Host\bin finds index
        /// 5 and gives C:\A\Host\. With no match it returns an empty string, which leaves later
        /// paths relative to the current directory.
        /// </summary>
        public string FindRoot()
        {
            string r = "Host";
            string root = System.Environment.CurrentDirectory;
            int i = root.LastIndexOf(r);
            if (i >= 0 )
            {
                root = root.Substring(0, i + r.Length) + "\\";
            }
            else
            {
                root = string.Empty;
            }
            return root;
        }
    }
}
