// The Telnet side of the scanner stand-in: the instrument controller's Telnet service on port 23
// of the scanner address, as the program's "Update IP address" tool (SmartCardUtilsClass) uses it.
// Not a Telnet server or shell: it asks the options a Telnet service asks and takes the client's
// answers, logs in the controller's account (the anonymous one its file storage, stubs/InstrumentFtp,
// also serves, whose files are in /home/sc4), and runs the few commands an administrator gives
// there: su (the account's password), cat of /etc/rc.d/rc.inet1.conf, sh ipSetup/changeIP_ss
// <ip> <gateway> [<mask>], exit. The network settings start as the stand-in's own (its address,
// the loopback network's mask, no gateway) and are shown in that file; the change script's command
// (as root) writes the new ones into it, and the next read shows them. The controller takes them
// at its next start, so the stand-in goes on listening where it is.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ScannerStandIn
{
    internal class Telnet
    {
        public const int Port = 23;
        private const byte IAC = 255, DO = 253;
        private const string Account = "anonymous", Host = "sc4", Home = "/home/sc4";
        private const string ConfigFile = "/etc/rc.d/rc.inet1.conf", ChangeScript = "ipSetup/changeIP_ss";

        private readonly TcpListener m_Listener;
        private readonly object m_Lock = new object();
        private string m_IpAddress, m_NetMask, m_Gateway;
        private Thread m_Thread;
        private volatile bool m_Running;
        private TcpClient m_Client;

        public Telnet(IPAddress address)
        {
            m_Listener = new TcpListener(address, Port);
            m_IpAddress = address.ToString();
            m_NetMask = "255.0.0.0";
            m_Gateway = "";
        }

        public void Start()
        {
            m_Listener.Start();
            m_Running = true;
            m_Thread = new Thread(AcceptLoop) { IsBackground = true, Name = "StandInTelnet" };
            m_Thread.Start();
        }

        public void Stop()
        {
            m_Running = false;
            m_Listener.Stop();
            TcpClient client = m_Client;
            if (client != null)
                client.Close();
            m_Thread.Join(2000);
        }

        private void AcceptLoop()
        {
            while (m_Running)
            {
                try
                {
                    using (m_Client = m_Listener.AcceptTcpClient())
                        Session(m_Client.GetStream());
                }
                catch (IOException) { }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
                m_Client = null;
            }
        }

        private void Session(NetworkStream stream)
        {
            Negotiate(stream, 24, 32, 35, 39);      // terminal type, speed, X display, environment
            Negotiate(stream, 31, 33);              // window size, flow control
            string password;
            while (true)
            {
                Write(stream, "\r\n" + Host + " login: ");
                string user = ReadLine(stream);
                Write(stream, "Password: ");
                password = ReadLine(stream);
                if (user == null || password == null)
                    return;
                if (user == Account)
                    break;
                Write(stream, "\r\nLogin incorrect\r\n");
            }
            bool root = false;
            Write(stream, "\r\n" + Prompt(root));
            string line;
            while ((line = ReadLine(stream)) != null)
            {
                List<string> words = Words(line);
                string output = "";
                if (words.Count == 0)
                {
                }
                else if (words[0] == "su" && words.Count == 1)
                {
                    Write(stream, "Password: ");
                    if (ReadLine(stream) == password)
                        root = true;
                    else
                        output = "su: Authentication failure\r\n";
                }
                else if (words[0] == "exit" || words[0] == "logout")
                {
                    if (!root)
                        return;
                    root = false;
                }
                else if (words[0] == "cat" && words.Count == 2)
                    output = words[1] == ConfigFile ? ConfigText() : "cat: " + words[1] + ": No such file or directory\r\n";
                else if (words[0] == "sh" && words.Count >= 4 && words[1] == ChangeScript)
                {
                    // the script rewrites the SCANNER_ settings (the mask only when given) and
                    // copies the file over the old one, which only root may do
                    if (!root)
                        output = "cp: cannot create regular file '" + ConfigFile + "': Permission denied\r\n";
                    else
                        lock (m_Lock)
                        {
                            m_IpAddress = words[2];
                            m_Gateway = words[3];
                            if (words.Count > 4)
                                m_NetMask = words[4];
                        }
                }
                else
                    output = "-sh: " + words[0] + ": command not found\r\n";
                Write(stream, output + Prompt(root));
            }
        }

        private static string Prompt(bool root)
        {
            return root ? "root@" + Host + ":" + Home + "# " : Account + "@" + Host + ":~$ ";
        }

        /// <summary>Asks the client to use the options and takes its answer to each (3 bytes).</summary>
        private static void Negotiate(NetworkStream stream, params byte[] options)
        {
            byte[] request = new byte[3 * options.Length];
            for (int i = 0; i < options.Length; i++)
            {
                request[3 * i] = IAC;
                request[3 * i + 1] = DO;
                request[3 * i + 2] = options[i];
            }
            stream.Write(request, 0, request.Length);
            for (int n = 0; n < request.Length; n++)
                if (stream.ReadByte() < 0)
                    throw new IOException("client gone");
        }

        /// <summary>A line the client typed (without its line end); null when the client has gone.</summary>
        private static string ReadLine(NetworkStream stream)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r' && b != 0)
                    line.Append((char)b);
            return b < 0 ? null : line.ToString();
        }

        private static void Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The words of a command line: blanks separate, single quotes and backslashes quote.</summary>
        private static List<string> Words(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == ' ' || c == '\t')
                {
                    if (word != null)
                        words.Add(word.ToString());
                    word = null;
                    continue;
                }
                if (word == null)
                    word = new StringBuilder();
                if (c == '\'')
                {
                    int end = line.IndexOf('\'', i + 1);
                    if (end < 0)
                        end = line.Length;
                    word.Append(line, i + 1, end - i - 1);
                    i = end;
                }
                else if (c == '\\' && i + 1 < line.Length)
                    word.Append(line[++i]);
                else
                    word.Append(c);
            }
            if (word != null)
                words.Add(word.ToString());
            return words;
        }

        /// <summary>The network configuration file with the current settings.</summary>
        private string ConfigText()
        {
            string[] lines;
            lock (m_Lock)
                lines = new[] {
                    "# " + ConfigFile,
                    "#",
                    "# Network settings of the scanner's controller, read by /etc/rc.d/rc.inet1 when the",
                    "# controller starts: a change takes effect at the next start.",
                    "# The scanner's own address, mask and gateway are the SCANNER_ settings; the interface",
                    "# settings below refer to them. " + ChangeScript + " rewrites them.",
                    "",
                    "SCANNER_IPADDR=\"" + m_IpAddress + "\"",
                    "SCANNER_NETMSK=\"" + m_NetMask + "\"",
                    "SCANNER_GATEWY=\"" + m_Gateway + "\"",
                    "",
                    "# =============================================================================",
                    "",
                    "# Config information for eth0 (the scanner's network port):",
                    "IPADDR[0]=$SCANNER_IPADDR",
                    "NETMASK[0]=$SCANNER_NETMSK",
                    "USE_DHCP[0]=\"no\"",
                    "DHCP_HOSTNAME[0]=\"\"",
                    "",
                    "# Config information for eth1 (not used):",
                    "IPADDR[1]=\"\"",
                    "NETMASK[1]=\"\"",
                    "USE_DHCP[1]=\"\"",
                    "DHCP_HOSTNAME[1]=\"\"",
                    "",
                    "# Default gateway IP address:",
                    "GATEWAY=$SCANNER_GATEWY",
                    "",
                    "# Change this to \"yes\" for debugging output to stdout.",
                    "DEBUG_ETH_UP=\"no\"",
                    "",
                };
            return string.Join("\r\n", lines);
        }
    }
}
