/*
 * Builds and reads the fixed 36-byte header, made of nine 32-bit words, that precedes each message
 * exchanged with the instrument; AtomType names the kind of message carried in word 1. Outgoing
 * headers are built from a type, a sequence number and a time, and receive their length word from
 * GetAtomHeader once the payload size is known. Incoming headers are copied from received bytes
 * and read back through the properties, using BitConverter and therefore the machine's byte order.
 */
using System;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.CommLib
{
    public enum AtomType
    {
        TypeNull = 0,
        Command = 800,
        Status = 801,
        RawData = 802,
        LineData = 803,
        TraceData = 804,
        ByteData = 805,
        SimulatorCommand = 806
    }

    /// <summary>
    /// Header of a message exchanged with the instrument.
    /// </summary>
    public class ScanAtom
    {
        /// <summary>
        /// Word 0 holds the length, 1 the type, 3 the sequence, 4 the seconds, 5 the milliseconds
        /// and 6 the subsequence; words 2, 7 and 8 stay zero when the header is built here.
        /// </summary>
        public const int HeaderLen = 9 * sizeof(int);
        private byte[] m_AtomHeader;

        public ScanAtom(AtomType type, Int32 sequence, TimeSpan TS)
        {
            m_AtomHeader = new byte[HeaderLen];

            BitConverter.GetBytes((Int32)type).CopyTo(m_AtomHeader, 1 * sizeof(Int32));
            BitConverter.GetBytes(sequence).CopyTo(m_AtomHeader, 3 * sizeof(Int32));
            // Only the Seconds part (0–59) and the Milliseconds part (0–999) are stored, so 1 min
            // 5.25 s is written as 5 and 250.
            BitConverter.GetBytes((UInt32)TS.Seconds).CopyTo(m_AtomHeader, 4 * sizeof(UInt32));
            BitConverter.GetBytes((UInt32)TS.Milliseconds).CopyTo(m_AtomHeader, 5 * sizeof(UInt32));
        }

        public ScanAtom(byte[] atomHeader)
        {
            m_AtomHeader = new Byte[HeaderLen];
            // Copies the first 36 bytes, so atomHeader must hold at least that many; later changes
            // to the source array do not affect this atom.
            Array.Copy(atomHeader, 0, m_AtomHeader, 0, HeaderLen);
        }

        /// (HeaderLen + LengthOfPayload) / 4 ie. words
        public Int32 Length
        {
            get
            {
                return BitConverter.ToInt32(m_AtomHeader, 0 * sizeof(Int32));
            }
        }

        public AtomType Type
        {
            get
            {
                return (AtomType)BitConverter.ToInt32(m_AtomHeader, 1 * sizeof(Int32));
            }
        }

        public UInt32 SequenceNumber
        {
            get
            {
                return BitConverter.ToUInt32(m_AtomHeader, 3 * sizeof(UInt32));
            }
        }

        public TimeSpan TS
        {
            get
            {
                return new TimeSpan(0, 0, 0, BitConverter.ToInt32(m_AtomHeader, 4 * sizeof(Int32)), BitConverter.ToInt32(m_AtomHeader, 5 * sizeof(Int32)));
            }
        }

        public UInt32 SubSequenceNumber
        {
            get
            {
                return BitConverter.ToUInt32(m_AtomHeader, 6 * sizeof(UInt32));
            }
        }

        public byte[] GetAtomHeader(int LengthOfPayload)
        {
            // the value written here depends on the length of the payload
            BitConverter.GetBytes((LengthOfPayload + HeaderLen) / (1 * sizeof(Int32))).CopyTo(m_AtomHeader, 0 * sizeof(Int32));
            // A 64-byte payload gives (64 + 36) / 4 = 25 words. The internal array itself is
            // returned, so a later call rewrites the same bytes.
            return m_AtomHeader;
        }
    }
}
