/*
 * Manages the instrument's read-write configuration files, which live on the scanner and are
 * reached through FTP paths whose (Server) token is replaced with the scanner's address.
 * LoadReadWriteDefaultConfig loads the default sub-files and records their paths.
 * UpdateReadWriteConfig then uses those paths to fetch each file's scanner copy, copy its values
 * in, re-key the file to the scanner path and save everything. The serial number, read after an
 * update or from Identity.xml when needed, goes into backup names of the form
 * <name>_<SN>_<timestamp>, and RestoreReadWriteConfigFile uses the part before the first
 * underscore to pick the target file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml.Linq;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class InstrumentConfigClass : Config
    {
        /// <summary>
        /// The main default file whose SubConfigFiles list drives the load.
        /// DumpReadWriteConfigFileLocally treats null here as nothing loaded.
        /// </summary>
        private ConfigFile m_ReadWriteConfigFiles;

        public string CurrentScannerSN { get; set; }

        /// <summary>
        /// Default paths of the loaded sub-files, in load order. Update, dump and restore all
        /// iterate this list, so they act on nothing before LoadReadWriteDefaultConfig has run.
        /// </summary>
        private List<string> m_ReadWriteDefaultFilePath = new List<string>();

        public InstrumentConfigClass()
            : base()
        {
            CurrentScannerSN = string.Empty;
        }

        public void LoadReadWriteDefaultConfig(string defaultFilePath, FtpUtilsClass FtpUtils)
        {
            if (m_ReadWriteConfigFiles == null)
                m_ReadWriteConfigFiles = new ConfigFile();

            // First, load XML file
            Config config = new Config();
            m_ReadWriteConfigFiles =
                config.LoadConfigFile(Globals.Expand(defaultFilePath), FtpUtils);

            // Second, load the sub-configuration files
            string configFilePath = Path.GetDirectoryName(defaultFilePath);
            foreach (string file in m_ReadWriteConfigFiles.SubConfigFiles)
            {
                string fileName = Globals.Expand(file);
                // Path.GetDirectoryName gives an empty string for a bare file name, and such a
                // file is then placed beside the main file. For example, main file C:\cfg\RW.xml
                // and entry Field.xml give C:\cfg\Field.xml.
                if (Path.GetDirectoryName(fileName) == string.Empty) // default value
                    fileName = String.Format("{0}\\{1}", configFilePath, fileName);

                ConfigFile subConfigFile = LoadConfigFile(fileName, FtpUtils);

                // Insert the sub config files
                m_ConfigFiles.Add(subConfigFile.XMLFilePath, subConfigFile);

                m_ReadWriteDefaultFilePath.Add(subConfigFile.XMLFilePath);
            }
        }

        public void UpdateReadWriteConfig(string readWriteDirPath, FtpUtilsClass FtpUtils)
        {
            // Go over each default config file to check the update
            foreach (string filePath in m_ReadWriteDefaultFilePath)
            {
                // Look for the counter-part read-write settings file from local directory
                ConfigFile readWriteFile = null;
                foreach (string key in m_ConfigFiles.Keys)
                {
                    // Found by file name, ignoring case, because after an earlier update the key
                    // is the scanner path rather than the default path.
                    if (string.Compare(Path.GetFileName(key),
                        Path.GetFileName(filePath), true) == 0)
                    {
                        readWriteFile = m_ConfigFiles[key];
                        break;
                    }
                }

                // For internal error
                if (readWriteFile == null)
                {
                    throw new Exception(string.Format(
                        "Internal error: The instrument read-write config object '{0}' has not been loaded yet.",
                        Path.GetFileNameWithoutExtension(filePath)));
                }

                string fileName = readWriteFile.XMLFilePath;
                // If the last config file name is the same as the default one, need to update it again
                if (fileName == filePath)
                {
                    if (Path.GetDirectoryName(filePath) == string.Empty)
                    {
                        // A bare default name has no folder to replace, so it is prefixed with the
                        // read-write folder instead.
                        fileName = string.Format("{0}\\{1}", readWriteDirPath, filePath);
                    }
                    else
                        fileName = filePath.Replace(Path.GetDirectoryName(filePath), readWriteDirPath);
                    fileName = Globals.Expand(fileName);
                }

                // Second, load the default config file
                Config defaultConfig = new Config();
                // This loads the scanner's copy at the computed path, not the default file.
                defaultConfig.Load(fileName, FtpUtils);

                // Compare the two config set
                bool dirty = false;
                ConfigData currentConfig = readWriteFile.ConfigData;
                foreach (ConfigItem item in currentConfig)
                {
                    // Entries the scanner copy lacks are logged and mark the file dirty, so the
                    // save below writes them out with their local value.
                    if (defaultConfig.ContainsItem(item.ByteCode) == string.Empty)
                    {
                        dirty = true;
                        Logger.Instance.Log(ScannerUtilLibErrors.Flash_Update,
                            item.FQName(), item.ParamValue);
                    }
                    else
                    {
                        ConfigItem defaultItem = defaultConfig.GetItem(item.ByteCode);
                        // For entries present on the scanner the scanner's value wins, and it is
                        // copied over the loaded default.
                        if (defaultItem.ParamValue != item.ParamValue)
                            currentConfig.SetString(item.ByteCode, defaultItem.ParamValue);
                    }
                }

                // IsModified ends equal to dirty alone, whatever SetString did to it. Save reads
                // this flag to decide whether the Field file is backed up first.
                currentConfig.IsModified = dirty;

                // Re-keys the entry under the scanner path, so Save writes it there and the lookup
                // by name still finds it on the next call.
                if (readWriteFile.XMLFilePath != defaultConfig.MainConfigFile.XMLFilePath)
                {
                    m_ConfigFiles.Remove(readWriteFile.XMLFilePath);
                    readWriteFile.XMLFilePath = defaultConfig.MainConfigFile.XMLFilePath;
                    m_ConfigFiles.Add(readWriteFile.XMLFilePath, readWriteFile);
                }
            }

            // Save all the updated files in read-write folder
            Save(FtpUtils);

            // Read after the save so it reflects the merged values. Once it is set,
            // DumpReadWriteConfigFiles skips its Identity.xml lookup.
            CurrentScannerSN = GetString((int)FlashReadWriteEntry.iSCANNER_INSTRUMENT_NUMBER);
        }

        public override void Save(FtpUtilsClass FtpUtils)
        {
            Logger.Instance.Log(ScannerUtilLibErrors.Flash_Save);

            // Backup Field_*.xml firstly only if it is modified
            foreach (string key in m_ConfigFiles.Keys)
            {
                // Only a file whose base name is Field, in any case, is backed up, and only when
                // it is modified. The backup is fetched from the file's current location before
                // the save below overwrites it.
                if (string.Compare(Path.GetFileNameWithoutExtension(key),
                        "Field", true) == 0)
                {
                    if (m_ConfigFiles[key].ConfigData.IsModified)
                        DumpReadWriteConfigFile(key, Globals.FlashFileDumpDir, FtpUtils);
                }

                // Every file is saved, whether it was modified or not.
                m_ConfigFiles[key].Save(FtpUtils);
            }
        }

        public string GetReadWriteDefaultConfigFilePath(string fileName)
        {
            foreach (string filePath in m_ReadWriteDefaultFilePath)
            {
                // Compares base names without extension or case. The first match wins, and an
                // empty string means no match.
                if (string.Compare(Path.GetFileNameWithoutExtension(fileName),
                    Path.GetFileNameWithoutExtension(filePath), true) == 0)
                {
                    return filePath;
                }
            }

            return string.Empty;
        }

        public void DumpReadWriteConfigFiles(string readWriteDirPath, string dumpFolderPath, FtpUtilsClass FtpUtils)
        {
            string sourceFilePath;

            // Tracks the file in progress so the wrapped error can name it.
            string currentFile = string.Empty;
            try
            {
                // First, get the Identity config file from scanner
                if (string.IsNullOrEmpty(CurrentScannerSN))
                {
                    // Only runs when no serial number is known yet. An empty instrument number
                    // becomes NA so dump names keep all three parts.
                    currentFile = "Identity.xml";
                    Config config = new Config();
                    config.Load(readWriteDirPath + "\\" + currentFile, FtpUtils);
                    CurrentScannerSN = config.GetString((int)FlashReadWriteEntry.iSCANNER_INSTRUMENT_NUMBER);
                    if (CurrentScannerSN == string.Empty)
                        CurrentScannerSN = "NA";
                }

                // Second, dump all the read-write files
                foreach (string defaultFilePath in m_ReadWriteDefaultFilePath)
                {
                    currentFile = Path.GetFileName(defaultFilePath);

                    // The default file's folder is swapped for readWriteDirPath to address the
                    // scanner copy, as in UpdateReadWriteConfig.
                    sourceFilePath = defaultFilePath.Replace(
                        Path.GetDirectoryName(defaultFilePath),
                        readWriteDirPath);

                    DumpReadWriteConfigFile(sourceFilePath, dumpFolderPath, FtpUtils);
                }
            }
            catch (Exception ex)
            {
                throw new ScannerException(ScannerUtilLibErrors.Config_Dump_Snapshot, ex, currentFile);
            }
        }

        public void RestoreReadWriteConfigFile(string readWriteDirPath, string restoreFilePath, FtpUtilsClass FtpUtils)
        {
            string fileName = Path.GetFileNameWithoutExtension(restoreFilePath);
            // Backup names follow <name>_<SN>_<timestamp>, so the part before the first underscore
            // picks the target. For example, Field_NA_<timestamp>.xml selects Field.
            fileName = fileName.Split(new char[] { '_' })[0];
            foreach (string defaultCfg in m_ReadWriteDefaultFilePath)
            {
                string defaultCfgName = Path.GetFileNameWithoutExtension(defaultCfg);
                // find the right one
                if (string.Compare(fileName, defaultCfgName, true) == 0)
                {
                    Config config = new Config();
                    // The backup is loaded before anything is sent, so if that load throws, the
                    // scanner file is left as it was.
                    config.Load(restoreFilePath, FtpUtils);

                    string currentPath = defaultCfg.Replace(Path.GetDirectoryName(defaultCfg), readWriteDirPath);
                    // Only scanner paths beginning with ftp are accepted.
                    if (!currentPath.StartsWith("ftp"))
                    {
                        throw new Exception(string.Format(
                            "Internal error: The instrument read-write config file path '{0}' is invalid.",
                            Path.GetFileNameWithoutExtension(defaultCfg)));
                    }

                    // The (Server) token in the configured path is replaced with the current
                    // scanner address.
                    string localFilePath = currentPath.Replace("(Server)", FtpUtils.ipAddress);

                    Logger.Instance.Log(ScannerUtilLibErrors.Config_Restore_FROM_BACKUP_IN_SCANNER, localFilePath);
                    FtpUtils.StoreFileFTP(localFilePath, restoreFilePath, true);
                    
                    // Stops at the first matching file. Leaving the loop means the name matched
                    // none of the files, and an exception is thrown.
                    return;
                }
            }

            throw new Exception(string.Format("{0} is not a valid instrument read-write config file.", restoreFilePath));
        }

        public string DumpReadWriteConfigFileLocally(string fileName, string dumpFolderPath)
        {
            // Returns an empty string before LoadReadWriteDefaultConfig has run.
            if (m_ReadWriteConfigFiles == null) return string.Empty;

            string dumpFile = string.Empty;

            foreach (string readWriteFile in m_ConfigFiles.Keys)
            {
                if (string.Compare(Path.GetFileNameWithoutExtension(readWriteFile),
                    fileName, true) == 0)
                {
                    // Every loaded file with this base name is written out. When there are several
                    // matches the returned path is the last one, and an empty result means none
                    // matched.
                    dumpFile = dumpFolderPath + "\\" + fileName + "_" + Globals.TimeStamp() + ".xml";
                    m_ConfigFiles[readWriteFile].SaveXML(dumpFile);
                }
            }

            return dumpFile;
        }

        protected void DumpReadWriteConfigFile(string sourceFilePath, string dumpFolderPath, FtpUtilsClass FtpUtils)
        {
            // Backup the original configuration file, renaming it as <name>_<SN>_<TimeStamp>.xml
            string name = Path.GetFileNameWithoutExtension(sourceFilePath);
            string dumpFilePath = string.Format("{0}\\{1}_{2}_{3}{4}",
                dumpFolderPath, name, CurrentScannerSN, Globals.TimeStamp(), Path.GetExtension(sourceFilePath));

            // Refuses non-FTP sources, so the Field backup in Save needs the file already re-keyed
            // to its scanner path.
            if (!sourceFilePath.StartsWith("ftp"))
            {
                throw new Exception(string.Format(
                    "Internal error: The instrument read-write config file path '{0}' is invalid.",
                    Path.GetFileNameWithoutExtension(sourceFilePath)));
            }

            string localFilePath = sourceFilePath.Replace("(Server)", FtpUtils.ipAddress);

            Logger.Instance.Log(ScannerUtilLibErrors.Config_Get_Flash_From_Scanner, localFilePath);
            // Downloads the scanner file to the timestamped dump path.
            FtpUtils.RetrieveBinaryFTP(localFilePath, dumpFilePath);
        }
    }
}
