using System;
using System.Net.Sockets;
using System.Net;
using System.IO;
using System.Threading;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class QATestLabInterface
    {
        private TcpListener tcpListener;
        private Socket clientSocket;
        private NetworkStream m_NetworkStream;
        private StreamWriter m_StreamWriter;
        private StreamReader m_StreamReader;

        /// <summary>
        /// Listens for a connection request from QATestLab system, allowing two minutes for connection request.
        /// </summary>
        public void WaitForConnect(String ip)
        {
            // Fixed port; the other side must connect to this port at the given address.
            int port = 1001;
            IPAddress localAddr = IPAddress.Parse(ip);
            tcpListener = new TcpListener(localAddr, port);
            tcpListener.Start();

            // Polls once a second, so the wait is about 120 seconds before giving up.
            int timeout = 0;
            while (!tcpListener.Pending())
            {
                Thread.Sleep(1000);
                timeout++;
                if (timeout > 120)
                {
                    tcpListener.Stop();
                    throw new ApplicationException("No connection request received from QALab");
                }
            }

            clientSocket = tcpListener.AcceptSocket();
            OpenStreams(clientSocket);
            // This greeting goes out right after accepting, before any command is read.
            m_StreamWriter.Write("Link Successful!");
            m_StreamWriter.Flush();
        }

        /// <summary>
        /// Waits for QATestLab to send a command for the scanner to take some action (i.e. get test parameters)
        /// </summary>
        /// <returns>Command String received.</returns>
        public String WaitForCommand()
        {
            int timeout = 0;
            do
            {
                // Polling DataAvailable avoids a blocking Read, so the timeout still applies.
                if (m_NetworkStream.DataAvailable)
                {
                    byte[] inputBuf = new byte[128];
                    // Returns at most 128 bytes from one read; a longer command or one split
                    // across packets arrives in pieces over several calls.
                    int numRead = m_NetworkStream.Read(inputBuf, 0, 128);
                    // Only the bytes actually read are decoded; the rest stays in the network
                    // stream, where DataAvailable still reports it.
                    String inputString = m_StreamReader.CurrentEncoding.GetString(inputBuf, 0, numRead);
                    return inputString;
                }
                else
                {
                    Thread.Sleep(1000);
                    timeout++;
                }

            } while (timeout <= 120);

            // On timeout the link is closed before throwing, so the caller must connect again.
            Disconnect();

            throw new ApplicationException("No command received from QALab");
        }

        /// <summary>
        /// Parses the data passed on the "DATA" command and puts data elements into a string array.
        /// </summary>
        /// <param name="str">String passed on the "DATA" command from QATestLab system.</param>
        /// <returns>String array of data elements.</returns>
        public string[] ParseDataCommand(String str)
        {
            // Skips the first five characters, the "DATA" keyword and one separator, then splits
            // on '|'. For example "DATA 1|2|3" gives "1", "2", "3". Input shorter than five
            // characters throws.
            return str.Substring(5).Split('|');
        }

        /// <summary>
        /// Sends a simple string of characters to the QATestLab system to acknowledge the receipt of a command.
        /// </summary>
        public void AcknowledgeCommand()
        {
            m_StreamWriter.Write("Getting EUT Data...");
            m_StreamWriter.Flush();
        }

        /// <summary>
        /// Sends the "READY" string to the QATestLab system to indicate scanner is ready to start scan
        /// </summary>
        public void SendReady()
        {
            m_StreamWriter.Write("READY");
            m_StreamWriter.Flush();
        }

        /// <summary>
        /// Sends the "OK!" string to the QATestLab system to indicate test point is complete.
        /// </summary>
        public void SendTestPointComplete()
        {
            m_StreamWriter.Write("OK!");
            m_StreamWriter.Flush();
        }

        /// <summary>
        /// Sends a data string to the QATestLab system.
        /// </summary>
        /// <param name="dataString">Data string sent to QATestLab system.</param>
        public void WriteData(String dataString)
        {
            m_StreamWriter.Write(dataString);
            m_StreamWriter.Flush();
        }

        /// <summary>
        /// Close local connection
        /// </summary>
        public void Disconnect()
        {
            // Streams are closed before the socket; calling this before WaitForConnect throws,
            // since the fields are still null.
            CloseStreams();
            clientSocket.Close();
            if (tcpListener != null)
            {
                tcpListener.Stop();
            }
        }

        /// <summary>
        /// Opens network streams to the QATestLab system.
        /// </summary>
        /// <param name="clientSocket">local socket</param>
        private void OpenStreams(Socket clientSocket)
        {
            m_NetworkStream = new NetworkStream(clientSocket);
            m_StreamWriter = new StreamWriter(m_NetworkStream);
            m_StreamReader = new StreamReader(m_NetworkStream);
        }

        /// <summary>
        /// Closes the network streams locally.
        /// </summary>
        private void CloseStreams()
        {
            m_StreamReader.Close();
            m_StreamWriter.Close();
            m_NetworkStream.Close();
        }
    }
}
