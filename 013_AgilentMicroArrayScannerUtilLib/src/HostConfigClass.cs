/*
 * Extends the base Config load for host settings by merging in entries that a factory-default
 * read-write file defines but the host's own loaded copy lacks. After the normal load it looks for
 * HostReadWriteConfig.xml under the factory default directory and matches that file by name to one
 * of the loaded files. It then adds the missing items with their default type, value and remark,
 * and saves that one file only when something was added.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public partial class HostConfigClass : Config
    {
        // Most possibly default read-write file of the instrument
        private ConfigFile m_DefaultReadWriteConfigFile;

        private List<string> m_ReadWriteDefaultFilePath = new List<string>();

        public HostConfigClass()
            : base()
        {
        }

        public override void Load(string mainFilePath, FtpUtilsClass FtpUtils)
        {
            base.Load(mainFilePath, FtpUtils);

            // Look for the host default read-write settings from public directory
            string fileName = Globals.FactoryDefaultHostConfigDir + @"\HostReadWriteConfig.xml";
            if (!File.Exists(fileName))
                return;

            // Load the default xml file
            Config defaultConfig = new Config();
            // Parsed through a separate Config, so the defaults never enter this object's own set
            // of files.
            m_DefaultReadWriteConfigFile =
                defaultConfig.LoadConfigFile(fileName, FtpUtils);

            // Look for the counter-part read-write settings file from local directory
            ConfigFile readWriteFile = null;
            foreach (string key in m_ConfigFiles.Keys)
            {
                // The match uses the file name alone, ignoring folder and case, so the local copy
                // can live in any folder.
                if (string.Compare(Path.GetFileName(key),
                    Path.GetFileName(m_DefaultReadWriteConfigFile.XMLFilePath), true) == 0)
                {
                    readWriteFile = m_ConfigFiles[key];
                    break;
                }
            }

            if (readWriteFile != null)
            {
                ConfigData currentConfig = readWriteFile.ConfigData;
                ConfigData latestConfig = m_DefaultReadWriteConfigFile.ConfigData;

                bool dirty = false;

                foreach (ConfigItem item in latestConfig)
                {
                    // Only items missing by ByteCode are added, and existing local values are kept
                    // even where the default differs. For example, defaults A, B, C against local
                    // A, C add only B.
                    if (!currentConfig.ContainsItem(item.ByteCode))
                    {
                        dirty = true;
                        AddItem(item.ByteCode, item.ParamType,
                            item.ParamValue, item.ParamRemark, readWriteFile.XMLFilePath);
                    }
                }

                // Saved once after the loop, and only that file. With no missing items nothing is
                // written.
                if (dirty)
                    readWriteFile.Save(FtpUtils);
            }
        }

        public override void Save(FtpUtilsClass FtpUtils)
        {
            base.Save(FtpUtils);
        }

        public string GetOverWriteDefaultConfigFilePath(string fileName)
        {
            return string.Empty;
        }
    }
}
