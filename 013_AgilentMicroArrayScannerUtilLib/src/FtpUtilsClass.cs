/*
 * Wraps FTP operations on a single server through FtpWebRequest. An FtpUtilsClass gets its address
 * and login either from the three-argument constructor or from one of the Load overloads; these
 * set Loaded and build the NetworkCredential that every request afterwards reuses. Each operation
 * creates one request with that credential and KeepAlive on, sends one FTP command, and mostly
 * wraps failures in ScannerException with an operation-specific error id and the URI. The transfer
 * and config methods return silently, or return null, when Loaded is false. The rename, delete,
 * directory, timestamp, listing and existence checks do not test Loaded and send whatever
 * credential is set.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// Plain holder for the server address and login; after Load(HostConfigClass), Password holds
    /// the decrypted text.
    /// </summary>
    public class FTPInfoClass
    {
        public string IPAddress { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class FtpUtilsClass
    {
        /// <summary>
        /// Built only in the three-argument constructor and the Load overloads, so it stays null
        /// after the default constructor until Load is called. It is assigned to every request this
        /// class creates.
        /// </summary>
        private NetworkCredential m_NetworkCredentials;

        /// <summary>
        /// Reports an empty string rather than the unset null address while nothing has been
        /// loaded.
        /// </summary>
        public string ipAddress
        {
            get
            {
                if (Loaded == true)
                    return FTPInfo.IPAddress;
                else
                    return string.Empty;
            }
        }

        //Overloaded method that can generate an empty object that needs to be filled in with a Load command
        public FtpUtilsClass()
        {
            // The default constructor leaves FTPInfo empty and Loaded false, so Load must be
            // called before the methods that check Loaded will do anything.
            FTPInfo = new FTPInfoClass();

            Loaded = false;
        }

        /// <summary>
        /// Marks the instance loaded at once; the password is used exactly as given, with no
        /// decryption.
        /// </summary>
        public FtpUtilsClass(string ipAddress, string userName, string passWord)
        {
            FTPInfo = new FTPInfoClass();

            FTPInfo.IPAddress = ipAddress;

            FTPInfo.UserName = userName;
            FTPInfo.Password = passWord;

            Loaded = true;

            m_NetworkCredentials = new NetworkCredential(FTPInfo.UserName, FTPInfo.Password);
        }


        /// <summary>
        /// Loads the IP and User/Password info from hostConfigClass
        /// </summary>
        /// <param name="AppConfig"></param>
        public void Load(HostConfigClass AppConfig)
        {
            // The address, user name and password are read from the host configuration by their
            // ProgId keys.
            FTPInfo.IPAddress = AppConfig.GetString((int)LogMsg.ProgId.FTP_IPAddress);

            FTPInfo.UserName = AppConfig.GetString((int)LogMsg.ProgId.FTP_ClassUserName);
            // The configured password is passed through Crypt.Decrypt before it goes into the
            // credentials.
            FTPInfo.Password = Crypt.Decrypt(AppConfig.GetString((int)LogMsg.ProgId.FTP_PassWord), "CRYPT_KEY_PLACEHOLDER");

            Loaded = true;

            // The credential is rebuilt on every Load, so loading again replaces the previous
            // login for all later requests.
            m_NetworkCredentials = new NetworkCredential(FTPInfo.UserName, FTPInfo.Password);
        }

        /// <summary>
        /// Same effect as the three-argument constructor, but it can be called on an existing
        /// instance.
        /// </summary>
        public void Load(string ipAddress, string userName, string passWord)
        {
            FTPInfo.IPAddress = ipAddress;

            FTPInfo.UserName = userName;
            FTPInfo.Password = passWord;

            Loaded = true;

            m_NetworkCredentials = new NetworkCredential(FTPInfo.UserName, FTPInfo.Password);
        }

        /// <summary>
        /// Set to true by the three-argument constructor and both Load overloads; nothing here sets
        /// it back to false.
        /// </summary>
        public bool Loaded { get; private set; }

        internal FTPInfoClass FTPInfo { get; private set; }

        /// <summary>
        /// Sends MDTM and returns the server's LastModified time for the file. Failures are
        /// rethrown unchanged rather than wrapped in ScannerException.
        /// </summary>
        public DateTime GetFileDateTimestampFTP(string targetFileURI)
        {
            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(targetFileURI);
                reqFTP.Method = "MDTM";
                reqFTP.Credentials = m_NetworkCredentials;
                reqFTP.KeepAlive = true;

                FtpWebResponse Response = (FtpWebResponse)reqFTP.GetResponse();
                Response.Close();

                return Response.LastModified;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends RENAME with RenameTo as the new name; both URIs go into the ScannerException so
        /// the log shows the source and the target.
        /// </summary>
        public void RenameFileFTP(string renameFromURI, string renameToURI)
        {
            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(renameFromURI);
                reqFTP.Method = "RENAME";
                reqFTP.Credentials = m_NetworkCredentials;
                reqFTP.KeepAlive = true;

                reqFTP.RenameTo = renameToURI;

                FtpWebResponse Response = (FtpWebResponse)reqFTP.GetResponse();
                Response.Close();
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.FtpDMClassRename, ex, renameFromURI, renameToURI);
            }
        }

        /// <summary>
        /// RetrieveBinaryFTP
        /// </summary>
        /// <param name="URI"></param>
        /// <param name="TargetFile"></param>
        /// <example>This sample shows how to call the RetrieveBinaryFTP function.
        /// <code>
        /// RetrieveBinaryFTP(URI, TargetFile);
        /// </code>
        /// </example>
        public void RetrieveBinaryFTP(string URI, string TargetFile)
        {
            // Without loaded credentials the method returns without writing a file and without an
            // error.
            if (Loaded == false)
                return;

            try
            {
                // A malformed URI makes the Uri constructor throw, which the catch below wraps
                // like any other failure.
                Uri ftpurl = new Uri(URI);
                string filePath = Globals.TempDataDir;

                // Non-ftp schemes, such as file or http, are ignored silently.
                if (ftpurl.Scheme != Uri.UriSchemeFtp)
                    return;

                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(URI);
                reqFTP.Credentials = m_NetworkCredentials;
                reqFTP.KeepAlive = true;
                reqFTP.UseBinary = true;
                // A null Proxy sends the request directly instead of through the default proxy,
                // and UsePassive false selects active mode, where the server opens the data
                // connection back to the client.
                reqFTP.Proxy = null;
				reqFTP.UsePassive = false;
                reqFTP.Method = "RETR";

                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                Stream responseStream = response.GetResponseStream();
                // FileMode.Create overwrites any existing file at TargetFile.
                FileStream writeStream = new FileStream(TargetFile, FileMode.Create);
                int buffersize = 2048;
                int readCount;
                byte[] buffer = new byte[buffersize];

                // Copies in 2048-byte chunks until Read returns 0, the end of the download.
                readCount = responseStream.Read(buffer, 0, buffersize);
                while (readCount > 0)
                {
                    writeStream.Write(buffer, 0, readCount);
                    readCount = responseStream.Read(buffer, 0, buffersize);
                }

                writeStream.Close();
                responseStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.FtpDMClassRDWFile, ex, URI);
            }
        }

        public void StoreFileFTP(string URI, string sourceFilePath, bool useBinary)
        {
            if (Loaded == false)
                return;

            int buffSize = 2048;
            byte[] buff = new byte[buffSize];
            bool bEOF = false;

            try
            {
                FileStream inFile = new FileStream(sourceFilePath, System.IO.FileMode.Open);

                FtpWebRequest reqFTP = (FtpWebRequest)FtpWebRequest.Create(URI);
                reqFTP.Method = "STOR";
                reqFTP.UseBinary = useBinary;
                reqFTP.KeepAlive = true;
                reqFTP.Credentials = m_NetworkCredentials;

                using (Stream ftpStream = reqFTP.GetRequestStream())
                {
                    Int32 bytesWritten, bytesRead;
                    bytesWritten = 0;
                    bytesRead = 0;

                    // The loop stops after the first short read, e.g. a 5000-byte file is sent as
                    // 2048, 2048 and 904 bytes. A file of exactly 4096 bytes takes a third read of
                    // 0 bytes, which writes nothing and then ends the loop.
                    while (!bEOF && ftpStream.CanWrite)
                    {
                        bytesRead = inFile.Read(buff, 0, buffSize);
                        ftpStream.Write(buff, 0, bytesRead);

                        bytesWritten += bytesRead;

                        if (bytesRead < buffSize)
                            bEOF = true;
                    }

                    ftpStream.Close();
                }
                inFile.Close();
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.FtpDMClassSendFile, ex, URI);
            }
        }

        /// <summary>
        /// Sends DELE for the single file named by the URI.
        /// </summary>
        public void DeleteFileFTP(string URI)
        {
            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(URI);
                reqFTP.Method = "DELE";
                reqFTP.Credentials = m_NetworkCredentials;
                reqFTP.KeepAlive = true;

                FtpWebResponse Response = (FtpWebResponse)reqFTP.GetResponse();
                Response.Close();
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.FtpDMClassDeleteFile, ex, URI);
            }
        }

        /// <summary>
        /// Sends MKD to create the directory named by the URI.
        /// </summary>
        public void MakeDirectoryFTP(string URI)
        {
            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(URI);
                reqFTP.Method = "MKD";
                reqFTP.Credentials = m_NetworkCredentials;
                reqFTP.KeepAlive = true;

                FtpWebResponse Response = (FtpWebResponse)reqFTP.GetResponse();
                Response.Close();
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.FtpDMClassMakeDir, ex, URI);
            }
        }

        /// <summary>
        /// Sends RMD; failures are reported with the same error id as DeleteFileFTP.
        /// </summary>
        public void RemoveDirectoryFTP(string URI)
        {
            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(URI);
                reqFTP.Method = "RMD";
                reqFTP.Credentials = m_NetworkCredentials;
                reqFTP.KeepAlive = true;

                FtpWebResponse Response = (FtpWebResponse)reqFTP.GetResponse();
                Response.Close();
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.FtpDMClassDeleteFile, ex, URI);
            }
        }

        /// <summary>
        /// Downloads an XML file with RETR and deserializes it into a ConfigFile, using xrs for the
        /// reader settings. Returns null when nothing is loaded.
        /// </summary>
        public ConfigFile LoadConfigFileFTP(string URI, XmlReaderSettings xrs)
        {
            if (Loaded == false)
                return null;

            // This instance supplies the type for XmlSerializer; on success it is replaced by the
            // deserialized object.
            ConfigFile confFile = new ConfigFile();

            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(URI);
                reqFTP.KeepAlive = true;
                reqFTP.Method = "RETR";
                reqFTP.Credentials = m_NetworkCredentials;

                FtpWebResponse Response = (FtpWebResponse)reqFTP.GetResponse();

                using (Stream tempStream = Response.GetResponseStream())
                {
                    using (System.Xml.XmlReader tempReader = System.Xml.XmlReader.Create(tempStream, xrs))
                    {
                        XmlSerializer ser = new XmlSerializer(confFile.GetType());
                        confFile = (ConfigFile)ser.Deserialize(tempReader);
                        ser = null;
                    }

                    tempStream.Close();
                }

                Response.Close();

                // The source URI is recorded on the result, so the object carries where it came
                // from.
                confFile.XMLFilePath = URI;
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.FtpDMClassSaveConfFile, ex, URI);
            }

            return confFile;
        }


        /// <summary>
        /// Uploads the whole content of MS with STOR; ToArray copies every byte regardless of the
        /// stream's current Position.
        /// </summary>
        public void SaveXMLFTP(string URI, MemoryStream MS)
        {
            if (Loaded == false)
                return;

            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(URI);
                reqFTP.Method = "STOR";
                reqFTP.Credentials = m_NetworkCredentials;
                reqFTP.KeepAlive = true;

                using (Stream ftpStream = reqFTP.GetRequestStream())
                {
                    ftpStream.Write(MS.ToArray(), 0, (int)MS.Length);

                    ftpStream.Close();
                }
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.FtpDMClassSaveXMLFile, ex, URI);
            }
        }

        /// <summary>
        /// Requests an NLST listing and reads it to the end, discarding the data. The call succeeds
        /// only if the server accepts the login and the listing. Every failure, whatever its cause,
        /// is reported as FtpClassAccessDenied.
        /// </summary>
        public void TryFTP(string URI)
        {
            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(URI);
                reqFTP.Method = "NLST";
                reqFTP.Credentials = m_NetworkCredentials;
                reqFTP.KeepAlive = true;

                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                Stream responseStream = response.GetResponseStream();

                int buffersize = 2048;
                int readCount;
                byte[] buffer = new byte[buffersize];

                readCount = responseStream.Read(buffer, 0, buffersize);
                while (readCount > 0)
                {
                    readCount = responseStream.Read(buffer, 0, buffersize);
                }
                responseStream.Close();
                response.Close();
            }
            catch (Exception ex)
            {
                throw new ScannerException((int)LogMsg.ErrId.FtpClassAccessDenied, ex, URI);
            }
        }

        /// <summary>
        /// Lists folderURI with LIST and looks for an entry whose name equals targetName exactly,
        /// case included. Reading stops at the first empty line or at the end of the listing.
        /// </summary>
        public bool CheckFileOrFolderExist(String folderURI, string targetName, ref bool isFolder)
        {
            FtpWebResponse response = null;

            try
            {
                FtpWebRequest reqFTP = (FtpWebRequest)WebRequest.Create(folderURI);
                reqFTP.Credentials = m_NetworkCredentials;
                reqFTP.KeepAlive = true;
                reqFTP.Method = "LIST";
                response = (FtpWebResponse)reqFTP.GetResponse();
                List<String> folders = new List<String>();
                String line = string.Empty;

                using (StreamReader listContents = new StreamReader(response.GetResponseStream()))
                {
                    line = listContents.ReadLine();

                    while (!string.IsNullOrEmpty(line))
                    {
                        /* FTP directory listings on Windows are in the form :
                            "27-07-13  06:32AM              1250694 Trays Blue BackUp _20130624.zip" 
                            where spaces are grouped together between each group of stuff.
                            We will use the last group of stuff (last element of split result) to compare with the targetName
                        */

                        //Split the line using space as the delimiter.
                        string[] splitString = line.Split(new char[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                        //Windows listings start with the date and have 4 parts: date, time, size or <DIR>, name.
                        if (char.IsDigit(line[0]))
                            splitString = line.Split(new char[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                        //The name is in the last element position of the split array given 9 as the no. of parts.
                        //Compare the last element with targetName.

                        if(splitString[splitString.Length-1] == targetName)
                        {
                            //if first character of the 1st group is 'd', its a directory.
                            //In a Windows listing the 3rd group is <DIR> for a directory.
                            isFolder = (line[0] == 'd' || (splitString.Length > 2 && splitString[2] == "<DIR>")) ? true: false;
                            // isFolder is written only on a match; when nothing matches, the
                            // caller's value is left unchanged. A Unix line starting with 'd' or a
                            // Windows line whose third part is <DIR> counts as a folder.
                            return true;
                        }
                        line = listContents.ReadLine();
                    }
                }
                // This line is reached only when no entry matched.
                response.Close();
            }//end of try
            catch (Exception ex) 
            {
                // Failures reach the caller as the original exception, not wrapped in
                // ScannerException.
                throw ex;
            }//end of catch

            // False means the listing ended without a match, or stopped at an empty line before
            // one.
            return false;
        }
    }
}
