/*
 * Compresses and expands image strips: the base class copies bytes through unchanged, and
 * LZWcompression encodes and decodes TIFF LZW. Both paths grow the caller's destination with
 * Reserve and return the number of bytes written. Encoding packs codes of varying width through
 * PutCode into buffer fields that last for one call. Decoding rebuilds the string table in
 * m_decodeTable, which is kept between calls, as chains of prefix indices. Both sides must widen
 * the code on the same code, so the decoder widens one entry sooner than the encoder.
 */
using System;
using System.Collections.Generic;

namespace Agilent.MicroArrayScanner.DataProcLib
{
    /// <summary>
    /// The codec of an uncompressed strip: the data pass through unchanged.
    /// </summary>
    internal class CompressCodec
    {
        /// <summary>
        /// Compress a strip
        /// </summary>
        /// <param name="source">The strip</param>
        /// <param name="destination">Receives the compressed strip (grown when too small)</param>
        /// <returns>The number of bytes in destination</returns>
        public virtual int Encode(byte[] source, ref byte[] destination)
        {
            // Reserve only grows the buffer, so destination can stay longer than the returned
            // count; callers must use the return value, not destination.Length.
            Reserve(ref destination, source.Length);
            Array.Copy(source, destination, source.Length);
            return source.Length;
        }

        /// <summary>
        /// Expand a strip
        /// </summary>
        /// <param name="source">The compressed strip</param>
        /// <param name="destination">Receives the strip (grown when too small)</param>
        /// <returns>The number of bytes in destination</returns>
        public virtual int Decode(byte[] source, ref byte[] destination)
        {
            Reserve(ref destination, source.Length);
            Array.Copy(source, destination, source.Length);
            return source.Length;
        }

        /// <summary>
        /// A null buffer gets exactly size bytes; a short one at least doubles and keeps its
        /// contents, for example 100 bytes asked for 150 become 200. A buffer that is big enough is
        /// left alone.
        /// </summary>
        protected static void Reserve(ref byte[] buffer, int size)
        {
            if (buffer == null)
            {
                buffer = new byte[size];
            }
            else if (buffer.Length < size)
            {
                Array.Resize(ref buffer, Math.Max(size, buffer.Length * 2));
            }
        }
    }

    /// <summary>
    /// TIFF LZW (compression 5): codes of 9 to 12 bits written high bit first, a clear code at the start
    /// and whenever the table is full, and the end-of-information code at the end of each strip.
    /// </summary>
    internal class LZWcompression : CompressCodec
    {
        private const int CODE_CLEAR = 256;
        private const int CODE_EOI = 257;
        private const int CODE_FIRST = 258;
        private const int BITS_MIN = 9;
        private const int BITS_MAX = 12;
        private const int CODE_MAX = (1 << BITS_MAX) - 1;

        /// <summary>
        /// Maps a prefix code and the next byte to the code of that string; it is cleared at each
        /// Encode and whenever the codes run out.
        /// </summary>
        private Dictionary<int, int> m_encodeTable = new Dictionary<int, int>();
        private CodeString[] m_decodeTable;

        #region Encode
        private byte[] m_out;
        private int m_outPos;
        private int m_bitBuffer;
        private int m_bitCount;

        private void PutCode(int code, int nbits)
        {
            // Bits are kept high bit first: a 9 bit clear code (256) into an empty buffer sends
            // byte 0x80 and leaves one zero bit pending.
            m_bitBuffer = (m_bitBuffer << nbits) | code;
            m_bitCount += nbits;
            while (m_bitCount >= 8)
            {
                Reserve(ref m_out, m_outPos + 1);
                m_out[m_outPos++] = (byte)(m_bitBuffer >> (m_bitCount - 8));
                m_bitCount -= 8;
            }
            // Keeps only the bits not yet sent, so at most 7 leftover bits plus a 12 bit code sit
            // in the int.
            m_bitBuffer &= (1 << m_bitCount) - 1;
        }

        public override int Encode(byte[] source, ref byte[] destination)
        {
            m_out = destination;
            m_outPos = 0;
            m_bitBuffer = 0;
            m_bitCount = 0;
            m_encodeTable.Clear();

            int nbits = BITS_MIN;
            int maxcode = (1 << BITS_MIN) - 1;
            int freeEnt = CODE_FIRST;

            PutCode(CODE_CLEAR, nbits);
            if (source.Length > 0)
            {
                int ent = source[0];
                for (int i = 1; i < source.Length; i++)
                {
                    int c = source[i];
                    // Prefix codes stay below 4096, so shifting by 8 keeps every key unique, for
                    // example ent 65 and byte 66 give key 16706.
                    int key = (ent << 8) | c;
                    int code;
                    if (m_encodeTable.TryGetValue(key, out code))
                    {
                        ent = code;
                        continue;
                    }
                    // The longest known string ends here: send its code, start again from the
                    // current byte and record the string extended by that byte.
                    PutCode(ent, nbits);
                    ent = c;
                    m_encodeTable[key] = freeEnt++;
                    // When freeEnt reaches 4094 the clear code goes out at the current width, 12
                    // bits, before the width drops back to 9.
                    if (freeEnt == CODE_MAX - 1)
                    {
                        //table is full: clear it
                        m_encodeTable.Clear();
                        freeEnt = CODE_FIRST;
                        PutCode(CODE_CLEAR, nbits);
                        nbits = BITS_MIN;
                        maxcode = (1 << BITS_MIN) - 1;
                    }
                    else if (freeEnt > maxcode)
                    {
                        nbits++;
                        maxcode = (1 << nbits) - 1;
                    }
                }
                PutCode(ent, nbits);
                //the reader adds a table entry after this code: follow its code width
                freeEnt++;
                if (freeEnt == CODE_MAX - 1)
                {
                    PutCode(CODE_CLEAR, nbits);
                    nbits = BITS_MIN;
                }
                else if (freeEnt > maxcode)
                {
                    nbits++;
                }
            }
            // The end code goes out at the width the reader expects after the last table entry.
            PutCode(CODE_EOI, nbits);
            if (m_bitCount > 0)
            {
                // Pads the last partial byte with zero bits so the whole code is flushed.
                PutCode(0, 8 - m_bitCount);
            }
            destination = m_out;
            m_out = null;
            return m_outPos;
        }
        #endregion //Encode

        #region Decode
        public override int Decode(byte[] source, ref byte[] destination)
        {
            if (m_decodeTable == null)
            {
                // Only the 256 single byte roots stay fixed; entries from 258 up are overwritten
                // as each strip is decoded.
                m_decodeTable = new CodeString[CODE_MAX + 1];
                for (int i = 0; i < 256; i++)
                {
                    m_decodeTable[i].nextAsIndex = -1;
                    m_decodeTable[i].length = 1;
                    m_decodeTable[i].value = (byte)i;
                    m_decodeTable[i].firstchar = (byte)i;
                }
            }
            // Makes sure destination is not null even when the strip decodes to nothing.
            Reserve(ref destination, 0);

            int inPos = 0;
            int bitBuffer = 0;
            int bitCount = 0;
            int outPos = 0;
            int nbits = BITS_MIN;
            int maxcode = (1 << BITS_MIN) - 2;
            int freeEnt = CODE_FIRST;
            int oldcode = -1;

            while (true)
            {
                //next code
                while (bitCount < nbits && inPos < source.Length)
                {
                    bitBuffer = (bitBuffer << 8) | source[inPos++];
                    bitCount += 8;
                }
                // Input ran out before an end code: return what was decoded so far.
                if (bitCount < nbits)
                {
                    break;
                }
                int code = (bitBuffer >> (bitCount - nbits)) & ((1 << nbits) - 1);
                bitCount -= nbits;
                bitBuffer &= (1 << bitCount) - 1;

                if (code == CODE_EOI)
                {
                    break;
                }
                if (code == CODE_CLEAR)
                {
                    freeEnt = CODE_FIRST;
                    nbits = BITS_MIN;
                    maxcode = (1 << BITS_MIN) - 2;
                    oldcode = -1;
                    continue;
                }
                if (oldcode == -1)
                {
                    //first code after a clear is a single character
                    if (code >= 256)
                    {
                        break;
                    }
                    Reserve(ref destination, outPos + 1);
                    destination[outPos++] = (byte)code;
                    oldcode = code;
                    continue;
                }
                // A code beyond the next free entry cannot be decoded, so decoding stops and
                // returns the bytes written so far.
                if (code > freeEnt || freeEnt > CODE_MAX)
                {
                    //corrupt strip
                    break;
                }

                //add the new entry: the old string plus the first character of this one
                m_decodeTable[freeEnt].nextAsIndex = oldcode;
                m_decodeTable[freeEnt].firstchar = m_decodeTable[oldcode].firstchar;
                m_decodeTable[freeEnt].length = m_decodeTable[oldcode].length + 1;
                // A code equal to freeEnt is the string being defined right now; its last byte is
                // the first byte of the old string.
                m_decodeTable[freeEnt].value = (code < freeEnt) ? m_decodeTable[code].firstchar : m_decodeTable[freeEnt].firstchar;
                // The decoder adds each entry one code after the encoder, so it widens at 2^n-2:
                // freeEnt reaching 511 switches to 10 bit reads, the same code on which the
                // encoder switches.
                if (++freeEnt > maxcode)
                {
                    nbits = Math.Min(nbits + 1, BITS_MAX);
                    maxcode = (1 << nbits) - 2;
                }

                //write the string of this code, last character first
                int len = m_decodeTable[code].length;
                Reserve(ref destination, outPos + len);
                int c = code;
                // Each entry holds its last byte and a link to its prefix, so the chain is
                // followed backwards and the string is filled in from its end.
                for (int i = outPos + len - 1; i >= outPos; i--)
                {
                    destination[i] = m_decodeTable[c].value;
                    c = m_decodeTable[c].nextAsIndex;
                }
                outPos += len;
                oldcode = code;
            }
            return outPos;
        }
        #endregion //Decode
    }
}
