/*
 * Gives FtpUtilsClass and FFT their error codes and FtpUtilsClass its application configuration
 * keys. Each comes from a lexicon entry, so the values equal the same entries' names in CodeEnums.
 */
using CfgLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Config;
using AppCfgLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.AppConfig;
using FFTLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.FFT;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public partial class LogMsg
    {
        /// <summary>
        /// Error codes thrown by FtpUtilsClass and FFT (their lexicon entries).
        /// </summary>
        public enum ErrId
        {
            FtpClassAccessDenied = CfgLex.Errs.FtpServiceUnreachable,
            /// <summary>
            /// Retrieving a read-write file and saving a config file share one code, as do sending
            /// a file and saving an XML file. Enum.ToString of a shared value may return either
            /// name, and both names cannot be case labels of one switch.
            /// </summary>
            FtpDMClassRDWFile = CfgLex.Errs.FtpRetrieveFailed,
            FtpDMClassSaveConfFile = CfgLex.Errs.FtpRetrieveFailed,
            FtpDMClassSendFile = CfgLex.Errs.FtpStoreFailed,
            FtpDMClassSaveXMLFile = CfgLex.Errs.FtpStoreFailed,
            FtpDMClassRename = CfgLex.Errs.FtpRenameFailed,
            FtpDMClassDeleteFile = CfgLex.Errs.FtpDeleteFailed,
            FtpDMClassMakeDir = CfgLex.Errs.FtpMakeDirFailed,
            MathNetCallFailed = FFTLex.Errs.MathNetError,
        }

        /// <summary>
        /// Application configuration keys read by FtpUtilsClass.Load.
        /// </summary>
        public enum ProgId
        {
            FTP_IPAddress = AppCfgLex.Addresses.FTPAddress,
            FTP_ClassUserName = AppCfgLex.Addresses.FTPUserName,
            FTP_PassWord = AppCfgLex.Addresses.FTPPassword,
        }
    }
}
