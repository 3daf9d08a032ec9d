using System.IO;
using Util = Agilent.MicroArrayScanner.UtilLib;
using LogLib=Agilent.MicroArrayScanner.LogLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    public class DAQDataClass
    {
        /// <summary>
        /// Each sample takes 8 bytes, so a buffer of BufferSize samples needs 8 times that many
        /// bytes, e.g. 32768 samples gives 262144 bytes.
        /// </summary>
        static int g_NumBytesPerSample = 8; // Hardcoded in the DAQ WADE code. FPGA should write Int64/UInt64

        /// <summary>
        /// raw capture buffer - held for QA/Debug purposes
        /// </summary>
        protected internal byte[] CalibBuffer
        {
            get;
            private set;
        }
        public CalibBufferParamsClass CalibBufferParams
        {
            get;
            private set;
        }

        public DAQDataClass() { }

        /// <summary>
        /// Must run before OutputBufferToFileAsHex or OutputData, since both read CalibBuffer or
        /// CalibBufferParams.
        /// </summary>
        public virtual void SetUpBuffers(CalibBufferParamsClass CBParams)
        {
            // set refs for derived class
            CalibBufferParams = CBParams;

            //Create the Capture Buffer
            CalibBuffer = new byte[g_NumBytesPerSample * CalibBufferParams.BufferSize];
        }
        public virtual void ClearBuffers()
        {
            CalibBuffer = null; // memory cleanup by garbage collection
        }

        /// <summary>
        /// Writes one line per byte, not per sample: the byte index as eight hex digits, a tab,
        /// then the byte value in hex with no padding.
        /// </summary>
        public void OutputBufferToFileAsHex(string path, bool overwrite)
        {
            // When overwrite is false the path is replaced by a unique name derived from it, so an
            // existing file is kept.
            if (!overwrite) // this is over-write protection 
            {
                path = Util.FileUtils.MakeUniqueFileNameFromPath(path);
            }
            using (StreamWriter RedChnDataTxtWtr = new StreamWriter(path))
            {
                for (int i = 0; i < CalibBuffer.Length; i++)
                {
                    RedChnDataTxtWtr.WriteLine("0x{0:X8}\t0x{1:X}", i, CalibBuffer[i]);
                }
            }
        }
        
        public virtual void ProcessPayload() { /* no-op, Must be implemented by derived class*/ }
        public virtual void ComputeStats() { /* no-op, Must be implemented by derived class*/ }

        /// <summary>
        /// Writes the summary, then the header, then the values, all into one file; derived classes
        /// supply the header and values.
        /// </summary>
        public virtual void OutputData(string DataOutputPath, bool overwrite)
        {
            if (!overwrite) // this is over-write protection 
            {
                DataOutputPath = Util.FileUtils.MakeUniqueFileNameFromPath(DataOutputPath);
            }

            using (StreamWriter DataTxtWtr = new StreamWriter(DataOutputPath))
            {
                WriteSummary(DataTxtWtr);
                WriteDataHeader(DataTxtWtr);
                WriteDataValues(DataTxtWtr, CalibBufferParams.DecimationRate);
            }
        }
        /// <summary>
        /// Adds a comment-style block of time, machine name and user name, ended by a blank line.
        /// </summary>
        public virtual void WriteSummary(StreamWriter dtw)
        {
            dtw.WriteLine("#,TimeStamp: {0}", System.DateTime.Now);
            dtw.WriteLine("#,System ID: {0}", System.Environment.MachineName);
            dtw.WriteLine("#,Operator: {0}", System.Environment.UserName);
            dtw.WriteLine();
        }
        public virtual void WriteDataHeader(StreamWriter dtw) { /* no-op, Must be implemented by derived class*/ }
        public virtual void WriteDataValues(StreamWriter dtw, int decimation) { /* no-op, Must be implemented by derived class*/ }
    }
}
