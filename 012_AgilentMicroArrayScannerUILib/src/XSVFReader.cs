/*
 * Walks the XSVF commands of a firmware file in order and stops at the first check of the
 * usercode. Each command byte is followed by operands whose length is fixed, given by the command,
 * or given by state set by earlier commands. The loop reads those operands or skips past them. Two
 * kinds of state carry between commands: the data length from XSDRSIZE and the last instruction
 * from XSIR or XSIR2. The result is returned through the ref argument, which is only written on
 * success.
 */
using System;
using System.IO;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Reads the CPLD usercode that a firmware file (XSVF, Xilinx Serial Vector Format) verifies:
    /// the expected TDO of the first data shift that follows the USERCODE instruction. The code is
    /// returned as its four characters, most significant byte first, as
    /// DSPInstrClass.CPLDUserCodeToString gives the code read from a device.
    /// </summary>
    public static class XSVFReader
    {
        /// <summary>
        /// USERCODE instruction of the 8-bit instruction register of the scanner's CPLDs.
        /// </summary>
        private const int USERCODE = 0xFD;

        // XSVF commands
        private const int XCOMPLETE = 0x00, XTDOMASK = 0x01, XSIR = 0x02, XSDR = 0x03, XRUNTEST = 0x04,
            XREPEAT = 0x07, XSDRSIZE = 0x08, XSDRTDO = 0x09, XSETSDRMASKS = 0x0A, XSDRINC = 0x0B,
            XSDRB = 0x0C, XSDRC = 0x0D, XSDRE = 0x0E, XSDRTDOB = 0x0F, XSDRTDOC = 0x10, XSDRTDOE = 0x11,
            XSTATE = 0x12, XENDIR = 0x13, XENDDR = 0x14, XSIR2 = 0x15, XCOMMENT = 0x16, XWAIT = 0x17;

        /// <summary>
        /// Returns false when the file holds no usercode check.
        /// </summary>
        public static bool GetXSVFUserCode(string fileName, ref string userCode)
        {
            using (BinaryReader rd = new BinaryReader(File.OpenRead(fileName)))
            {
                // Zero until an XSDRSIZE command, so data commands before one read no bytes.
                int sdrBytes = 0;
                int dataMaskBits = 0;
                // Set by every instruction shift, so only the most recent instruction decides
                // whether a data shift is the usercode check.
                bool afterUserCode = false;
                while (rd.BaseStream.Position < rd.BaseStream.Length)
                {
                    int cmd = rd.ReadByte();
                    switch (cmd)
                    {
                        case XCOMPLETE:
                            return false;
                        case XSIR:
                        case XSIR2:
                            {
                                // XSIR gives its bit count in one byte, XSIR2 in two big-endian
                                // bytes; the bits are rounded up to whole bytes, so 8 bits read 1
                                // byte and 10 bits read 2.
                                int bits = (cmd == XSIR) ? rd.ReadByte() : ReadBigEndian(rd.ReadBytes(2));
                                byte[] tdi = rd.ReadBytes((bits + 7) / 8);
                                afterUserCode = (ReadBigEndian(tdi) == USERCODE);
                                break;
                            }
                        case XSDRSIZE:
                            // The bit count is rounded up to bytes: 32 bits give 4 bytes, 33 give
                            // 5.
                            sdrBytes = (ReadBigEndian(rd.ReadBytes(4)) + 7) / 8;
                            break;
                        case XSDRTDO:
                        case XSDRTDOB:
                        case XSDRTDOC:
                        case XSDRTDOE:
                            {
                                // TDI comes first and is skipped; TDO follows with the same
                                // length.
                                rd.ReadBytes(sdrBytes);
                                byte[] tdo = rd.ReadBytes(sdrBytes);
                                if (afterUserCode && tdo.Length >= 4)
                                {
                                    // The usercode is taken from the last four TDO bytes, so 0x41
                                    // 0x42 0x43 0x44 yields "ABCD".
                                    int code = ReadBigEndian(new byte[] { tdo[tdo.Length - 4], tdo[tdo.Length - 3], tdo[tdo.Length - 2], tdo[tdo.Length - 1] });
                                    userCode = string.Format("{0}{1}{2}{3}", (char)((code >> 24) & 0xff), (char)((code >> 16) & 0xff), (char)((code >> 8) & 0xff), (char)(code & 0xff));
                                    return true;
                                }
                                break;
                            }
                        case XTDOMASK:
                        case XSDR:
                        case XSDRB:
                        case XSDRC:
                        case XSDRE:
                            rd.ReadBytes(sdrBytes);
                            break;
                        case XSETSDRMASKS:
                            rd.ReadBytes(sdrBytes);
                            // The address mask is skipped, and the set bits of the data mask size
                            // the data chunks of later XSDRINC commands.
                            dataMaskBits = CountBits(rd.ReadBytes(sdrBytes));
                            break;
                        case XSDRINC:
                            {
                                rd.ReadBytes(sdrBytes);
                                int times = rd.ReadByte();
                                // With 12 mask bits set each chunk is 2 bytes, so a count of 3
                                // skips 6 bytes.
                                rd.ReadBytes(times * ((dataMaskBits + 7) / 8));
                                break;
                            }
                        case XRUNTEST:
                            rd.ReadBytes(4);
                            break;
                        case XREPEAT:
                        case XSTATE:
                        case XENDIR:
                        case XENDDR:
                            rd.ReadByte();
                            break;
                        case XWAIT:
                            // Two state bytes followed by a four-byte wait time.
                            rd.ReadBytes(6);
                            break;
                        case XCOMMENT:
                            // A comment runs to its zero terminator or to the end of the file.
                            while (rd.BaseStream.Position < rd.BaseStream.Length && rd.ReadByte() != 0)
                            {
                            }
                            break;
                        default:
                            // The operand length of an unknown command can't be known, so the
                            // reader can't go on.
                            throw new InvalidDataException(string.Format("Unknown XSVF command 0x{0:X2} at offset {1}.", cmd, rd.BaseStream.Position - 1));
                    }
                }
            }
            return false;
        }

        private static int ReadBigEndian(byte[] bytes)
        {
            int value = 0;
            foreach (byte b in bytes)
            {
                // Each byte is shifted in below the previous ones: 0x01 0x02 gives 0x0102.
                value = (value << 8) | b;
            }
            return value;
        }

        private static int CountBits(byte[] bytes)
        {
            int count = 0;
            foreach (byte b in bytes)
            {
                // Counts the set bits of each byte; 0x0F adds 4.
                for (int v = b; v != 0; v >>= 1)
                {
                    count += v & 1;
                }
            }
            return count;
        }
    }
}
