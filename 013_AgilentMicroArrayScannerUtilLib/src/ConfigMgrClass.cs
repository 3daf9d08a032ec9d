using System;
using System.Linq;
using System.Text;
using System.IO;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.FirmwareManifest;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class ConfigMgrClass
    {
        /// <summary>
        /// Created eagerly when the type initializes, and the constructor is private, so every
        /// caller shares this one object through Instance.
        /// </summary>
        private static ConfigMgrClass m_Instance = new ConfigMgrClass();

        public bool IsFirstConnect { get; private set; }

        public HostConfigClass AppConfig { get; private set; }
        public InstrumentConfigClass InstrumentConfig { get; private set; }
        /// <summary>
        /// Stays null until LoadAppConfig completes. TryFtpService and CheckScannerFWVersion test
        /// for that, while the firmware upload methods read FtpUtils.ipAddress directly and so need
        /// LoadAppConfig to have run.
        /// </summary>
        public FtpUtilsClass FtpUtils { get; private set; }

        // Private constructor 
        private ConfigMgrClass()
        {
            // Both config objects exist from construction, and the shown code never reassigns
            // them, so the Load methods below only fill them.
            AppConfig = new HostConfigClass();
            InstrumentConfig = new InstrumentConfigClass();
        }

        public static ConfigMgrClass Instance
        {
            get { return m_Instance; }
        }

        public void LoadAppConfig(string appConfigFilePath)
        {
            // Only the host file is checked here. A missing path raises Config_File_Not_Exist
            // before anything is read.
            if (!File.Exists(appConfigFilePath))
                throw new ScannerException(ScannerUtilLibErrors.Config_File_Not_Exist, appConfigFilePath);

            // FtpUtils here is whatever the previous call built, which is null on the first call.
            // The new client can only be created from the values this load reads, so the client
            // must be built after the load.
            AppConfig.Load(appConfigFilePath, FtpUtils);

            string ftpServeripKey = AppConfig.GetString((int)HostConfigEnum.iCFG_FTP_SERVER_IP_ADDRESS);
            string ftpUsernameKey = AppConfig.GetString((int)HostConfigEnum.iCFG_FTP_USERNAME);
            // The stored password is decrypted with a fixed key before use. The server address and
            // user name are used as read.
            string ftpPasswordKey = Crypt.Decrypt(AppConfig.GetString((int)HostConfigEnum.iCFG_FTP_PASSWORD), "DScanner");

            // Replaced on every call, so reloading the host settings also swaps the FTP client
            // that all later calls use.
            FtpUtils = new FtpUtilsClass(ftpServeripKey, ftpUsernameKey, ftpPasswordKey);
        }

        public void LoadInstrReadOnlyConfig()
        {
            string instrReadOnlyConfigFile = AppConfig.GetString((int)HostConfigEnum.iCFG_INSTR_READONLY_CONFIG_FILE);
            // The existence check runs on the path after Globals.Expand, and that expanded path is
            // also what InstrumentConfig receives.
            instrReadOnlyConfigFile = Globals.Expand(instrReadOnlyConfigFile);
            if (!File.Exists(instrReadOnlyConfigFile))
                throw new ScannerException(ScannerUtilLibErrors.Config_InstrReadOnly_File_Not_Exist, instrReadOnlyConfigFile);

            InstrumentConfig.Load(instrReadOnlyConfigFile, FtpUtils);
        }

        public void LoadInstrReadWriteDefaultConfig()
        {
            string instrReadWriteDefaultConfigDir = AppConfig.GetString((int)HostConfigEnum.iCFG_INSTR_READWRITE_CONFIG_FILE);
            instrReadWriteDefaultConfigDir = Globals.Expand(instrReadWriteDefaultConfigDir);
            if (!File.Exists(instrReadWriteDefaultConfigDir))
                throw new ScannerException(ScannerUtilLibErrors.Config_InstrReadWrite_File_Not_Exist, instrReadWriteDefaultConfigDir);

            // Loads the listed sub-configuration files into InstrumentConfig and records their
            // default paths. UpdateInstrReadWriteConfig relies on those paths, so this must run
            // before it.
            InstrumentConfig.LoadReadWriteDefaultConfig(instrReadWriteDefaultConfigDir, FtpUtils);
        }

        /// <summary>
        /// Reads the same file as LoadInstrReadWriteDefaultConfig, but parses it into a fresh
        /// Config that is returned to the caller, leaving InstrumentConfig untouched.
        /// </summary>
        public Config GetInstrReadWriteDefaultConfig()
        {
            string instrReadWriteDefaultConfigDir = AppConfig.GetString((int)HostConfigEnum.iCFG_INSTR_READWRITE_CONFIG_FILE);
            instrReadWriteDefaultConfigDir = Globals.Expand(instrReadWriteDefaultConfigDir);
            if (!File.Exists(instrReadWriteDefaultConfigDir))
                throw new ScannerException(ScannerUtilLibErrors.Config_InstrReadWrite_File_Not_Exist, instrReadWriteDefaultConfigDir);

            Config instrReadWriteDefaultConfig = new Config();
            instrReadWriteDefaultConfig.Load(instrReadWriteDefaultConfigDir, FtpUtils);

            return instrReadWriteDefaultConfig;
        }

        public void UpdateInstrReadWriteConfig()
        {
            // The value of this setting is passed on as the read-write folder path, where the
            // instrument's copies of the files are addressed.
            string version = AppConfig.GetString((int)HostConfigEnum.iCFG_INSTR_READWRITE_CONFIG_VERSION);

            InstrumentConfig.UpdateReadWriteConfig(version, FtpUtils);
        }

        public void ScannerFirmwareUpgrade()
        {
            try
            {
                // first copy existing firmware files to backup folder
                string scannerFileDir = "ftp://" + FtpUtils.ipAddress + ManifestBase.ScanServerFileDir + @"/";
                // The backup folder name carries a fresh timestamp, so each upgrade backs up into
                // its own new folder under the scanner's file directory.
                string backupFirmwareFolder = "Firmware_Backup_" + Globals.TimeStamp() + @"/";
                string localFirmwarePath = Globals.ReleasedFirmwareDir + @"\";

                // Created first because the renames below move files into it.
                FtpUtils.MakeDirectoryFTP(scannerFileDir + backupFirmwareFolder);

                foreach (string fileNameStr in ManifestBase.ManifestFileNames)
                {
                    // Clears attributes such as read-only on the local released copy before it is
                    // sent.
                    File.SetAttributes(localFirmwarePath + fileNameStr, FileAttributes.Normal);

                    try
                    {
                        // The target path is relative to scannerFileDir, so this moves the file on
                        // the scanner into the backup folder.
                        FtpUtils.RenameFileFTP(scannerFileDir + fileNameStr, backupFirmwareFolder + fileNameStr);
                    }
                    catch    // in case there is no such file copied yet
                    {
                        // When the rename fails, the backup is filled from the local copy in
                        // TempDataDir, which is where CheckScannerFWVersion downloads scanner
                        // files. The scanner copy is then deleted.
                        FtpUtils.StoreFileFTP(scannerFileDir + backupFirmwareFolder + fileNameStr, Globals.TempDataDir + @"\" + fileNameStr, true);
                        FtpUtils.DeleteFileFTP(scannerFileDir + fileNameStr);
                    }

                    // Files are replaced one at a time, so an error partway leaves the earlier
                    // files already upgraded. The outer catch reports any error as
                    // Config_Upgrade_Scanner_Firmware.
                    FtpUtils.StoreFileFTP(scannerFileDir + fileNameStr, localFirmwarePath + fileNameStr, true);
                }
            }
            catch (Exception ex)
            {
                throw new ScannerException(ScannerUtilLibErrors.Config_Upgrade_Scanner_Firmware, ex);
            }
        }

        public FirmwareVersionCompare.CompareResult CheckScannerFWVersion()
        {
            // Unlike the upload methods, this one checks up front that LoadAppConfig has built the
            // FTP client.
            if (FtpUtils == null)
                throw new ScannerException(ScannerUtilLibErrors.Config_FtpUtils_Null);

            try
            {
                string scannerFileDir = "ftp://" + FtpUtils.ipAddress + ManifestBase.ScanServerFileDir + @"/";
                string localTempFirmwarePath = Globals.TempDataDir + @"\";
                string localFirmwarePath = Globals.ReleasedFirmwareDir + @"\";

                foreach (string fileNameStr in ManifestBase.ManifestFileNames)
                {
                    // Every manifest file is pulled from the scanner into TempDataDir before
                    // anything is compared.
                    FtpUtils.RetrieveBinaryFTP(scannerFileDir + fileNameStr, localTempFirmwarePath + fileNameStr);
                }

                FirmwareVersionCompare cmp = new FirmwareVersionCompare();
                // Compares the scanner's downloaded set against the released set on the host. The
                // rules for the comparison belong to FirmwareVersionCompare.
                return cmp.CompareFirmwareVersions(localTempFirmwarePath, localFirmwarePath);
            }
            catch (Exception ex)
            {
                throw new ScannerException(ScannerUtilLibErrors.Config_Check_Scanner_Firmware, ex);
            }
        }

        public void UploadScannerFirmware(string[] filePaths)
        {
            string scannerFileDir = "ftp://" + FtpUtils.ipAddress + ManifestBase.ScanServerFileDir + @"/";
            // The timestamped backup folder is named the same way as in ScannerFirmwareUpgrade.
            string backupFirmwareFolder = "Firmware_Backup_" + Globals.TimeStamp() + @"/";

            try
            {
                //// first copy existing firmware files to backup folder
                FtpUtils.MakeDirectoryFTP(scannerFileDir + backupFirmwareFolder);

                foreach (string filePath in filePaths)
                {
                    string fileName = Path.GetFileName(filePath);
                    // A name outside the manifest stops the whole loop, and files that come
                    // earlier in filePaths have already been uploaded by then.
                    if (!ManifestBase.ManifestFileNames.Contains(fileName))
                        throw new Exception(String.Format("{0} is not a valid instrument firmware file.", filePath));

                    File.SetAttributes(filePath, FileAttributes.Normal);

                    try
                    {
                        // A failed rename, for example when the scanner has no such file yet, is
                        // ignored, and the upload goes ahead without a backup.
                        FtpUtils.RenameFileFTP(scannerFileDir + fileName, backupFirmwareFolder + fileName);
                    }
                    catch    // in case there is no such file copied yet
                    {
                    }

                    try {
                        Logger.Instance.Log(ScannerUtilLibErrors.Config_Update_Firmware, filePath);
                        // Logged before the transfer, so the log names the file even when the
                        // store fails.
                        FtpUtils.StoreFileFTP(scannerFileDir + fileName, filePath, true);
                    } catch (Exception ex) {
                        try {
                            // The path is relative to the backup file, so ../name moves it back up
                            // into the scanner directory, putting the previous file back before
                            // the error is rethrown. A failure of this rename is ignored.
                            FtpUtils.RenameFileFTP(scannerFileDir + backupFirmwareFolder + fileName, "../" + fileName);
                        } catch {
                        }
                        throw ex;
                    }
                }

            }
            catch (Exception ex)
            {
                // Both the manifest check and store failures end up here with the same error code.
                throw new ScannerException(ScannerUtilLibErrors.Config_Upgrade_Scanner_Firmware, ex);
            }
        }

        public void TryFtpService()
        {
            if (FtpUtils != null)
            {
                // Probes the scanner's FTP root. Nothing happens when LoadAppConfig has not yet
                // built FtpUtils.
                string scannerFileDir = @"ftp://" + FtpUtils.ipAddress + @"//";
                FtpUtils.TryFTP(scannerFileDir);
            }
        }

        public void UpdateConfigSettings(string srcFile, string dstFile)
        {
            // A missing source does nothing. A missing destination is filled by copying the source
            // across as is.
            if (File.Exists(srcFile)) {
                if (File.Exists(dstFile)) {
                    Config newConfig = new Config();
                    Config currentConfig = new Config();
                    newConfig.Load(srcFile, FtpUtils);
                    currentConfig.Load(dstFile, FtpUtils);
                    // The merge runs from the current settings into the new ones, and it is
                    // newConfig that is saved, so dstFile is only read in this branch.
                    newConfig.UpdateSelf(currentConfig);
                    newConfig.Save(FtpUtils);
                } else
                    File.Copy(srcFile, dstFile);
            }
        }

        public void SaveAppConfig()
        {
            if (AppConfig != null)
            {
                AppConfig.Save(FtpUtils);
            }
        }

        public void SaveInstrumentConfig()
        {
            if (InstrumentConfig != null)
            {
                InstrumentConfig.Save(FtpUtils);
            }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            // The application block comes first and the instrument block second, each followed by
            // a line break.
            builder.AppendLine(AppConfig.ToString());
            builder.AppendLine(InstrumentConfig.ToString());

            return builder.ToString();
        }

        public string Display()
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine(AppConfig.Display("Application"));
            builder.AppendLine(InstrumentConfig.Display("Instrumnet"));

            return builder.ToString();
        }

        public string Dump()
        {
            // Written to FlashSnapshotDir under a timestamped name, and that name is returned to
            // the caller on success.
            string file = Globals.FlashSnapshotDir + "\\FlashSnapshot-" + Globals.TimeStamp() + ".csv";

            try
            {
                using (StreamWriter sw = new StreamWriter(file))
                {
                    // The header row is written once, and the combined ToString output of both
                    // configs follows it.
                    sw.WriteLine("File,SubSystemClass,SubSystem,ParamClass,Param,FQName,Type,Value,Description");
                    sw.WriteLine(ToString());
                }

                return file;
            }
            catch (Exception ex)
            {
                // The target path is carried in the error so the caller can see which file could
                // not be written.
                throw new ScannerException(ScannerUtilLibErrors.Config_Dump_Snapshot, ex, file);
            }
        }

        public void DumpFlashFiles()
        {
            try
            {
                // Get the default save folder
                string dumpFolderPath = Globals.FlashFileDumpDir;

                // Get the instrument read-write config folder path
                string readWriteDirPath = AppConfig.GetString((int)HostConfigEnum.iCFG_INSTR_READWRITE_CONFIG_VERSION);
                // Errors arrive already wrapped by InstrumentConfig, and the bare rethrow below
                // passes them on unchanged.
                InstrumentConfig.DumpReadWriteConfigFiles(readWriteDirPath, dumpFolderPath, FtpUtils);
            }
            catch
            {
                throw;
            }
        }

        public void RestoreFlashFile(string restoreFilePath)
        {
            try
            {
                // Get the instrument read-write config folder path
                string readWriteDirPath = AppConfig.GetString((int)HostConfigEnum.iCFG_INSTR_READWRITE_CONFIG_VERSION);

                // The backup file's name decides which read-write file it replaces on the scanner.
                InstrumentConfig.RestoreReadWriteConfigFile(readWriteDirPath, restoreFilePath, FtpUtils);
            }
            catch (Exception ex)
            {
                throw new ScannerException(ScannerUtilLibErrors.Config_Restore_FROM_BACKUP, ex, restoreFilePath);
            }
        }
    }
}
