/*
 * Writes and reads VersionManifest.csv, a comma-separated record of a firmware package's
 * components. Run points ManifestDir first at the Debug firmware folder under StartDir, then at
 * the Release one. Where the ScanServer, FPGA and DSP files all exist, it gathers their data,
 * turns it into rows with PackManifestFileData and writes them with CreateManifest.
 * ReadManifestFileData parses a manifest back into rows, matching each line by its leading name.
 * Both header and rows follow InfoColType column order.
 */
using System;
using System.Windows;
using System.IO;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;


namespace Agilent.MicroArrayScanner.UtilLib.FirmwareManifest
{
    public class VersionInfo : ManifestBase
    {
        /// <summary>
        /// Shared by writer and reader; a field that contains a comma adds a column, and the reader
        /// then skips that row.
        /// </summary>
        private static char m_Delimiter = ',';

        #region enumeration
        /// <summary>
        /// Member values 0 to 4 double as column indexes in both PackItemDataLine and
        /// ReadManifestDataLine, so adding or reordering members changes the file layout.
        /// </summary>
        protected enum InfoColType
        {
            Name,
            Version,
            Time,
            Size,
            Hash
        }

        #endregion

        /// <summary>
        /// These names are the prefixes ReadManifestFileData matches in a fixed order, so no name
        /// may begin with a name checked before it.
        /// </summary>
        public static string ScanServerName { get { return "ScanServer"; } }
        public static string DspName { get { return "DspProgram"; } }
        public static string FpgaName { get { return "FpgaProgram"; } }
        public static string UtilLibName { get { return "UtilLib"; } }
        public static string FpgaLexName { get { return "FpgaLexcion"; } }
        public static string DspLexName { get { return "DspLexcion"; } }

        public VersionInfo() :
            base()
        {
        }

        /// <summary>
        /// With no arguments, the root becomes the Host folder found by FindRoot instead of
        /// ParseArgs' relative default.
        /// </summary>
        public VersionInfo(string[] args) :
            base()
        {
            string[] defaultArg = new string[] { FindRoot() };
            if ((args == null) || (args.Length == 0))
            {
                Init(defaultArg);
            }
            else
            {
                Init(args);
            }
        }

        /// <summary>
        /// Always returns true. A folder missing any of the three firmware files is skipped without
        /// notice, and write errors go to the error file from CreateManifest.
        /// </summary>
        public override bool Run()
        {
            ManifestDir = FirmwareDebugDir;
            if (File.Exists(ScanServerFilePath) && File.Exists(FpgaFilePath) && File.Exists(DspFilePath))
            {
                ManifestData mD = new ManifestData();
                GetReleasedFirmwareData(mD);
                ManifestFileDataClass fd = PackManifestFileData(mD);
                CreateManifest(fd);
            }
            ManifestDir = FirmwareReleaseDir;
            if (File.Exists(ScanServerFilePath) && File.Exists(FpgaFilePath) && File.Exists(DspFilePath))
            {
                ManifestData mD = new ManifestData();
                GetReleasedFirmwareData(mD);
                ManifestFileDataClass fd = PackManifestFileData(mD);
                CreateManifest(fd);
            }
            return true;
        }

        /// <summary>
        /// Any exception, from creating the directory to writing rows, is caught and its message
        /// written to VersionManifestErr.txt in ManifestDir. If that write fails too, its exception
        /// escapes.
        /// </summary>
        public void CreateManifest(ManifestFileDataClass fileData)
        {
            try
            {
                if (!Directory.Exists(ManifestDir))
                {
                    Directory.CreateDirectory(ManifestDir);
                }

                //
                // Open file so able to write to them
                //
                if (File.Exists(ManifestFilePath))
                {
                    File.SetAttributes(ManifestFilePath, FileAttributes.Normal);
                }
                if (File.Exists(ManifestErrorFilePath))
                {
                    File.SetAttributes(ManifestErrorFilePath, FileAttributes.Normal);
                }
                if (File.Exists(ScanServerFilePath))
                {
                    File.SetAttributes(ScanServerFilePath, FileAttributes.Normal);
                }
                if (File.Exists(DspFilePath))
                {
                    File.SetAttributes(DspFilePath, FileAttributes.Normal);
                }
                if (File.Exists(FpgaFilePath))
                {
                    File.SetAttributes(FpgaFilePath, FileAttributes.Normal);
                }

                // Overwrites any existing manifest. It writes the header first, then the
                // ScanServer, Dsp, Fpga, DspLex, FpgaLex and UtilLib rows, each ending in CRLF.
                using (StreamWriter sw = new StreamWriter(ManifestFilePath))
                {
                    string dataLine;
                    // Column names
                    dataLine = PackItemDataLine(null);
                    sw.Write(dataLine);

                    dataLine = PackItemDataLine(fileData.ScanServer);
                    sw.Write(dataLine);

                    dataLine = PackItemDataLine(fileData.Dsp);
                    sw.Write(dataLine);

                    dataLine = PackItemDataLine(fileData.Fpga);
                    sw.Write(dataLine);

                    dataLine = PackItemDataLine(fileData.DspLex);
                    sw.Write(dataLine);

                    dataLine = PackItemDataLine(fileData.FpgaLex);
                    sw.Write(dataLine);

                    dataLine = PackItemDataLine(fileData.UtilLib);
                    sw.Write(dataLine);

                    sw.Close();
                }
            }
            catch (Exception e)
            {
                using (StreamWriter sw = new StreamWriter(ManifestErrorFilePath))
                {
                    string dataLine = string.Format("The FirmwareManifest experienced the following error : {0}", e.Message);
                    sw.Write(dataLine);

                    sw.Close();
                }
            }
        }
       
        /// <summary>
        /// A null item yields the header from the enum member names, Name,Version,Time,Size,Hash.
        /// Otherwise each column takes the matching property, and Hash falls under the default
        /// branch.
        /// </summary>
        private string PackItemDataLine(ManifestItemDataClass itemData)
        {
            string[] Cols = new string[Enum.GetValues(typeof(InfoColType)).Length];
            foreach (int i in Enum.GetValues(typeof(InfoColType)))
            {
                string colString = "NA";
                if (itemData == null)
                {
                    InfoColType column = (InfoColType)i;
                    colString = column.ToString();
                }
                else
                {
                    InfoColType column = (InfoColType)i;
                    switch (column)
                    {
                        case (InfoColType.Name):
                            colString = itemData.Name;
                            break;
                        case (InfoColType.Version):
                            colString = itemData.Version;
                            break;
                        case (InfoColType.Time):
                            colString = itemData.TimeString;
                            break;
                        case (InfoColType.Size):
                            colString = itemData.SizeString;
                            break;

                        default:
                            colString = itemData.Hash;
                            break;
                    }
                }

                Cols[i] = colString;
            }
            // Joins the five columns with the delimiter and ends the line with CRLF, as in
            // ScanServer,NA,<time>,<size>,<hash>.
            return string.Join(string.Format("{0}", m_Delimiter), Cols) + "\r\n";
        }

        /// <summary>
        /// Only UtilLib gets a real version, taken from its assembly version. The lexicon rows
        /// carry just their hashes, with "NA" for version, size and time. Times use
        /// DateTime.ToString, so reading must use the same culture.
        /// </summary>
        private ManifestFileDataClass PackManifestFileData(ManifestData md)
        {
            ManifestFileDataClass fd = new ManifestFileDataClass();

            fd.ScanServer.Name = ScanServerName;
            fd.ScanServer.Version = "NA";
            fd.ScanServer.SizeString = md.scanServerInfo.Length.ToString();
            fd.ScanServer.TimeString = md.scanServerTime.ToString();
            fd.ScanServer.Hash = md.scanServerCrc;

            fd.Dsp.Name = DspName;
            fd.Dsp.Version = "NA";
            fd.Dsp.SizeString = md.dspInfo.Length.ToString();
            fd.Dsp.TimeString =  md.dspTime.ToString();
            fd.Dsp.Hash = md.dspCrc;

            fd.Fpga.Name = FpgaName;
            fd.Fpga.Version = "NA";
            fd.Fpga.SizeString = md.fpgaInfo.Length.ToString();
            fd.Fpga.TimeString = md.fpgaTime.ToString();
            fd.Fpga.Hash = md.fpgaCrc;

            fd.UtilLib.Name = UtilLibName;
            fd.UtilLib.Version = md.utilWinVer.ToString();
            fd.UtilLib.SizeString = md.utilLibInfo.Length.ToString();
            fd.UtilLib.TimeString = md.utilLibTime.ToString();
            fd.UtilLib.Hash = md.utilLibCrc;

            fd.DspLex.Name = DspLexName;
            fd.DspLex.Version = "NA";
            fd.DspLex.SizeString = "NA";
            fd.DspLex.TimeString = "NA";
            fd.DspLex.Hash = md.lexDspCrc;

            fd.FpgaLex.Name = FpgaLexName;
            fd.FpgaLex.Version = "NA";
            fd.FpgaLex.SizeString = "NA";
            fd.FpgaLex.TimeString = "NA";
            fd.FpgaLex.Hash = md.lexFpgaCrc;

            return fd;
        }

        /// <summary>
        /// Creates firmwareDir when absent and resets attributes on the given output and error
        /// files, and on firmware paths built by prefixing firmwareDir to each file path property.
        /// </summary>
        private void FirmwareManageAttributes(string firmwareDir,
                                              string scanner, 
                                              string dsp, 
                                              string fpga,
                                              string outFile,
                                              string errFile)
        {
            if (!Directory.Exists(firmwareDir))
            {
                Directory.CreateDirectory(firmwareDir);
            }

            //
            // Open file so able to write to them
            //
            if (File.Exists(outFile))
            {
                File.SetAttributes(outFile, FileAttributes.Normal);
            }
            if (File.Exists(errFile))
            {
                File.SetAttributes(errFile, FileAttributes.Normal);
            }
            if (File.Exists(firmwareDir + ScanServerFilePath))
            {
                File.SetAttributes(firmwareDir + ScanServerFilePath, FileAttributes.Normal);
            }
            if (File.Exists(firmwareDir + DspFilePath))
            {
                File.SetAttributes(firmwareDir + DspFilePath, FileAttributes.Normal);
            }
            if (File.Exists(firmwareDir + FpgaFilePath))
            {
                File.SetAttributes(firmwareDir + FpgaFilePath, FileAttributes.Normal);
            }
        }

        /// <summary>
        /// A row that doesn't split into exactly five non-empty fields is ignored, so the item
        /// keeps its earlier values. Because of RemoveEmptyEntries, an empty field shortens the row
        /// and causes that skip. DspLexcion,NA,NA,NA,abc splits into five fields and sets Hash to
        /// abc.
        /// </summary>
        static void ReadManifestDataLine(string dataLine, ManifestItemDataClass itemData)
        {
            char[] delimiterChars = { m_Delimiter };
            string[] words = dataLine.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length != Enum.GetValues(typeof(InfoColType)).Length)
            {
                return;
            }
            foreach (int i in Enum.GetValues(typeof(InfoColType)))
            {
                switch ((InfoColType)i)
                {
                    case (InfoColType.Name):
                        itemData.Name = words[i];
                        break;
                    case (InfoColType.Version):
                        itemData.Version = words[i];
                        break;
                    case (InfoColType.Time):
                        itemData.TimeString = words[i];
                        break;
                    case (InfoColType.Size):
                        itemData.SizeString = words[i];
                        break;

                    default:
                        itemData.Hash = words[i];
                        break;
                }
            }
        }

        /// <summary>
        /// The StreamReader throws when the file is absent. Lines are trimmed and matched by prefix
        /// in a fixed order. The header and unknown lines match nothing, a repeated row name
        /// overwrites the earlier values, and rows never seen keep "NA".
        /// </summary>
        public static ManifestFileDataClass ReadManifestFileData(string filePath)
        {
            ManifestFileDataClass md = new ManifestFileDataClass();
            using (StreamReader sr = new StreamReader(filePath))
            {
                // Peek returns -1 at the end of the stream, so every line is read.
                while (sr.Peek() != -1)
                {
                    string dataLine = sr.ReadLine().Trim();
                    if (dataLine.StartsWith(ScanServerName))
                    {
                        ReadManifestDataLine(dataLine, md.ScanServer);
                    }
                    else if (dataLine.StartsWith(DspName))
                    {
                        ReadManifestDataLine(dataLine, md.Dsp);
                    }
                    else if (dataLine.StartsWith(FpgaName))
                    {
                        ReadManifestDataLine(dataLine, md.Fpga);
                    }
                    else if (dataLine.StartsWith(UtilLibName))
                    {
                        ReadManifestDataLine(dataLine, md.UtilLib);
                    }
                    else if (dataLine.StartsWith(DspLexName))
                    {
                        ReadManifestDataLine(dataLine, md.DspLex);
                    }
                    else if (dataLine.StartsWith(FpgaLexName))
                    {
                        ReadManifestDataLine(dataLine, md.FpgaLex);
                    }
                }
                sr.Close();
            }
            return md;
        }
    }
}
