/*
 * Holds one caller's snapshot of scanner status: the constructor sizes StatusBuffer to
 * HWStatus.StatusBufferSize, and HWStatus.GetStatus fills it and sets BufferMap. Each getter
 * checks that the bytecode is a lexicon entry, a status item and of the matching kind. It then
 * decodes the 4 bytes at the offset the map gives. The static helpers split a 32-bit value into
 * single bits or bit ranges.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;
using Errs = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Status.Errs;

namespace Agilent.MicroArrayScanner.CommLib
{
    /// <summary>
    /// This class should be the only class exposed to any other part of the host software.
    /// All status update interactions are managed by this class and the lower level implementations 
    /// remain hidden from that point.
    /// </summary>
    public class Status
    {
        private ScannerLexicon m_Lex = ScannerLexicon.Instance;
        public byte[] StatusBuffer { get; set; }
        /// <summary>
        /// Null until GetStatus has filled this object, so the value getters need that call first.
        /// </summary>
        public Dictionary<int, int> BufferMap { get; set; }

        public Status()
        {
            StatusBuffer = new byte[HWStatus.Instance.StatusBufferSize];
        }

        public int GetIntValue(int byteCode)
        {
            if (!m_Lex.ContainsByteCode(byteCode))
            {
                throw new ScannerException(
                        (int)Errs.NotLexiconEntry, byteCode);
            }
            if (!BufferMap.ContainsKey(byteCode))
            {
                throw new ScannerException(
                        (int)Errs.NotStatusItem,
                        m_Lex[byteCode].FQName);
            }
            // The kind sits in the top two bits of the code's first byte from BitConverter: 00 is
            // integer, 01 float and 10 bitfield. For example, 0x45 & 0xC0 = 0x40 passes only
            // GetFloatValue.
            if ((BitConverter.GetBytes(byteCode)[0] & 0xC0) != 0x00)
            {
                throw new ScannerException(
                        (int)Errs.NotInt,
                        m_Lex[byteCode].FQName);
            }
            int statusBufferLoc = BufferMap[byteCode];
            // Reads the value bytes as they were copied in from the atom, in the machine's byte
            // order.
            return BitConverter.ToInt32(StatusBuffer, statusBufferLoc);
        }

        public float GetFloatValue(int byteCode)
        {
            if (!m_Lex.ContainsByteCode(byteCode))
            {
                throw new ScannerException(
                        (int)Errs.NotLexiconEntry, byteCode);
            }
            if (!BufferMap.ContainsKey(byteCode))
            {
                throw new ScannerException(
                        (int)Errs.NotStatusItem,
                        m_Lex[byteCode].FQName);
            }
            if ((BitConverter.GetBytes(byteCode)[0] & 0xC0) != 0x40)
            {
                throw new ScannerException(
                        (int)Errs.NotFloat,
                        m_Lex[byteCode].FQName);
            }
            int statusBufferLoc = BufferMap[byteCode];
            return BitConverter.ToSingle(StatusBuffer, statusBufferLoc);
        }

        public UInt32 GetUInt32Value(int byteCode)
        {
            if (!m_Lex.ContainsByteCode(byteCode))
            {
                throw new ScannerException(
                        (int)Errs.NotLexiconEntry, byteCode);
            }
            if (!BufferMap.ContainsKey(byteCode))
            {
                throw new ScannerException(
                        (int)Errs.NotStatusItem,
                        m_Lex[byteCode].FQName);
            }
            if ((BitConverter.GetBytes(byteCode)[0] & 0xC0) != 0x80)
            {
                throw new ScannerException(
                        (int)Errs.NotBitField,
                        m_Lex[byteCode].FQName);
            }
            int statusBufferLoc = BufferMap[byteCode];
            return BitConverter.ToUInt32(StatusBuffer, statusBufferLoc);
        }

        public static BitArray GetBitFieldValue(uint intVal, int highBitPos, int lowBitPos)
        {
            // Index 0 holds bit lowBitPos: for 44 (binary 101100) with high 5 and low 2, the
            // result is [true, true, false, true].
            BitArray bitField = new BitArray(highBitPos - lowBitPos + 1);
            for (int i = 0; i < bitField.Length; i++)
            {
                bitField[i] = ((intVal & (1 << (i + lowBitPos))) != 0);
            }
            return bitField;
        }

        public static UInt16 GetUInt16Value(uint intVal, int highBitPos, int lowBitPos)
        {
            // Shifting left drops the bits above highBitPos and shifting right drops those below
            // lowBitPos: 0x1234 with high 15 and low 8 becomes 0x12340000, then 0x12. A field
            // wider than 16 bits is cut to its low 16 bits by the cast.
            intVal = intVal << (31 - highBitPos);
            intVal = intVal >> (31 - highBitPos + lowBitPos);
            return (UInt16)intVal;
        }

        public static bool GetBit(uint intVal, int bitPos)
        {
            // For example, intVal 8 with bitPos 3 gives true.
            return ((intVal & (1 << bitPos)) != 0);
        }

        /// <summary>
        /// Constructs log message objects for each log
        /// message supported by the logging mechanism.</summary>
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            // Registers one text per Errs code that the getters raise; {0} receives either the
            // bytecode or the lexicon entry's FQName.
            const LogMsg.LogScope pc = LogMsg.LogScope.PC;
            const LogMsg.LogLevel logLevel = LogMsg.LogLevel.Log;

            LogMsgs.Add(new LogMsg(logLevel, pc, (int)Errs.NotLexiconEntry,
                "Read status value failed: Requested bytecode '{0}' is not a lexicon entry."));
            LogMsgs.Add(new LogMsg(logLevel, pc, (int)Errs.NotStatusItem,
                "Read status value failed: Requested lexicon entry '{0}' is not a status value."));
            LogMsgs.Add(new LogMsg(logLevel, pc, (int)Errs.NotInt,
                "Read integer status value failed: Requested lexicon entry '{0}' is not an integer value."));
            LogMsgs.Add(new LogMsg(logLevel, pc, (int)Errs.NotFloat,
                "Read float status value failed: Requested lexicon entry '{0}' is not a floating point value."));
            LogMsgs.Add(new LogMsg(logLevel, pc, (int)Errs.NotBitField,
                "Read bitfield status value failed: Requested lexicon entry '{0}' is not a bitfield value."));
        }
    }
}
