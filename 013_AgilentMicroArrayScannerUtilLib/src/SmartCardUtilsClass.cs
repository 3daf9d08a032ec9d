/*
 * Reads or changes a scanner's network settings by driving its Telnet server over a raw TcpClient
 * on port 23. Each public entry point, ChangeScannerNIConfig or GetScannerNIConfigInfo, first
 * connects if the target address differs from CurIPInfo or no connection is open.
 * ConnectToTelntServer refuses each Telnet option request in the server's first two messages, then
 * logs in by waiting for prompt text. To change settings, the code switches to su, runs the
 * IP-change script with shell-quoted arguments, and reads the config file back to check it. All
 * steps share m_tcpClient and m_clientStream, which Disconnect closes and nulls in each entry
 * point's finally block, so every public call opens a fresh session. Progress goes out through
 * PropertyChanged, and a ManualResetEvent is polled between steps to stop early.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Agilent.MicroArrayScanner.LogLib;

using System.ComponentModel;

using System.Diagnostics;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class SmartCardUtilsClass : INotifyPropertyChanged
    {
        #region private fields

        /// <summary>
        /// The standard Telnet port, used for every connection.
        /// </summary>
        private int tcpPort = 23;
        private TcpClient m_tcpClient = null;
        private NetworkStream m_clientStream = null;

        private string m_actionStatusInfo = string.Empty;
        private uint m_progress = 0;

        /// <summary>
        /// Only the three-argument constructor sets this. Nothing in this class reads it.
        /// </summary>
        private System.Net.NetworkCredential m_NetworkCredentials = null;

        #endregion

        #region public properties

        public static string SC4ChangeIPScriptFileDirName
        {
            get { return "ipSetup"; }
        }
        public static string SC4ChangeIPScriptFileName
        {
            get { return "changeIP_ss"; }
        }

        /// <summary>
        /// A relative path, "ipSetup/changeIP_ss", made by joining the two properties above with
        /// '/'. It is passed to sh as the script to run.
        /// </summary>
        public static string SC4ChangeIPScriptFilePath
        {
            get { return string.Format(@"{0}/{1}", SC4ChangeIPScriptFileDirName, SC4ChangeIPScriptFileName); }
        }

        private string UserName { get; set; }

        private string Password { get; set; }

        /// <summary>
        /// The constructors always create CurIPInfo, so the empty-string branch is only reached if
        /// CurIPInfo is set to null elsewhere.
        /// </summary>
        public string CurIpAddr
        {
            get
            {
                if (CurIPInfo == null)
                {
                    return string.Empty;
                }
                else
                {
                    return CurIPInfo.IpAddress;
                }
            }
        }

        public bool Loaded { get; private set; }
        public ScannerIPInfoClass CurIPInfo { get; private set; }

        public string ActionStatusInfo
        {
            get { return m_actionStatusInfo; }
            // PropertyChanged is raised on every assignment, even when the text is unchanged, so
            // bound listeners see each new step announced.
            private set
            {
                if (m_actionStatusInfo != value)
                {
                    m_actionStatusInfo = value;
                }
                OnPropertyChanged("ActionStatusInfo");
            }
        }

        public uint ActionProgress
        {
            get
            {
                // Values above 100 are stored as given but read back as 100. For example, setting
                // 150 stores 150 and returns 100.
                return (m_progress <= 100) ? m_progress : 100;
            }
            private set
            {
                // Unlike ActionStatusInfo, PropertyChanged is raised only when the stored value
                // actually changes.
                if (m_progress != value)
                {
                    m_progress = value;
                    OnPropertyChanged("ActionProgress");
                }
            }
        }

        #endregion

        #region constructors

        public SmartCardUtilsClass()
        {
            CurIPInfo = new ScannerIPInfoClass();
            CurIPInfo.IpAddress = string.Empty;
            UserName = "sc4";
            Password = "YOUR_PASSWORD";
        }

        /// <summary>
        /// Only this overload builds m_NetworkCredentials. The login itself uses UserName and
        /// Password directly.
        /// </summary>
        public SmartCardUtilsClass(string ipAddress, string userName, string password)
        {
            CurIPInfo = new ScannerIPInfoClass();
            CurIPInfo.IpAddress = ipAddress;
            UserName = userName;
            Password = password;

            m_NetworkCredentials = new System.Net.NetworkCredential(UserName, Password);
        }

        #endregion

        /// <summary>
        /// Formats count bytes from startIdx as two-digit lowercase hex separated by spaces. It
        /// returns an empty string when the range runs past the end of the array. For example,
        /// bytes ff fd 18 give "ff fd 18".
        /// </summary>
        protected string GetByteHexString(byte[] bytes, int startIdx, int count)
        {
            string str = string.Empty;

            if (bytes.Length >= startIdx + count)
            {
                int b;
                for (int bx = 0; bx < count; ++bx)
                {
                    if (bx > 0)
                        str += " ";

                    b = ((byte)(bytes[bx + startIdx] >> 4));
                    // High nibble first. Digits 0-9 add 0x30. Values 10-15 add 0x57 (0x37 + 0x20),
                    // so 10 becomes 'a' and 15 becomes 'f'.
                    str += ((char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30)).ToString();

                    b = ((byte)(bytes[bx + startIdx] & 0x0F));
                    str += ((char)(b > 9 ? b + 0x37 + 0x20 : b + 0x30)).ToString();
                }
            }
            return str;
        }

        /// <summary>
        /// Changes the scanner's NI/IP config: IPAddr, NetMask, and Gateway.
        /// </summary>
        public void ChangeScannerNIConfig(string targetIPAddr, string newIP, string newMask, string newGW, ManualResetEvent stopEvent)
        {
            this.ActionStatusInfo = "Change Scanner NI settings";
            try
            {
                // A new login happens when the caller names another scanner or the previous
                // session was closed, which Disconnect always does at the end of a public call.
                if ((this.CurIPInfo.IpAddress != targetIPAddr) || (m_tcpClient == null || !m_tcpClient.Connected))
                {
                    // Connect to scanner's Telnet server
                    ConnectToTelntServer(targetIPAddr, stopEvent);
                }

                // ConnectToTelntServer's bool result is ignored. The connection state and the stop
                // event are checked again below instead.
                this.ActionProgress = 50;

                if (m_tcpClient != null && m_tcpClient.Connected)
                {
                    // A stop here still runs the finally block, so the session is closed and
                    // progress ends at 100.
                    if (stopEvent.WaitOne(0)) return;

                    // Switch to super user account
                    SwitchToSuperUser(stopEvent);

                    this.ActionProgress = 70;

                    // SwitchToSuperUser returns quietly when stopped, so this check is what keeps
                    // the script from running without root.
                    if (stopEvent.WaitOne(0)) return;

                    // Execute the change IP address script
                    ExecuteChangeIPAddressScript(newIP, newMask, newGW);

                    this.ActionProgress = 90;

                    // Verify
                    ScannerIPInfoClass info = GetCurrentScannerIPInfo();
                    // The read-back values must match the requested strings exactly. Any
                    // difference, including a missing key that leaves a field unset, raises an
                    // exception that carries the values actually found.
                    if (info.IpAddress != newIP || info.SubnetMask != newMask || info.Gateway != newGW)
                    {
                        string exceptMessage = string.Format("IPAddress = {0}, Subnet Mask = {1}, Getway = {2}", info.IpAddress, info.SubnetMask, info.Gateway);
                        throw new Exception(string.Format("Failed to change scanner NI settings: Scanner NI settings unexpectedly changed [{0}]", exceptMessage));
                    }
                }
            }
            catch
            {
                // The exception is rethrown unchanged. The finally block still disconnects and
                // sets progress to 100, whether the call succeeds or fails.
                throw;
            }
            finally
            {
                Disconnect();
                this.ActionProgress = 100;
            }
        }

        /// <summary>
        /// Returns false when stopEvent is set partway through the login, and leaves the connection
        /// open for the caller's Disconnect. A connection or I/O failure is logged and rethrown.
        /// </summary>
        protected bool ConnectToTelntServer(string targetIPAddr, ManualResetEvent stopEvent)
        {
            this.ActionStatusInfo = "Connect to scanner";
            // The target is recorded before connecting, so later calls with the same address skip
            // reconnecting while the session is open.
            if (this.CurIPInfo.IpAddress != targetIPAddr)
            {
                this.CurIPInfo.IpAddress = targetIPAddr;
            }

            try
            {
                // The TcpClient constructor connects synchronously and throws SocketException if
                // the scanner cannot be reached.
                m_tcpClient = new TcpClient(this.CurIPInfo.IpAddress, tcpPort);
                m_clientStream = m_tcpClient.GetStream();

                System.Console.WriteLine("Connected to scanner's Telnet server, waiting for handshake requests...");
                Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "Connected to SC4 server '{0}', waiting for handshake requests.", targetIPAddr);

                byte[] bytes = new byte[2048];
                byte[] bytes2 = new byte[2048];
                int len;
                string strData;

                // Read request #1 from the server
                len = m_clientStream.Read(bytes, 0, bytes.Length);
                strData = Encoding.ASCII.GetString(bytes, 0, len);

                // Print output so we can understand what is getting sent across.
                System.Console.WriteLine(string.Format("Read 1st handshake request: {0} bytes [{1}]", len, GetByteHexString(bytes, 0, len)));

                Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "Read 1st handshake request.");

                // Process 1st request: Respond with a 'Won't' handshake. (i.e, 0xFF 0xFC + Option-Flag received from request #1)
                int p, p2;
                // Each Telnet IAC DO (ff fd X) becomes IAC WONT (ff fc X), refusing every option.
                // For example, ff fd 18 ff fd 20 yields ff fc 18 ff fc 20, and p2 = 6. Other bytes
                // are skipped.
                p = 0;
                p2 = 0;
                while (p < len) {
                    if ((bytes[p] == 0xFF) && (bytes[p + 1] == 0xFD)) {
                        bytes2[p2] = 0xFF;
                        bytes2[p2 + 1] = 0xFC;
                        bytes2[p2 + 2] = bytes[p + 2];
                        p2 += 3; p += 3;
                    } else ++p;
                }

                // If there were any 'Do' requests, send a 'Won't', to the server...
                if (p2 > 0) {
                    m_clientStream.Write(bytes2, 0, p2);
                    m_clientStream.Flush();
                    System.Console.WriteLine(string.Format("Sent 1st handshake response: {0} bytes [{1}]", p2, GetByteHexString(bytes2, 0, p2)));

                    // The pause gives the server time to act on the refusals before the next read.
                    System.Threading.Thread.Sleep(500);
                }

                // Listen for the next request from the server...
                len = m_clientStream.Read(bytes, 0, bytes.Length);
                // The second message gets the same DO-to-WONT treatment, because the server can
                // ask more options after the first reply.
                strData = Encoding.ASCII.GetString(bytes, 0, len);

                // Print output so we can understand what is getting sent across.
                System.Console.WriteLine(string.Format("Read 2nd handshake request: {0} bytes [{1}]", len, GetByteHexString(bytes, 0, len)));

                Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "Read 2nd handshake request.");

                // Process 2nd request: Respond with a 'Won't' handshake. (i.e, 0xFF 0xFC + Option-Flag received from request #2) 
                p = 0;
                p2 = 0;
                while (p < len) {
                    if ((bytes[p] == 0xFF) && (bytes[p + 1] == 0xFD)) {
                        bytes2[p2] = 0xFF;
                        bytes2[p2 + 1] = 0xFC;
                        bytes2[p2 + 2] = bytes[p + 2];
                        p2 += 3; p += 3;
                    } else ++p;
                }

                // If there were any 'Do' requests, send a 'Won't', to the server...
                if (p2 > 0) {
                    m_clientStream.Write(bytes2, 0, p2);
                    m_clientStream.Flush();
                    System.Console.WriteLine(string.Format("Sent 2nd handshake response: {0} bytes [{1}]", p2, GetByteHexString(bytes2, 0, p2)));

                    System.Threading.Thread.Sleep(500);
                }

                // Stream reads block until data arrives, so the stop event is only seen between
                // reads like this one.
                if (stopEvent.WaitOne(0))
                {
                    return false;
                }

                // Wait for login prompt
                System.Console.WriteLine(string.Format("Waiting for login prompt..."));
                Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "Waiting for login prompt.");

                len = m_clientStream.Read(bytes, 0, bytes.Length);
                strData = Encoding.ASCII.GetString(bytes, 0, len);

                System.Console.WriteLine(string.Format("Read: {0} bytes [{1}]", len, GetByteHexString(bytes, 0, len)));

                // The prompt must appear within a single read. Each loop pass replaces strData
                // rather than adding to it, and waits one second before reading again.
                while (!strData.Contains("login:"))
                {
                    System.Threading.Thread.Sleep(1000);
                    if (stopEvent.WaitOne(0))
                    {
                        return false;
                    }

                    len = m_clientStream.Read(bytes, 0, bytes.Length);
                    strData = Encoding.ASCII.GetString(bytes, 0, len);
                    System.Console.WriteLine(string.Format("Read: {0} bytes [{1}]", len, GetByteHexString(bytes, 0, len)));
                }

                System.Console.WriteLine(string.Format("Got the login prompt: {0}", strData));
                Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "Got the login prompt.");

                // Now login user info
                bytes2 = Encoding.ASCII.GetBytes(this.UserName + "\n");
                // The user name is sent followed by a newline only, with no carriage return.
                m_clientStream.Write(bytes2, 0, bytes2.Length);
                m_clientStream.Flush();
                System.Console.WriteLine(string.Format("Sent login user info: {0} bytes [{1}]", bytes2.Length, GetByteHexString(bytes2, 0, bytes2.Length)));

                System.Threading.Thread.Sleep(500);

                if (stopEvent.WaitOne(0))
                {
                    return false;
                }

                // Wait for password prompt
                System.Console.WriteLine(string.Format("Waiting for Password prompt..."));
                Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "Waiting for Password prompt.");

                len = m_clientStream.Read(bytes, 0, bytes.Length);
                strData = Encoding.ASCII.GetString(bytes, 0, len);

                System.Console.WriteLine(string.Format("Read: {0} bytes [{1}]", len, GetByteHexString(bytes, 0, len)));

                // Same pattern as the login wait, with a 100 ms pause. These reads are not
                // hex-logged.
                while (!strData.Contains("Password:"))
                {
                    System.Threading.Thread.Sleep(100);
                    if (stopEvent.WaitOne(0))
                    {
                        return false;
                    }

                    len = m_clientStream.Read(bytes, 0, bytes.Length);
                    strData = System.Text.Encoding.ASCII.GetString(bytes, 0, len);
                }

                System.Console.WriteLine(string.Format("Got the password prompt: {0}", strData));
                Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "Got the password prompt.");

                // Now login password info
                bytes2 = Encoding.ASCII.GetBytes(this.Password + "\n");
                m_clientStream.Write(bytes2, 0, bytes2.Length);
                m_clientStream.Flush();
                // Only the byte count is printed, so the password bytes stay out of the console
                // output.
                System.Console.WriteLine(string.Format("Sent login password info: {0} bytes", bytes2.Length));

                System.Threading.Thread.Sleep(500);

                if (stopEvent.WaitOne(0))
                {
                    return false;
                }

                // Wait for session prompt
                System.Console.WriteLine(string.Format("Waiting for session prompt..."));

                // After the password, reads continue until "~$" appears, which is taken as the
                // user's shell prompt and marks a finished login.
                len = m_clientStream.Read(bytes, 0, bytes.Length);
                strData = Encoding.ASCII.GetString(bytes, 0, len);

                System.Console.WriteLine(string.Format("Read: {0} bytes [{1}]", len, GetByteHexString(bytes, 0, len)));

                System.Console.WriteLine(string.Format("Read as a string: {0}", strData));

                // Session prompts
                while (!strData.Contains("~$"))
                {
                    System.Threading.Thread.Sleep(100);
                    if (stopEvent.WaitOne(0))
                    {
                        return false;
                    }

                    len = m_clientStream.Read(bytes, 0, bytes.Length);
                    strData = System.Text.Encoding.ASCII.GetString(bytes, 0, len);
                    System.Console.WriteLine(string.Format("Read: {0} bytes [{1}]", len, GetByteHexString(bytes, 0, len)));
                }
                System.Console.WriteLine(string.Format("Got the session prompt: {0}", strData));
                System.Console.WriteLine(String.Format("we are signed in now!"));
                Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "we are signed in now!");
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // Failed to connect
                System.Console.WriteLine("Socket Error: {0}", e.Message);
                throw;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("ERROR: {0}", e.Message);
                throw;
            }
            // Reached only after the "~$" prompt has been seen. Every early stop has already
            // returned false.
            return true;
        }

        protected void SwitchToSuperUser(ManualResetEvent stopEvent)
        {
            try
            {
                System.Console.WriteLine("Switch to super user");
                Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "Switch to SU.");

                // su is sent over the logged-in session. The same Password is then given to su, so
                // both accounts are expected to share it.
                SendCommand("su\n");

                // Each ReceiveData call blocks for one read. The loop ends when a chunk contains
                // "Password:" or the stop event is set.
                while (!ReceiveData().Contains("Password:"))
                {
                    System.Threading.Thread.Sleep(100);
                    if (stopEvent.WaitOne(0))
                    {
                        return;
                    }
                }

                System.Console.WriteLine("Got the password prompt: {0}");
                // logData is false, so the password bytes are not hex-dumped.
                SendCommand(this.Password, false);

                // "sc4#" is taken as the root prompt. A stop returns without error, which
                // ChangeScannerNIConfig detects with its own stop check.
                while (!ReceiveData().Contains("sc4#"))
                {
                    System.Threading.Thread.Sleep(100);
                    if (stopEvent.WaitOne(0))
                    {
                        return;
                    }
                }

                System.Console.WriteLine("Got the super user session prompt!");
                Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "Got the SU session prompt.");
            }
            catch (System.Net.Sockets.SocketException e)
            {
                System.Console.WriteLine("Socket Error: {0}", e.Message);
                throw;
            }
            catch (Exception e)
            {
                System.Console.WriteLine("ERROR: {0}", e.Message);
                throw;
            }
        }

        protected void ExecuteChangeIPAddressScript(string newIP, string newMask, string newGW)
        {
            Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "Execute script to change scanner NI settings: newIPAddr = {0}, newSnMask = {1}, newGateway = {2}.", newIP, newMask, newGW);

            this.ActionStatusInfo = "Execute changing NI settings script...";

            // This needs the session that ConnectToTelntServer opened and SwitchToSuperUser raised
            // to root.
            if (m_tcpClient == null || !m_tcpClient.Connected)
                throw new Exception("Internal Error!");

            string recd;
            // The script receives its arguments in the order IP, gateway, mask. The method's own
            // parameters list the mask before the gateway.
            string changeIPcmd = string.Format("sh {0} {1} {2} {3}", QuoteShellArgument(SC4ChangeIPScriptFilePath), QuoteShellArgument(newIP), QuoteShellArgument(newGW), QuoteShellArgument(newMask));

            SendCommand(changeIPcmd);
            // Only one read follows the command, so any script output arriving after it stays on
            // the stream for the next read.
            recd = ReceiveData();
            System.Console.WriteLine(string.Format("Script command result: {0}", recd));
        }

        /// <summary>
        /// Quotes a value as a single shell argument, dropping control characters.
        /// </summary>
        private static string QuoteShellArgument(string value)
        {
            // The result is always wrapped in single quotes. A null value gives ''.
            StringBuilder sb = new StringBuilder("'");
            if (value != null)
            {
                foreach (char c in value)
                {
                    // Control characters below space and DEL are dropped, so a newline in a value
                    // cannot end the command line.
                    if (c < ' ' || c == '\x7F')
                        continue;
                    // A single quote becomes '\'' (close, escaped quote, reopen). For example, a'b
                    // becomes 'a'\''b'.
                    if (c == '\'')
                        sb.Append("'\\''");
                    else
                        sb.Append(c);
                }
            }
            sb.Append('\'');
            return sb.ToString();
        }

        /// <summary>
        /// Gets curent (saved) scanner's NI/IP config: IPAddr, NetMask, and Gateway.
        /// </summary>
        public ScannerIPInfoClass GetScannerNIConfigInfo(string targetIPAddr, ManualResetEvent stopEvent)
        {
            this.ActionStatusInfo = "Get scanner IP address settings...";

            ScannerIPInfoClass info = null;

            try
            {
                if ((this.CurIPInfo.IpAddress != targetIPAddr) || (m_tcpClient == null || !m_tcpClient.Connected))
                {
                    // Connect to scanner's Telnet server
                    ConnectToTelntServer(targetIPAddr, stopEvent);
                }

                this.ActionProgress = 50;

                // A stop after connecting returns null. The finally block still disconnects.
                if (stopEvent.WaitOne(0))
                {
                    return null;
                }

                // Without an open connection, info stays null and progress is not set to 100.
                if (m_tcpClient != null && m_tcpClient.Connected)
                {
                    info = GetCurrentScannerIPInfo();
                    this.ActionProgress = 100;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                Disconnect();
            }

            // This is null when the call was stopped or no connection was open. Otherwise it holds
            // the values read from the config file.
            return info;
        }

        protected ScannerIPInfoClass GetCurrentScannerIPInfo()
        {
            ScannerIPInfoClass info = new ScannerIPInfoClass();

            if (m_tcpClient != null && m_tcpClient.Connected)
            {
                // The command is run without su. SendCommand's 500 ms pause gives the reply time
                // to arrive before DataAvailable is first tested.
                SendCommand("cat /etc/rc.d/rc.inet1.conf");

                // The reply is taken off the connection whole: a reader on the network stream reads
                // ahead, so the lines it held were lost once the connection had no more data, and
                // the prompt that ends the reply (no line end) could block it.
                StringBuilder reply = new StringBuilder();
                // Reading stops as soon as no bytes are buffered. If nothing has arrived yet, the
                // reply is empty and info keeps the values the new ScannerIPInfoClass starts with.
                while (m_clientStream.DataAvailable)
                {
                    reply.Append(ReceiveData());
                }
                TextReader reader = new StringReader(reply.ToString());

                string[] parts;

                Dictionary<string, string> dictKeyValuePairs = new Dictionary<string, string>();

                while (reader.Peek() >= 0)
                {
                    parts = reader.ReadLine().Split(new char[] { '=' });
                    // Only lines that split into exactly two parts on '=' are used, so a value
                    // containing '=' drops the whole line.
                    if (parts.Length == 2)
                    {
                        if (parts[0] == "SCANNER_IPADDR" ||
                            parts[0] == "SCANNER_NETMSK" ||
                            parts[0] == "SCANNER_GATEWY" ||
                            parts[0] == "IPADDR[0]" ||
                            parts[0] == "NETMASK[0]" ||
                            parts[0] == "GATEWAY")
                        {
                            // Dictionary.Add throws ArgumentException if the same key appears
                            // twice in the file.
                            dictKeyValuePairs.Add(parts[0], parts[1]);
                        }
                    }
                }
                reader.Close();

                string val = string.Empty;
                foreach (string key in dictKeyValuePairs.Keys)
                {
                    // Only these three keys fill info. The SCANNER_* entries are kept only as
                    // targets for the $ redirection below.
                    if (key == "IPADDR[0]" || key == "NETMASK[0]" || key == "GATEWAY")
                    {
                        // Deals with cases like: IPADDR[0]="169.254.169.249", NETMASK[0]="$IFCONFIG_NETMASK#169.254.169.249", GATEWAY="${SCANNER_GATEWY}"
                        val = dictKeyValuePairs[key].Trim();

                        // Resolve possible redirections
                        if (val.StartsWith("$"))
                        {
                            // Trim drops leading and trailing '$' only. Anything after '#' is cut
                            // off before the lookup, and a key that is not among the six collected
                            // keeps val as it is.
                            val = val.Trim(new char[] { '$' });
                            // For example, GATEWAY=$SCANNER_GATEWY with SCANNER_GATEWY="gw" looks
                            // up SCANNER_GATEWY and gets "gw" with its quotes still on.
                            string redirKey = val.Split(new char[] { '#' })[0].Trim();
                            if (dictKeyValuePairs.ContainsKey(redirKey))
                            {
                                val = dictKeyValuePairs[redirKey];
                            }
                        }

                        // Remove redundant characters
                        parts = val.Split('\"');
                        // The text between the first pair of double quotes is kept. For example,
                        // "gw" splits into "", gw, "" and becomes gw. An unquoted value stays as
                        // it is.
                        if (parts.Length > 1)
                        {
                            val = parts[1].Trim();
                        }

                        if (key == "IPADDR[0]")
                        {
                            info.IpAddress = val;
                        }
                        else if (key == "NETMASK[0]")
                        {
                            info.SubnetMask = val;
                        }
                        else if (key == "GATEWAY")
                        {
                            info.Gateway = val;
                        }
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Appends '\n' to the passed-in string.
        /// </summary>
        private int SendCommand(string commandStr, bool logData = true)
        {
            if (m_tcpClient == null || !m_tcpClient.Connected)
            {
                return -1;
            }

            // Append '\n' to the command string
            if (commandStr[commandStr.Length - 1] != '\n')
            {
                // Missing newlines are added, so callers may pass commands with or without one. An
                // empty string throws, because the last-character check reads index -1.
                commandStr += '\n';
            }
            byte[] bytes = new byte[2048];
            // The encoding is ASCII, so non-ASCII characters are sent as '?'.
            bytes = System.Text.Encoding.ASCII.GetBytes(commandStr);
            m_clientStream.Write(bytes, 0, bytes.Length);
            m_clientStream.Flush();

            if (logData)
            {
                System.Console.WriteLine(string.Format("Sent command/data: {0} bytes [{1}]", bytes.Length, GetByteHexString(bytes, 0, bytes.Length)));
            }
            else
            {
                System.Console.WriteLine(string.Format("Sent command/data: {0} bytes", bytes.Length));
            }

            // Every send waits half a second. Callers that test DataAvailable next depend on this
            // pause.
            System.Threading.Thread.Sleep(500);

            // Returns the number of bytes written, including the added newline, or -1 when no
            // connection is open.
            return bytes.Length;
        }

        public string ReceiveData()
        {
            string recd = string.Empty;

            byte[] bytes = new byte[4096];
            // One blocking read of up to 4096 bytes, so a reply may come back in pieces over
            // several calls. If the stream has ended, Read returns 0 and the result is an empty
            // string.
            int count = m_clientStream.Read(bytes, 0, bytes.Length);
            recd = System.Text.Encoding.ASCII.GetString(bytes, 0, count);

            // Print by byte
            System.Console.WriteLine(string.Format("Read: {0} bytes [{1}]", count, GetByteHexString(bytes, 0, count)));

            return recd;
        }

        /// <summary>
        /// Disconnects the client from the telnet server.
        /// </summary>
        public void Disconnect()
        {
            // Safe to call repeatedly. Only the client is checked, because the stream is always
            // set and cleared together with it.
            if (m_tcpClient == null)
            {
                return;
            }
            System.Console.WriteLine("Disconnected from SC4 server");

            m_clientStream.Close();
            m_tcpClient.Close();
            // Nulling both fields makes the next public call's connection check fail, which forces
            // a fresh connect and login.
            m_tcpClient = null;
            m_clientStream = null;

            Logger.Instance.Log("SmartCardUtils", LogMsg.LogScope.Utilities, LogMsg.LogLevel.Info, "Disconnected from SC4 server");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // The handler is read from the field twice, so the null check and the call each fetch
            // it separately.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
