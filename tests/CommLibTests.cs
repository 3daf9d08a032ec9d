/*
 * Tests CommLib against a loopback peer that plays the device. The peer accepts one connection,
 * sends its opening line and a first status, then reads incoming atoms into a queue. Each test
 * configures the time-outs and points CommandMgr at the peer's port. It then drives traffic both
 * ways: commands out, acknowledgement and data atoms back. CommandMgr, HWStatus and AtomHandler
 * are shared singletons, so each test shuts CommandMgr down in a finally block.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;
using CommandMgrErrs = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.CommandMgr.Errs;
using Door = Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Door;
using Xunit;

/// <summary>
/// CommLib's CommandMgr, AtomHandler and HWStatus against a peer on 127.0.0.1 that plays the
/// device side of the wire format (version line, 36-byte atom headers, code/value pairs).
/// </summary>
[Collection("Instrument")]
public class CommLibTests
{
    /// <summary>
    /// Status codes the peer sends as code/value pairs. A command counts as acknowledged when a
    /// status carries its sequence under LastCmdID, and LastCmdResult carries the device's result
    /// for it.
    /// </summary>
    private const int LastCmdID = 0x7E010001, LastCmdResult = 0x7E010002;

    private class Peer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which Port reads back once the listener has
        /// started.
        /// </summary>
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        private NetworkStream m_Stream;
        public readonly BlockingCollection<int[]> Commands = new BlockingCollection<int[]>();
        public int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }

        public Peer()
        {
            m_Listener.Start();
            // The thread is a background thread so it cannot keep the test host alive. Its read
            // loop ends when closing the connection makes a read throw IOException.
            new Thread(() =>
            {
                m_Stream = m_Listener.AcceptTcpClient().GetStream();
                m_Stream.Write(new byte[] { (byte)'P', (byte)'\n' }, 0, 2);
                SendStatus(LastCmdID, 0, LastCmdResult, 0);
                BinaryReader reader = new BinaryReader(m_Stream);
                try
                {
                    while (true)
                    {
                        // The first word of each atom is its length in words, counting itself. It
                        // is kept at index 0 so the array indices match the header layout.
                        int words = reader.ReadInt32();
                        int[] atom = new int[words];
                        atom[0] = words;
                        for (int i = 1; i < words; i++)
                            atom[i] = reader.ReadInt32();
                        Commands.Add(atom);
                    }
                }
                catch (IOException) { }
            }) { IsBackground = true }.Start();
        }

        public void SendAtom(AtomType type, int subSequence, params int[] payload)
        {
            // The header is nine words, with the length at [0], the type at [1] and the
            // sub-sequence at [6]; the payload starts at [9]. A status with two pairs gives 9 + 4
            // = 13 words, which is 52 bytes.
            int[] words = new int[9 + payload.Length];
            words[0] = words.Length;
            words[1] = (int)type;
            words[6] = subSequence;
            payload.CopyTo(words, 9);
            byte[] bytes = words.SelectMany(BitConverter.GetBytes).ToArray();
            // The lock keeps atoms written from different threads from interleaving on the stream.
            lock (this)
                m_Stream.Write(bytes, 0, bytes.Length);
        }

        public void SendStatus(params int[] codeValuePairs)
        {
            SendAtom(AtomType.Status, 0, codeValuePairs);
        }

        /// <summary>
        /// Word 9 is the command's parameter class. Atoms of other classes are taken and dropped,
        /// and each take waits at most 5 s.
        /// </summary>
        public int[] NextCommand(int paramClass)
        {
            int[] atom;
            while (Commands.TryTake(out atom, 5000))
                if (atom[9] == paramClass)
                    return atom;
            throw new TimeoutException("no command atom " + paramClass);
        }

        public void Dispose()
        {
            m_Listener.Stop();
        }
    }

    private static void WaitForStatus(long atomsBefore)
    {
        // Polls up to 500 times at 10 ms, about 5 s, for the atom count to change. It returns
        // without error if it never does.
        for (int i = 0; i < 500 && HWStatus.Instance.NumAtomsReceived == atomsBefore; i++)
            Thread.Sleep(10);
    }

    private static void Connect(Peer peer)
    {
        // The time-outs stay 0 until ScannerTimeOut.Configure, and a 0 connection time-out fails
        // every acknowledgement wait.
        MemoryConfig timeOuts = new MemoryConfig();
        // Sets every time-out in ScannerTimeOutLexicon to 10.0.
        foreach (FieldInfo f in typeof(ScannerTimeOutLexicon).GetFields())
            timeOuts.Set(f.GetValue(null), 10.0);
        ScannerTimeOut.Instance.Configure(timeOuts);
        CommandMgr.Instance.Init("127.0.0.1", peer.Port);
        // ScannerException formats its text from the registered log messages.
        lock (LogMsgs.Msgs)
            if (!LogMsgs.Msgs.ContainsKey((int)CommandMgrErrs.CommandRejected))
                CommandMgr.BuildLogMsgs();
    }

    [Fact]
    public async Task CommandReachesThePeerAndOnlyItsAcknowledgementReleasesTheSender()
    {
        using (Peer peer = new Peer())
        {
            Connect(peer);
            try
            {
                Command home = new Command((int)Door.PC.PCMode);
                home.AddParameter((int)Door.Mode.Mode, (int)Door.Modes.ModeHome);
                Task send = Task.Run(() => CommandMgr.Instance.Send(home));

                int[] atom = peer.NextCommand((int)Door.PC.PCMode);
                // A command atom holds the 9 header words, the parameter class and one code/value
                // pair, which makes 12 words.
                Assert.Equal(new[] { 9 + 3, (int)AtomType.Command }, atom.Take(2));
                Assert.Equal(new[] { (int)Door.Mode.Mode, (int)Door.Modes.ModeHome }, atom.Skip(10));
                // Word 3 of the header holds the atom sequence that the acknowledgement must echo.
                int sequence = atom[3];
                Assert.Equal(CommandMgr.Instance.AtomSequence, sequence);

                // This acknowledgement names the previous sequence, so Send must still be blocked
                // after 500 ms.
                peer.SendStatus(LastCmdID, sequence - 1, LastCmdResult, 0);
                Assert.NotSame(send, await Task.WhenAny(send, Task.Delay(500)));
                peer.SendStatus(LastCmdID, sequence, LastCmdResult, 0);
                Assert.Same(send, await Task.WhenAny(send, Task.Delay(3000)));
                await send;

                // A non-zero result in the acknowledgement is the device refusing the command.
                send = Task.Run(() => CommandMgr.Instance.Send(home));
                sequence = peer.NextCommand((int)Door.PC.PCMode)[3];
                peer.SendStatus(LastCmdID, sequence, LastCmdResult, (int)Door.DSPExecErrorCodes.IllegalModeChange);
                Assert.Same(send, await Task.WhenAny(send, Task.Delay(3000)));
                await Assert.ThrowsAsync<ScannerException>(() => send);
            }
            finally
            {
                CommandMgr.Instance.ShutDown();
            }
        }
    }

    [Fact]
    public void StatusAndDataAtomsReachStatusValuesAndArmedBuffers()
    {
        using (Peer peer = new Peer())
        {
            Connect(peer);
            try
            {
                long atoms = HWStatus.Instance.NumAtomsReceived;
                peer.SendStatus(LastCmdResult, 0, (int)Door.Mode.Mode, (int)Door.Modes.ModeHold,
                    (int)Door.MoveParams.CurrentPosition, BitConverter.ToInt32(BitConverter.GetBytes(0.25f), 0));
                WaitForStatus(atoms);
                // A shorter status changes only the codes it carries.
                atoms = HWStatus.Instance.NumAtomsReceived;
                // This status carries only Mode, so CurrentPosition must keep its 0.25.
                peer.SendStatus((int)Door.Mode.Mode, (int)Door.Modes.ModeMove);
                WaitForStatus(atoms);

                Status status = new Status();
                Assert.True(HWStatus.Instance.GetStatus(status));
                Assert.Equal((int)Door.Modes.ModeMove, status.GetIntValue((int)Door.Mode.Mode));
                Assert.Equal(0.25f, status.GetFloatValue((int)Door.MoveParams.CurrentPosition));

                // A data series fills the armed buffer in order; sub-sequence 0 marks its end.
                byte[] buffer = new byte[16];
                ManualResetEvent ready = AtomHandler.Instance.ByteDataAtom.SetupForReceiving(buffer);
                // The payload words 1,2 and then 3,4 land back to back in the 16-byte buffer.
                peer.SendAtom(AtomType.ByteData, 1, 1, 2);
                peer.SendAtom(AtomType.ByteData, 0, 3, 4);
                Assert.True(ready.WaitOne(3000));
                Assert.Equal(new[] { 1, 2, 3, 4 }, Enumerable.Range(0, 4).Select(i => BitConverter.ToInt32(buffer, 4 * i)));

                // With no further status, a wait for status ticks ends at the connection time-out.
                Task wait = Task.Run(() => new HWTimeOut(2).WaitOnTicks());
                // Task.Wait wraps the failure of WaitOnTicks in an AggregateException. The 10 s
                // connection time-out set by Connect falls inside the 15 s limit.
                Assert.Throws<AggregateException>(() => wait.Wait(15000));
            }
            finally
            {
                // The armed data buffer is released before CommandMgr shuts the connection.
                AtomHandler.Instance.ByteDataAtom.CleanUp();
                CommandMgr.Instance.ShutDown();
            }
        }
    }
}
