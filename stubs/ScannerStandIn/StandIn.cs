// Part of ScannerStandIn, the stand-in for the scanner instrument's TCP scan server (see Program.cs):
// the TCP server, its atom wire format and the status loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ScannerStandIn
{
    /// <summary>
    /// The TCP side of the stand-in instrument: one host connection at a time on a loopback address (127.0.0.1 unless given) and port.
    /// On connect it writes the version line, then status atoms every 100 ms; every command atom
    /// is applied to the machine and acknowledged at once by a status atom carrying its sequence.
    /// Atoms: 9 little-endian int32 header words (length in words, type, 0, sequence, seconds,
    /// milliseconds, sub-sequence, 0, 0) and a payload of (code, value) pairs for commands/status.
    /// </summary>
    public class StandIn
    {
        private const int CommandAtom = 800, StatusAtom = 801, HeaderLen = 36, StatusPeriodMs = 100;

        private readonly Machine m_Machine;
        private readonly JTag m_JTag = new JTag();
        private readonly Telnet m_Telnet;
        private readonly string m_VersionLine;
        private readonly TcpListener m_Listener;
        private readonly object m_WriteLock = new object();
        private readonly DateTime m_Start = DateTime.Now;
        private Thread m_AcceptThread;
        private volatile bool m_Running;
        private TcpClient m_Client;
        private int m_Sequence;

        public StandIn(IPAddress address, int port, string versionLine, IEnumerable<int> occupiedSlots, IDictionary<int, string> barcodes, float? doorClosedPosition)
        {
            m_Machine = new Machine(occupiedSlots, barcodes, doorClosedPosition);
            m_VersionLine = versionLine;
            m_Listener = new TcpListener(address, port);
            m_Telnet = new Telnet(address);
        }

        public IPAddress Address { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Address; } }

        public int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }

        /// <summary>The host connections accepted so far (probes included).</summary>
        public int Connections { get; private set; }

        /// <summary>Someone puts a slide (barcode label or null) into an empty slot of the open cassette.</summary>
        public void InsertSlide(int slot, string barcode)
        {
            m_Machine.InsertSlide(slot, barcode);
        }

        public void Start()
        {
            m_Listener.Start();
            m_Running = true;
            m_AcceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "StandInAccept" };
            m_AcceptThread.Start();
            m_Telnet.Start();
        }

        public void Stop()
        {
            m_Running = false;
            m_Listener.Stop();
            TcpClient client = m_Client;
            if (client != null)
                client.Close();
            m_AcceptThread.Join(2000);
            m_Telnet.Stop();
        }

        private void AcceptLoop()
        {
            while (m_Running)
            {
                TcpClient client;
                try
                {
                    client = m_Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;     // listener stopped
                }
                m_Client = client;
                Connections++;
                Thread status = null;
                try
                {
                    NetworkStream stream = client.GetStream();
                    lock (m_WriteLock)
                    {
                        byte[] line = Encoding.ASCII.GetBytes(m_VersionLine + "\n");
                        stream.Write(line, 0, line.Length);
                        WriteStatus(stream);
                    }
                    status = new Thread(() => StatusLoop(client, stream)) { IsBackground = true, Name = "StandInStatus" };
                    status.Start();
                    ReadCommands(stream);
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                finally
                {
                    client.Close();
                    m_Client = null;
                    if (status != null)
                        status.Join(1000);
                }
            }
        }

        private void StatusLoop(TcpClient client, NetworkStream stream)
        {
            try
            {
                while (m_Running && client.Connected)
                {
                    Thread.Sleep(StatusPeriodMs);
                    m_Machine.Tick();
                    lock (m_WriteLock)
                        WriteStatus(stream);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        /// <summary>Reads command atoms until the host disconnects.</summary>
        private void ReadCommands(NetworkStream stream)
        {
            byte[] header = new byte[HeaderLen];
            while (m_Running && ReadFull(stream, header, HeaderLen))
            {
                int length = BitConverter.ToInt32(header, 0) * 4 - HeaderLen;
                int type = BitConverter.ToInt32(header, 4);
                int sequence = BitConverter.ToInt32(header, 12);
                if (length < 0)
                    return;
                byte[] payload = new byte[length];
                if (!ReadFull(stream, payload, length))
                    return;
                if (type != CommandAtom || length < 4)
                    continue;

                int paramClass = BitConverter.ToInt32(payload, 0);
                List<KeyValuePair<int, uint>> parameters = new List<KeyValuePair<int, uint>>();
                for (int o = 4; o + 8 <= length; o += 8)
                    parameters.Add(new KeyValuePair<int, uint>(BitConverter.ToInt32(payload, o), BitConverter.ToUInt32(payload, o + 4)));
                if (paramClass == JTag.ParamClass)
                {
                    m_JTag.Apply(payload);      // its data blocks are word arrays, not (code, value) pairs
                    parameters.Clear();
                }

                List<DataAtom> data = m_Machine.Apply(paramClass, parameters);
                m_Machine.Acknowledge(sequence);
                lock (m_WriteLock)
                {
                    WriteStatus(stream);
                    foreach (DataAtom atom in data)
                        WriteAtom(stream, atom.Type, atom.SubSequence, atom.Payload);
                }
            }
        }

        private static bool ReadFull(Stream stream, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    return false;
                read += n;
            }
            return true;
        }

        private void WriteStatus(Stream stream)
        {
            List<KeyValuePair<int, uint>> table = m_Machine.Snapshot();
            table.AddRange(m_JTag.Snapshot());
            byte[] payload = new byte[table.Count * 8];
            for (int i = 0; i < table.Count; i++)
            {
                BitConverter.GetBytes(table[i].Key).CopyTo(payload, i * 8);
                BitConverter.GetBytes(table[i].Value).CopyTo(payload, i * 8 + 4);
            }
            WriteAtom(stream, StatusAtom, 0, payload);
        }

        private void WriteAtom(Stream stream, int type, int subSequence, byte[] payload)
        {
            TimeSpan up = DateTime.Now - m_Start;
            int[] words = { (HeaderLen + payload.Length) / 4, type, 0, ++m_Sequence, up.Seconds, up.Milliseconds, subSequence, 0, 0 };
            byte[] atom = new byte[HeaderLen + payload.Length];
            for (int i = 0; i < words.Length; i++)
                BitConverter.GetBytes(words[i]).CopyTo(atom, i * 4);
            payload.CopyTo(atom, HeaderLen);
            stream.Write(atom, 0, atom.Length);
        }
    }
}
