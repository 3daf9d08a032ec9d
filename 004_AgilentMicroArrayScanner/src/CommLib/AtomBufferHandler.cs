using System;
using System.Threading;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.CommLib
{
    // Encapsulates an atom buffer, and associated parameters & methods
    public class AtomBufferHandler
    {
        #region Public Members

        private Object m_BufferLock = new Object();
        // Reference to an event that is set when the buffer is ready to be sent to the new client
        public ManualResetEvent BufferReady
        {
            get
            {
                lock (m_BufferLock)
                {
                    return m_bufferReady;
                }
            }
            private set
            {
                lock (m_BufferLock)
                {
                    m_bufferReady = value;
                }
            }
        }
        // A generic buffer that is specified by the client, will be filled with atom data as it arrives from the FPGA
        public byte[] Buffer
        {
            get
            {
                lock (m_BufferLock)
                {
                    return m_buffer;
                }
            }
            private set
            {
                lock (m_BufferLock)
                {
                    m_buffer = value;
                }
            }
        }
        
        // The length of the buffer, as specified by the client
        public int BufferSize { get; private set; }
        
        // The offset to the next word in the buffer
        public int Offset
        {
            get
            {
                lock (m_BufferLock)
                {
                    return m_Offset;
                }
            }
            private set
            {
                lock (m_BufferLock)
                {
                    m_Offset = value;
                }
            }
        }
        #endregion

        #region Private Members

        // These are used to return bytes if the buffer is undersupplied.
        private byte[] m_flushbuffer;
        private static int flushBufSize = 4096;

        private int m_bytesRead;
        private int m_Offset;
        private ManualResetEvent m_bufferReady;
        private byte[] m_buffer;

        #endregion

        #region Central methods

        public AtomBufferHandler()
        {
            m_flushbuffer = new byte[flushBufSize];
            BufferReady = null;
            Buffer = null;
            BufferSize = 0;
            Offset = 0;
        }

        // Setup for receiving data
        public ManualResetEvent SetupForReceiving(byte[] buffer)
        {
            // Initialize bufferReady.
            if (BufferReady == null)
            {
                BufferReady = new ManualResetEvent(false);
            }

            // Set the buffer parameters.
            Buffer = buffer;
            // A null buffer throws here, after Buffer has already been replaced.
            BufferSize = Buffer.Length;
            Offset = 0;

            // Reset BufferReady
            BufferReady.Reset();

            return BufferReady;
        }

        public void CleanUp()
        {
            // Closing releases the wait handle; callers still holding the returned event must not
            // wait on it afterwards.
            if (BufferReady != null)
            {
                // Clear the event handle.
                BufferReady.Close();
                BufferReady = null;
            }

            // Clear the offset and buffer.
            Offset = 0;
            Buffer = null;
            BufferSize = 0;
        }

        // function to throw away bytes
        public void ThrowAwayBytes(CommLayer connection, int size)
        {
            int bytesRead = 0;
            while (bytesRead < size)
            {
                // Reads in chunks of at most the flush buffer size, so any size can be discarded
                // through a fixed 4096-byte scratch array; stops only once exactly size bytes are
                // consumed.
                bytesRead += connection.Read(m_flushbuffer, 0, Math.Min(flushBufSize, size - bytesRead));
            }
        }

        // This function gets bytes for a specified atom from the network, and puts it in the buffer
        public void FillBuffer(CommLayer connection, ScanAtom atom)
        {
            // The 36 subtracted is the atom header size already consumed by the reader; Length
            // counts 4-byte words including the header, so Length 10 gives 40 - 36 = 4 data bytes.
            int atomDataSize = atom.Length * 4 - 36;
            m_bytesRead = 0;

            // An atom shorter than its own header cannot be read - discard the stream contents
            if (atomDataSize < 0)
            {
                connection.ClearStream();
                return;
            }

            // Get raw data from network.
            if (BufferSize == 0)
            {
                Logger.Instance.Log(201720068, new Object[] { atom.Type.ToString() } );

                // There is no appropriate buffer for this atom - discard it
                ThrowAwayBytes(connection, atomDataSize);
                return;
            }
            else if (Offset >= BufferSize)
            {
                Logger.Instance.Log(201720069, new Object[] { atom.Type.ToString(), atomDataSize });

                // This atom won't fit into the buffer - discard it
                ThrowAwayBytes(connection, atomDataSize);
                return;
            }
            else if (atomDataSize + Offset > BufferSize)
            {
                // Logs only the overflow count, e.g. BufferSize 100, Offset 80, data 40 logs 20
                // bytes discarded.
                Logger.Instance.Log(201720069, new Object[] { atom.Type.ToString(), atomDataSize + Offset - BufferSize });

                // This atom is bigger than the buffer - discard the extra bytes
                atomDataSize = BufferSize - Offset;
            }

            // Reads and the Offset update happen under the same lock the property accessors take,
            // so a client reading Buffer or Offset never sees a half-advanced write position.
            lock (m_BufferLock)     // avoid concurrent writes to the buffer
            {
                m_bytesRead = connection.Read(m_buffer, Offset, atomDataSize);

                while (m_bytesRead < atomDataSize)
                {
                    // Read may return fewer bytes than asked, so the loop keeps requesting the
                    // remainder at the advancing position until the clamped atom size is met.
                    m_bytesRead = m_bytesRead + connection.Read(m_buffer, m_bytesRead + Offset, atomDataSize - m_bytesRead);
                }
                Offset += m_bytesRead;

                // Set the event handler if this is the last atom in this series.
                if (atom.SubSequenceNumber == 0)
                {
                    // This assumes SetupForReceiving has created the event; a non-zero BufferSize
                    // without it would throw here.
                    m_bufferReady.Set();
                    // Reset the Offset so the next sequence starts at the beginning of the buffer
                    Offset = 0;
                }
            }

            // Discard the extra, if we did not get a full line
            if (atomDataSize < (atom.Length * 4 - 36))
            {
                ThrowAwayBytes(connection, ((atom.Length * 4 - 36) - atomDataSize));
            }
        }
        #endregion Methods
    }
}
