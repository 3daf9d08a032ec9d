using System;
using System.IO;

namespace Agilent.MicroArrayScanner.DataProcLib
{
    /// <summary>
    /// One page of a scan document: its image file directory with the tags, and where it sits in the file.
    /// </summary>
    internal class TiffDirectory
    {
        /// <summary>
        /// The tags of the directory
        /// </summary>
        public TiffTags StandardTags { get; protected set; }

        /// <summary>
        /// The private scan data tag
        /// </summary>
        public AgilentTags CustomTags { get { return StandardTags.CustomTags; } }

        /// <summary>
        /// File offset of the next directory (0 for the last one)
        /// </summary>
        public uint NextIFD { get { return StandardTags.NextIFD; } }

        /// <summary>
        /// Number of tags; 0 for a page that is not kept (a reduced preview page)
        /// </summary>
        public uint NumOfTags { get; protected set; }

        /// <summary>
        /// Microns per pixel
        /// </summary>
        public uint Resolution { get; protected set; }

        /// <summary>
        /// The channel of the page, from its description
        /// </summary>
        public uint Channel { get { return (uint)StandardTags.Channel(); } }

        /// <summary>
        /// File offset of the directory (0 until it is written)
        /// </summary>
        public uint DirOffset { get; protected set; }

        /// <summary>
        /// How many scan pixels (each way) make one pixel of the page
        /// </summary>
        public uint ReductionFactor { get; protected set; }

        /// <summary>
        /// Bytes per scanline
        /// </summary>
        public uint LineSize { get { return StandardTags.LineSize(); } }

        public uint RowsPerStrip { get { return StandardTags.RowsPerStrip.Value; } }

        public CompressCodec Compressor { get { return StandardTags.Compressor; } }

        /// <summary>
        /// File offsets of the strips
        /// </summary>
        public uint[] ImageOffsets { get { return StandardTags.ImageStripOffsets.Value; } }

        #region Constructors
        /// <summary>
        /// Read a directory
        /// </summary>
        /// <param name="stream">The file</param>
        /// <param name="offset">File offset of the directory</param>
        /// <param name="currentResolution">Resolution of the pages kept so far (0 for none): pages of another resolution are previews</param>
        public TiffDirectory(FileStream stream, uint offset, uint currentResolution)
            : this(stream, offset, currentResolution, null)
        {
        }

        /// <summary>
        /// Read a directory, naming the channels by the given descriptions
        /// </summary>
        public TiffDirectory(FileStream stream, uint offset, uint currentResolution, string[] channels)
        {
            DirOffset = offset;
            ReductionFactor = 1;

            byte[] count = new byte[2];
            stream.Seek(offset, SeekOrigin.Begin);
            stream.Read(count, 0, count.Length);
            StandardTags = new TiffTags(stream, BitConverter.ToUInt16(count, 0));
            if (channels != null)
            {
                StandardTags.ChannelNames = channels;
            }

            NumOfTags = StandardTags.NumberOfTags;
            if (NumOfTags > 0)
            {
                Resolution = StandardTags.Resolution();
                if (currentResolution != 0 && Resolution != currentResolution)
                {
                    NumOfTags = 0;
                }
            }
        }

        /// <summary>
        /// Make the directory of a new page
        /// </summary>
        /// <param name="header">The scan</param>
        /// <param name="channel">Index of the channel in the header</param>
        /// <param name="reductionFactor">1 for the scan, more for a reduced preview page</param>
        /// <param name="generateSpecialTags">Write the private tags</param>
        public TiffDirectory(ScanImageHeader header, uint channel, uint reductionFactor, bool generateSpecialTags)
        {
            DirOffset = 0;
            ReductionFactor = reductionFactor;
            StandardTags = new TiffTags(header.NumChannels, generateSpecialTags);

            ChannelProperties cp = (channel < header.Channels.Length) ? header.Channels[channel] : null;
            StandardTags.Convert(header, (cp != null) ? cp.channel : channel, reductionFactor);

            NumOfTags = StandardTags.NumberOfTags;
            Resolution = header.ResolutionX * reductionFactor;
        }
        #endregion //Constructors

        /// <summary>
        /// Bytes needed to write the directory with its data table
        /// </summary>
        public uint HeaderSize()
        {
            return StandardTags.SizeOfDirectory() + StandardTags.SizeOfData();
        }

        /// <summary>
        /// Lay out the directory at the file offset (the first time) and pack it
        /// </summary>
        /// <param name="array">Receives the directory and its data table</param>
        /// <param name="fileoffset">Where the directory goes, unless it was placed before</param>
        /// <param name="setIFD">Another directory follows this one</param>
        /// <returns>Number of bytes packed</returns>
        public uint ToArray(byte[] array, uint fileoffset, bool setIFD)
        {
            if (DirOffset == 0)
            {
                DirOffset = fileoffset;
            }
            return StandardTags.ToArray(array, DirOffset, setIFD);
        }

        /// <summary>
        /// Pack the directory again with the strip offsets and byte counts of the image written
        /// </summary>
        /// <returns>Number of bytes packed</returns>
        public uint UpdateImageStripOffsetsInDirectory(byte[] array, uint diroffset, bool setIFD)
        {
            return StandardTags.ToArray(array, diroffset, setIFD);
        }
    }
}
