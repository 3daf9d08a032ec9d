// The JTag side of the scanner stand-in: the DSP's JTag port to the CPLDs of the instrument's
// boards (autoloader, driver, PSD, laser), as the host's JTag player (DSPInstrClass) drives it.
// Not a device programmer: it takes the XSVF (serial vector format) file the host sends in data
// blocks, steps through its commands as a player does, reports progress, mode and errors in the
// DSP's JTag status words, and keeps per board what the last complete file programmed: the
// identity (IDCODE) and usercode the file verifies. A usercode read answers from that; a board
// never programmed reads blank (all ones). The JTag commands reach it from StandIn's dispatch.
using System;
using System.Collections.Generic;
using JT = Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.JTag;

namespace ScannerStandIn
{
    internal class JTag
    {
        public const int ParamClass = (int)JT.PC.PCJTagCtrl;

        // the CPLDs' 8-bit instructions whose data shifts read the identity and the usercode
        private const int IdCodeInstruction = 0xFE, UserCodeInstruction = 0xFD;
        private const uint Blank = 0xFFFFFFFF;

        private readonly object m_Lock = new object();
        private readonly Dictionary<int, uint[]> m_Boards = new Dictionary<int, uint[]>();   // device: IDCODE, usercode
        private int m_Mode = (int)JT.JTagModes.ModeIdle, m_Device = (int)JT.JTagDevice.DevNone;
        private int m_Error = (int)JT.JTagExecErrorCodes.NoError;
        private uint m_TargetId, m_TargetUserCode;

        // the file of the current session and the player's place in it
        private readonly List<byte> m_Data = new List<byte>();
        private int m_BlockLength, m_Received, m_Played, m_SdrBytes, m_DataMaskBits, m_Instruction;
        private uint m_FileId, m_FileUserCode;

        /// <summary>One JTag control command: its payload (class, parameter id, then the values).</summary>
        public void Apply(byte[] payload)
        {
            int id = BitConverter.ToInt32(payload, 4);
            int value = payload.Length >= 12 ? BitConverter.ToInt32(payload, 8) : 0;
            lock (m_Lock)
            {
                if (id == (int)JT.JTagCtrl.JTagSelect)
                    Select(value);
                else if (id == (int)JT.JTagCtrl.JTagReadUsercode)
                {
                    Read(value);
                    m_Mode = (int)JT.JTagModes.ModeIdle;
                }
                else if (id == (int)JT.JTagCtrl.JTagDataBlockLength)
                    m_BlockLength = value;
                else if (id == (int)JT.JTagCtrl.JTagDataBlock && m_Mode == (int)JT.JTagModes.ModeRdyForBlock)
                {
                    // the block's words carry the file's bytes in order; the announced length says how many count
                    int n = Math.Min(m_BlockLength, payload.Length - 8);
                    for (int i = 0; i < n; i++)
                        m_Data.Add(payload[8 + i]);
                    m_Received += n;
                    while (Step())
                    {
                    }
                }
            }
        }

        /// <summary>The JTag status words.</summary>
        public List<KeyValuePair<int, uint>> Snapshot()
        {
            lock (m_Lock)
                return new List<KeyValuePair<int, uint>> {
                    new KeyValuePair<int, uint>((int)JT.JTagMode.DspJTagMode, (uint)m_Mode),
                    new KeyValuePair<int, uint>((int)JT.JTagParams.JTagCurSelDevice, (uint)m_Device),
                    new KeyValuePair<int, uint>((int)JT.JTagParams.JTagTargetDevice, m_TargetId),
                    new KeyValuePair<int, uint>((int)JT.JTagParams.JTagTargetCPLDUserCode, m_TargetUserCode),
                    new KeyValuePair<int, uint>((int)JT.JTagParams.JTagDspReceived, (uint)m_Received),
                    new KeyValuePair<int, uint>((int)JT.JTagParams.JTagXsvfProgSent, (uint)m_Played),
                    new KeyValuePair<int, uint>((int)JT.JTagExecErrors.XsvfErrorCode, (uint)m_Error),
                };
        }

        /// <summary>Selecting a board opens a session that waits for the file's blocks; None ends it.</summary>
        private void Select(int device)
        {
            m_Device = device;
            m_Data.Clear();
            m_Received = m_Played = m_SdrBytes = m_DataMaskBits = 0;
            m_Instruction = -1;
            m_Error = (int)JT.JTagExecErrorCodes.NoError;
            if (device == (int)JT.JTagDevice.DevNone)
            {
                m_Mode = (int)JT.JTagModes.ModeIdle;
                return;
            }
            Read(device);
            m_FileId = m_TargetId;
            m_FileUserCode = Blank;
            m_Mode = (int)JT.JTagModes.ModeRdyForBlock;
        }

        private void Read(int device)
        {
            uint[] board;
            if (!m_Boards.TryGetValue(device, out board))
                board = new uint[] { 0, Blank };
            m_TargetId = board[0];
            m_TargetUserCode = board[1];
        }

        /// <summary>
        /// Plays the next XSVF command if all its bytes are in; false when it must wait for the
        /// next block or the file has ended (complete: the board now holds it) or failed.
        /// </summary>
        private bool Step()
        {
            int p = m_Played;
            if (p >= m_Data.Count)
                return false;
            int cmd = m_Data[p++];
            int n;
            switch (cmd)
            {
                case 0x00:  // XCOMPLETE
                    m_Boards[m_Device] = new uint[] { m_FileId, m_FileUserCode };
                    Read(m_Device);
                    m_Played = p;
                    m_Mode = (int)JT.JTagModes.ModeIdle;
                    return false;
                case 0x02:  // XSIR: length in bits, instruction
                case 0x15:  // XSIR2: 2-byte length
                    int lengthBytes = cmd == 0x02 ? 1 : 2;
                    if (p + lengthBytes > m_Data.Count)
                        return false;
                    n = ((int)Value(p, lengthBytes) + 7) / 8;
                    if (p + lengthBytes + n > m_Data.Count)
                        return false;
                    m_Instruction = (int)Value(p + lengthBytes, n);
                    p += lengthBytes + n;
                    break;
                case 0x08:  // XSDRSIZE: data shift length in bits
                    if (p + 4 > m_Data.Count)
                        return false;
                    m_SdrBytes = ((int)Value(p, 4) + 7) / 8;
                    p += 4;
                    break;
                case 0x01: case 0x03: case 0x0C: case 0x0D: case 0x0E:  // XTDOMASK, XSDR, XSDRB/C/E
                    if (p + m_SdrBytes > m_Data.Count)
                        return false;
                    p += m_SdrBytes;
                    break;
                case 0x09: case 0x0F: case 0x10: case 0x11:  // XSDRTDO, XSDRTDOB/C/E: data in, data expected out
                    if (p + 2 * m_SdrBytes > m_Data.Count)
                        return false;
                    // what the file expects to read back is what the board holds once programmed
                    if (m_Instruction == IdCodeInstruction)
                        m_FileId = Value(p + m_SdrBytes, m_SdrBytes);
                    else if (m_Instruction == UserCodeInstruction)
                        m_FileUserCode = Value(p + m_SdrBytes, m_SdrBytes);
                    p += 2 * m_SdrBytes;
                    break;
                case 0x0A:  // XSETSDRMASKS: address mask, data mask
                    if (p + 2 * m_SdrBytes > m_Data.Count)
                        return false;
                    m_DataMaskBits = 0;
                    for (int i = p + m_SdrBytes; i < p + 2 * m_SdrBytes; i++)
                        for (int b = m_Data[i]; b != 0; b >>= 1)
                            m_DataMaskBits += b & 1;
                    p += 2 * m_SdrBytes;
                    break;
                case 0x0B:  // XSDRINC: start data, count, then count data pieces of the mask's size
                    if (p + m_SdrBytes + 1 > m_Data.Count)
                        return false;
                    n = m_SdrBytes + 1 + m_Data[p + m_SdrBytes] * ((m_DataMaskBits + 7) / 8);
                    if (p + n > m_Data.Count)
                        return false;
                    p += n;
                    break;
                case 0x04:  // XRUNTEST
                    if (p + 4 > m_Data.Count)
                        return false;
                    p += 4;
                    break;
                case 0x07: case 0x12: case 0x13: case 0x14:  // XREPEAT, XSTATE, XENDIR, XENDDR
                    if (p + 1 > m_Data.Count)
                        return false;
                    p += 1;
                    break;
                case 0x17:  // XWAIT: wait state, end state, microseconds
                    if (p + 6 > m_Data.Count)
                        return false;
                    p += 6;
                    break;
                case 0x16:  // XCOMMENT: text up to a zero byte
                    n = m_Data.IndexOf(0, p);
                    if (n < 0)
                        return false;
                    p = n + 1;
                    break;
                default:
                    m_Error = (int)JT.JTagExecErrorCodes.ErrorJTagXsvfIllegalCmd;
                    m_Mode = (int)JT.JTagModes.ModeError;
                    return false;
            }
            m_Played = p;
            return true;
        }

        /// <summary>The big-endian value of n bytes (its low 32 bits).</summary>
        private uint Value(int p, int n)
        {
            uint v = 0;
            for (int i = p; i < p + n; i++)
                v = (v << 8) | m_Data[i];
            return v;
        }
    }
}
