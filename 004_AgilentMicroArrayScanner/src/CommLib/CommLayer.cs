/*
 * Keeps one shared TCP connection to the instrument or simulator and moves raw bytes over it.
 * Connect stores the address and port, and RetryConnection then connects. On connect it reads the
 * newline-terminated version hash line that the server sends. After connecting, SetupReader must
 * run before Read or ClearStream, because both use the reader it creates. DataAvaliable, Read,
 * ClearStream and WriteBinary each check the connection first, and their errors set the static
 * CommunicationFailure flag and are logged under codes whose texts BuildLogMsgs registers. Read
 * rethrows its errors and the others swallow them; TryTcpConnection probes an address with a
 * throwaway client when no connection is held.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.CommLayer.CommMsgs;
using Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.CommLib
{
    /// Section that supports the network communication with the Host PC Simulator 
    /// software. Abstracts clients from using TCP/IP.

    public class CommLayer
    {
        /// <summary>
        /// Created eagerly by the static initializer, so every caller shares one connection,
        /// address, port and reader; the private constructor keeps anyone from making a second
        /// instance.
        /// </summary>
        private static CommLayer m_Instance = new CommLayer();
        public static CommLayer Instance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// Static and shared by all callers. Any error caught in SetupReader, DataAvaliable, Read,
        /// ClearStream or WriteBinary sets it to true, and only the constructor and a successful
        /// RetryConnection set it back to false.
        /// </summary>
        public static bool CommunicationFailure { get; private set; }

        /// <summary>
        /// Set to false just before each write in WriteBinary and to the socket's Connected state
        /// after the flush; the constructor starts it as true.
        /// </summary>
        private bool m_lastCommConnect = true;
        /// <summary>
        /// Checks only that a TcpClient and its socket object exist, without sending anything or
        /// asking the remote end.
        /// </summary>
        public bool IsConnected()
        {
            bool connected = false;
            if (m_Connection != null && m_Connection.Client != null)
            {
                connected = true;
            }
            return connected;
        }
        private TcpClient m_Connection;
        private string m_IpAddress;
        /// <summary>
        /// Holds the line the server sent right after connecting; it is empty until RetryConnection
        /// reads one, and again after Disconnect.
        /// </summary>
        private string m_ScanServerVersionHash = string.Empty;

        /// <summary>
        /// Created by SetupReader over the connection's stream and used by Read and ClearStream, so
        /// SetupReader has to run after each Connect before those are called.
        /// </summary>
        private BinaryReader m_StreamReader;
        private int m_Port;

        public string ScanServerVersionHash
        { 
            get
            {
                return m_ScanServerVersionHash; 
            }
        }
        private CommLayer()
        {
            m_lastCommConnect = true;
            CommunicationFailure = false;
        }

        /// <summary>
        /// Stores the target that RetryConnection reads; if every attempt fails, the caller gets a
        /// ScannerException with the ConnectFailure code.
        /// </summary>
        public void Connect(string ipaddress, int port)
        {
            m_IpAddress = ipaddress;
            m_Port = port;
            RetryConnection();
        }

        /// <summary>
        /// Helper function to try creating a TCP connection given a IP Address and port.
        /// This is a simple detection method.  Used to quickly test for connections.
        /// </summary>
        /// <param name="IpAddress">IP Address</param>
        /// <param name="Port">IP Port</param>
        /// <returns>Server version hash</returns>
        public string TryTcpConnection(string IpAddress, int Port)
        {
            // When a connection is already held, no probe is made and the hash cached from that
            // connection is returned instead.
            if (m_Connection == null)
            {
                try
                {
                    // IPAddress.Parse accepts only a literal address, not a host name; a parse
                    // error is caught below and wrapped the same way as a connect error.
                    System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(IpAddress);
                    using (TcpClient client = new TcpClient())
                    {
                        client.Connect(ipAddress, Port);
                        // The hash line is read only if bytes are already waiting, so this pause
                        // gives the server time to send it; without the pause the probe could
                        // return an empty string.
                        Thread.Sleep(500);
                        string version = GetServerVersionHash(client.GetStream());
                        // The probe socket is shut down in both directions before the using block
                        // disposes the client.
                        client.Client.Shutdown(SocketShutdown.Both);
                        client.Client.Disconnect(false);
                        return version;
                    }
                }
                catch (Exception ex)
                {
                    throw new ScannerException((int)Errors.ConnectTryTcp, ex);
                }
            }
            return ScanServerVersionHash;
        }

        /// <summary>
        /// Reads one char at a time until a newline, which is dropped: the bytes "ab12\n" give
        /// "ab12". If no bytes are waiting when it is called, nothing is read and an empty string
        /// comes back.
        /// </summary>
        private string GetServerVersionHash(NetworkStream stream)
        {
            string version = string.Empty;
            if (stream.DataAvailable)
            {
                // The reader is left undisposed because disposing it would close the network
                // stream that the connection goes on using.
                BinaryReader binaryReader = new BinaryReader(stream);
                try
                {
                    StringBuilder serverHashString = new StringBuilder();
                    char x = binaryReader.ReadChar();

                    while (x != '\n')
                    {
                        serverHashString.Append(x);
                        x = binaryReader.ReadChar();
                    }
                    version = serverHashString.ToString();
                }
                catch (EndOfStreamException)
                {
                    // when simulator or ssc shuts down
                }
                catch
                {
                    throw;
                }
            }
            return version;
        }

        /// <summary>
        /// Helper method to retry a TCP connection logic.
        /// Waits 200 millisecs after connecting before reading the server version hash.
        /// Attempts the connection 2 times before failing.
        /// </summary>
        private void RetryConnection()
        {
            // The finally block updates CommunicationFailure on every exit: when the loop returns,
            // when it gives up, or when an unexpected exception escapes.
            try
            {
                int retryAttempts = 2;
                // Splits the configured connection time-out, given in seconds, across the
                // attempts: 10.0 s gives (int)10000.0 / 2 = 5000 ms between tries.
                int waitInterval = (int)(ScannerTimeOut.Instance.Connection * 1000.0) / retryAttempts;
                while (retryAttempts > 0)
                {
                    try
                    {
                        System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(m_IpAddress);
                        // Each attempt makes a new TcpClient, replacing the one left by a failed
                        // try.
                        m_Connection = new TcpClient();
                        m_Connection.Connect(ipAddress, m_Port);
                        // Same pause as in TryTcpConnection, so the hash line has arrived before
                        // GetServerVersionHash checks for data.
                        Thread.Sleep(200);
                        m_ScanServerVersionHash = GetServerVersionHash(m_Connection.GetStream());
                        return;
                    }
                    catch (SocketException ex)
                    {
                        string msg = ex.Message;
                        retryAttempts--;

                        Logger.Instance.Log((int)Errors.ConnectRetry, m_IpAddress, m_Port);
                        // There is no sleep after the last failure, so with two attempts exactly
                        // one wait of waitInterval happens before the ScannerException below.
                        if (retryAttempts > 0)
                        {
                            Thread.Sleep(waitInterval);
                        }
                    }
                }
                throw new ScannerException((int)Errors.ConnectFailure, m_IpAddress, m_Port);
            }
            finally
            {
                // Connected reflects the outcome of the last socket operation, so a client that
                // never connected leaves the flag set to true.
                CommunicationFailure = (m_Connection == null || m_Connection.Connected == false);
            }
        }

        /// <summary>
        /// Helper method to detect if the connection has been disconnected
        /// </summary>
        /// <returns></returns>
        private bool IsConnectionAlive()
        {
            // Like IsConnected, this checks only that the objects exist; when they do not, it logs
            // LostConnectionFailure, so each caller below adds one such log entry per call while
            // disconnected.
            bool connectionAlive = false;
            if (m_Connection != null && m_Connection.Client != null)
            {
                connectionAlive = true;
            }

            if (!connectionAlive)
            {
                Logger.Instance.Log((int)Errors.LostConnectionFailure);
            }
            return connectionAlive;
        }

        public void Disconnect()
        {
            try
            {
                if (m_Connection == null)
                {
                    return;
                }
                // A connected socket is shut down and disconnected, while a client that never
                // connected, or has dropped, is only closed; both paths then reset the fields so
                // the next Connect starts fresh.
                if (m_Connection.Connected)
                {
                    m_Connection.Client.Shutdown(SocketShutdown.Both);
                    m_Connection.Client.Disconnect(false);
                }
                else
                {
                    m_Connection.Close();
                }
                m_ScanServerVersionHash = string.Empty;
                m_Connection = null;
            }
            // If you shut down and disconnect the remote host,
            // the simulator reacts with an exception regardless.
            catch (System.Exception)
            {
                Logger.Instance.Log((int)Errors.DisconnectError);
            }
        }

        /// <summary>
        /// Prepares for a series of reads of data from the connection
        /// </summary>
        public void SetupReader()
        {
            try
            {
                // GetStream throws when the client is not connected; the catches turn that into a
                // logged CommunicationFailure and leave m_StreamReader as it was.
                NetworkStream stream = m_Connection.GetStream();
                m_StreamReader = new BinaryReader(stream);
            }
            catch (SocketException socketException)
            {
                CommunicationFailure = true;
                Logger.Instance.Log((int)Errors.UnknownConnectionFailure, socketException);
            }
            catch(System.IO.IOException ioException)
            {
                // when simulator / ssc shuts down
                if (ioException.GetType() != typeof(System.IO.EndOfStreamException))
                {
                    Logger.Instance.Log((int)Errors.UnknownConnectionFailure, ioException);
                }
                // Set for every IOException; EndOfStreamException, which marks a peer that shut
                // down, is exempt only from logging. GetType compares exact types, so other
                // IOException subclasses are still logged, and the same rule repeats in
                // DataAvaliable, Read and ClearStream.
                CommunicationFailure = true;
            }
            catch (Exception ex)
            {
                CommunicationFailure = true;
                Logger.Instance.Log((int)Errors.UnknownConnectionFailure, ex);
            }
        }

        /// <summary>
        /// Returns the number of bytes available for read
        /// </summary>
        public int DataAvaliable()
        {
            // Returns 0 both when nothing is waiting and when the connection is missing or failed;
            // callers can tell these apart only through CommunicationFailure.
            int data = 0;
            try
            {
                if (IsConnectionAlive())
                {
                    data = m_Connection.Available;
                }
            }
            catch (SocketException socketException)
            {
                CommunicationFailure = true;
                Logger.Instance.Log((int)Errors.UnknownConnectionFailure, socketException);
            }
            catch (System.IO.IOException ioException)
            {
                // when simulator / ssc shuts down
                if (ioException.GetType() != typeof(System.IO.EndOfStreamException))
                {
                    Logger.Instance.Log((int)Errors.UnknownConnectionFailure, ioException);
                }
                CommunicationFailure = true;
            }
            catch (Exception ex)
            {
                CommunicationFailure = true;
                Logger.Instance.Log((int)Errors.UnknownConnectionFailure, ex);
            }
            return data;
        }

        /// <summary>
        /// Reads bytes from the connection
        /// </summary>
        /// <param name="offset">Zero-based byte offset</param>
        /// <param name="len">Number of bytes to read</param>
        /// <returns>Number of bytes actually read</returns>
        public int Read(byte[] buffer, int offset, int len)
        {
            int bytesRead = 0;
            try
            {
                // With no connection, nothing is read and 0 comes back; unlike the other methods
                // here, errors set the flag, are logged and are then rethrown.
                if (IsConnectionAlive())
                {
                    // BinaryReader.Read may return fewer than len bytes, or 0 at end of stream, so
                    // callers must loop on the returned count.
                    bytesRead = m_StreamReader.Read(buffer, offset, len);
                }
            }
            catch (SocketException socketException)
            {
                CommunicationFailure = true;
                Logger.Instance.Log((int)Errors.RecvException,
                    "SocketException", socketException.Message);
                throw;
            }
            catch (System.IO.IOException ioException)
            {
                // when simulator / ssc shuts down, we get "System.IO.EndOfStreamException"
                if (ioException.GetType() != typeof(System.IO.EndOfStreamException))
                {
                    Logger.Instance.Log((int)Errors.RecvException,
                        "IOException", ioException.Message);
                }
                CommunicationFailure = true;
                throw;
            }
            catch (Exception ex)
            {
                CommunicationFailure = true;
                Logger.Instance.Log((int)Errors.RecvException,
                    "Exception", ex.Message);
                // In this general case the error is recorded twice, once through Logger and once
                // through ScannerException.Log, before it is rethrown.
                ScannerException.Log((int)Errors.RecvException, ex, "Exception", ex.Message);
                throw;
            }
            return bytesRead;
        }

        public void ClearStream()
        {
            try
            {
                if (IsConnectionAlive())
                {
                    // Discards exactly the bytes the socket reports as buffered at this moment;
                    // data that arrives during the call stays for the next read.
                    m_StreamReader.ReadBytes(m_Connection.Client.Available);
                }
            }
            catch (SocketException socketException)
            {
                CommunicationFailure = true;
                Logger.Instance.Log((int)Errors.UnknownConnectionFailure, socketException);

            }
            catch (System.IO.IOException ioException)
            {
                // when simulator / ssc shuts down
                if (ioException.GetType() != typeof(System.IO.EndOfStreamException))
                {
                    Logger.Instance.Log((int)Errors.RecvException, ioException);
                }
                CommunicationFailure = true;
            }
            catch (Exception ex)
            {
                CommunicationFailure = true;
                Logger.Instance.Log((int)Errors.UnknownConnectionFailure, ex);
            }
        }

        /// <summary>
        /// Transfers TCP data from host PC to Simulator/Scanner.
        /// </summary>
        /// <param name="binaryData">byte stream of data to transfer from host PC to Simulator/Scanner.</param>
        public void WriteBinary(byte[] binaryData)
        {
            try
            {
                if (IsConnectionAlive())
                {
                    // If the write throws, the flag stays false, because the catches below do not
                    // reset it.
                    m_lastCommConnect = false;
                    // A fresh writer wraps the shared stream on each call and is not disposed,
                    // since disposing would close the stream. Write(byte[]) sends the bytes as
                    // they are with no length prefix, and Flush pushes them out before Connected
                    // is read back.
                    BinaryWriter binaryWriter = new BinaryWriter(m_Connection.GetStream());
                    binaryWriter.Write(binaryData);
                    binaryWriter.Flush();
                    m_lastCommConnect = m_Connection.Connected;
                }
            }
            catch (SocketException socketException)
            {
                // Send errors are logged and swallowed; the caller learns of them only through
                // CommunicationFailure.
                CommunicationFailure = true;
                Logger.Instance.Log((int)Errors.SendException, socketException);
            }
            catch (Exception ex)
            {
                CommunicationFailure = true;
                Logger.Instance.Log((int)Errors.SendException, ex);
            }

        }

        /// <summary>
        /// Constructs log message objects for each log
        /// message supported by the logging mechanism.</summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            // Registers a text for each code in the CommMsgs Errors enum. The {0}:{1} slots
            // receive the address and port that RetryConnection logs and throws, and
            // RecvException's slots receive the exception kind and message passed by Read.
            const LogMsg.LogScope pc = LogMsg.LogScope.PC;
            const LogMsg.LogLevel log = LogMsg.LogLevel.Log;

            LogMsgs.Add(new LogMsg(log, pc, (int)Errors.ConnectRetry, "Retrying connection to '{0}:{1}'."));
            LogMsgs.Add(new LogMsg(log, pc, (int)Errors.ConnectFailure, "Connection to '{0}:{1}' failed ."));
            LogMsgs.Add(new LogMsg(log, pc, (int)Errors.SendException, "Send exception was thrown by socket."));
            LogMsgs.Add(new LogMsg(log, pc, (int)Errors.RecvException, "Receive exception was thrown by socket. ExceptionType:{0},ExceptionDetails:{1}"));
            LogMsgs.Add(new LogMsg(log, pc, (int)Errors.UnknownConnectionFailure, "Unknown exception was thrown by socket."));
            LogMsgs.Add(new LogMsg(log, pc, (int)Errors.LostConnectionFailure, "Connection to socket has been lost."));
            LogMsgs.Add(new LogMsg(log, pc, (int)Errors.DisconnectError, "Unknown error while disconnecting from instrument."));
            LogMsgs.Add(new LogMsg(log, pc, (int)Errors.ConnectTryTcp, "Failed to validate instrument TCP/IP connectivity."));

            // AlreadyConnected is registered at the Detailed level, while the other codes use Log.
            LogMsgs.Add(new LogMsg(LogMsg.LogLevel.Detailed, pc, (int)Errors.AlreadyConnected, "Connect failed: Already connected to instrument."));
        }
    }
}
