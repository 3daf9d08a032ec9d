/*
 * Carries one firmware package's hashes, write times, FileInfo objects, UtilLib assembly details
 * and lexicon data from ManifestBase's gathering methods to the manifest writer and the comparer.
 */
using System;
using System.IO;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using System.Reflection;

namespace Agilent.MicroArrayScanner.UtilLib.FirmwareManifest
{
    public class ManifestData
    {
        public int LexDspVer = 0;
        public int LexFpgaVer = 0;

        public string scanServerCrc;
        public string fpgaCrc;
        public string dspCrc;
        public string utilLibCrc;
        public string lexDspCrc;
        public string lexFpgaCrc;

        public DateTime scanServerTime;
        public DateTime fpgaTime;
        public DateTime dspTime;
        public DateTime utilLibTime;

        public FileInfo scanServerInfo;
        public FileInfo fpgaInfo;
        public FileInfo dspInfo;
        public FileInfo utilLibInfo;

        public Assembly utilAssem;
        public AssemblyName utilAssemName;
        public Version utilWinVer;

        public string manifestFileCrc = string.Empty;

        public ManifestData()
        {
        }

        /// <summary>
        /// True only when all four hashes are equal. CompareTo is called on this instance's
        /// strings, so its three component hashes must be non-null.
        /// </summary>
        public bool CompareFirmware(ManifestData src)
        {
            return ((scanServerCrc.CompareTo(src.scanServerCrc) == 0) &&
                    (dspCrc.CompareTo(src.dspCrc) == 0) &&
                    (fpgaCrc.CompareTo(src.fpgaCrc) == 0) &&
                    (manifestFileCrc.CompareTo(src.manifestFileCrc) == 0));
        }
    }
}
