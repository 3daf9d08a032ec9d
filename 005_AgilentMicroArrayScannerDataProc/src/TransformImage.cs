using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

namespace Agilent.MicroArrayScanner.DataProcLib
{

    /// <summary>
    /// Writes a geometrically transformed copy of a scan. Output rows are filled in bands held in
    /// m_CachedLines, and each band needs a full pass over the input page.
    /// </summary>
    public class TransformImage
    {
        #region Members
        //other properties
        public bool HasPreviewScans { get; protected set; }
        public int NumChannels { get; protected set; }
        public double PercentOfOrSizeOfImageCached { get; protected set; }

        public ScanConfig.TransformType WhichTransform { get; protected set; }
        
        public SizeIndex OldImageSize { get; protected set; }
        public PointIndex OldImageStart { get; protected set; }
        
        public SizeIndex OldPreviewImageSize { get; protected set; }
        public PointIndex OldPreviewImageStart { get; protected set; }
        

        public GeometryChange NewGeometry { get; protected set; }
        public GeometryChange NewPreviewGeometry { get; protected set; }
        

        public ScanDocument OutputScan { get; protected set; }
        

        List<uint[]> m_CachedLines;
        List<uint[]> m_PreviewCachedLines;
        #endregion //Members

        #region CTOR
        /// <summary>
        /// A value of 1.0 or less is a fraction of the output image's pixels to cache; a larger
        /// value is a size in MB.
        /// </summary>
        public TransformImage(ScanConfig.TransformType whichtransform, double percentoforsizeofimagecached)
        {
            WhichTransform = whichtransform;

            PercentOfOrSizeOfImageCached = percentoforsizeofimagecached;
            
        }
        #endregion //CTOR
        /// <summary>
        /// InitializeGeometry must run first, because the new header takes
        /// NewGeometry.ReverseCoordinates. NumChannels comes from the old header, not from the
        /// channels passed.
        /// </summary>
        public void InitializeScan(string docname, ScanImageHeader oldhdr, 
                                   ChannelProperties channel1, ChannelProperties channel2, 
                                   bool previewscan = true, bool generateSpecialTags = true)
        {
            HasPreviewScans = previewscan;

            NumChannels = (int)oldhdr.NumChannels;

            InitializeGeometry(oldhdr); //virtual off so must do before all

            ScanImageHeader newHdr = new ScanImageHeader(oldhdr, NewGeometry.ReverseCoordinates);
            uint numchannels = 0;

            newHdr.AddChannel(channel1);
            numchannels++;
            if (channel2 != null)
            {
                newHdr.AddChannel(channel2); //Transforms DO NOT OCCUR IN ONE FILE - 
                numchannels++;
            }

            OutputScan = new ScanDocument(docname, newHdr, numchannels, previewscan, generateSpecialTags);
            OutputScan.WriteTiffHeader();
        }


        public void InitializeScan(string docname, ScanImageHeader oldhdr,
                                  ChannelProperties channel1,
                                   bool previewscan = true, bool generateSpecialTags = true)
        {
            HasPreviewScans = previewscan;

            NumChannels = (int)oldhdr.NumChannels;


            InitializeGeometry(oldhdr); //virtual off so must do before all


            ScanImageHeader newHdr = new ScanImageHeader(oldhdr, NewGeometry.ReverseCoordinates);

            newHdr.AddChannel(channel1);

            OutputScan = new ScanDocument(docname, newHdr, 1, previewscan, generateSpecialTags);
            OutputScan.WriteTiffHeader();

        }
        /// <summary>
        /// The directory is written even for pages skipped below. Pages at or beyond NumChannels
        /// are preview pages and are skipped when there are no previews.
        /// </summary>
        public void TransformWithImage(uint outputpage, ScanDocument input, uint inputpage)
        {
            OutputScan.WriteDirectory(outputpage);
            
            uint[] line = null;
            uint startline = 0;

            if (((uint)outputpage >= NumChannels) && !HasPreviewScans)
                return;
            
            uint numcachedlines = (uint)m_CachedLines.Count;

            // Each pass rereads every input row and keeps only pixels that land in the current
            // band. For example, 1000 output rows with 300 cached lines take passes of 300, 300,
            // 300 and 100, reading the input four times.
            while (startline < NewGeometry.TransformSize.NumRows)
            {
                // Shortens the last band so it stops at the final output row.
                if ((numcachedlines + startline) >= NewGeometry.TransformSize.NumRows)
                    numcachedlines = NewGeometry.TransformSize.NumRows - startline;
            

                for (uint OldRow = 0; OldRow < input.ImageHeader.ImageLength; OldRow++)
                {
                    input.GetScanline(inputpage, OldRow, ref line);
                    for (uint oldcol = 0; oldcol < line.Length; oldcol++)
                    {
                        //See GeometryTests.TransformationMatrix_RotateCW_Works for explanation why transforms may look surprising...
                        PointIndex newPoint = NewGeometry.TransformPoint(OldRow, oldcol);

                        // Pixels that map outside the current band or past the output width are
                        // discarded.
                        if ( (newPoint.Row >= startline) && (newPoint.Row < (startline+numcachedlines) )
                              && (newPoint.Col < NewGeometry.TransformSize.NumCols) )
                            m_CachedLines[(int)(newPoint.Row - startline)][(int)newPoint.Col] = line[(int)oldcol];
                        
                    }
                }
                for (uint line_loop = 0; line_loop < numcachedlines; line_loop++)
                {
                    OutputScan.AddScanline(outputpage, line_loop+startline, m_CachedLines[(int)line_loop]);
                }

                startline += numcachedlines;
            }
            
            //After we've moved on, we should stop during our next entry...
            if (OutputScan.ImageHeader.CompressTiff)
                OutputScan.UpdateImageStripOffsetsInDirectory(outputpage);

        } //TransformWithImage

        public void Close()
        {
            OutputScan.Close();
        }

        #region virtual members
        /// <summary>
        /// Sets the output geometry and allocates the line caches. The cache row count is clamped
        /// to at least 100 and at most the output row count.
        /// </summary>
        protected void InitializeGeometry(ScanImageHeader hdr)
        {
            //Under HFD(with flips) there will be three sizes - the OldImageSize which is the cached cylic buffer; the output scan size; and then the in between size if an angle transform is in use.
            //for right now this is identical to the image size for transforms, and is necessary over the image size for tiled scans.
            uint height, width;
            //if the reduction factor is greater than 1 it would apply to the input to make the cached "Resultant" image... not the image on disk.
            height = hdr.ImageLength;
            width = hdr.ImageWidth;
            

            OldImageSize = new SizeIndex (height, width);
            OldImageStart = new PointIndex(0, 0);
            NewGeometry = new GeometryChange(WhichTransform, OldImageSize, OldImageStart);

            if (HasPreviewScans && hdr.ReductionFactor() > 1)
            {
                OldPreviewImageSize = new SizeIndex(height / hdr.ReductionFactor(), width / hdr.ReductionFactor());
                NewPreviewGeometry = new GeometryChange(WhichTransform, OldPreviewImageSize, OldImageStart);
            }

            //Define Cache Lines given our Geometry ...
            //Option 1 - always the default of 1 or 1.25 % of image
            uint cacheSize = NewGeometry.TransformSize.NumRows * NewGeometry.TransformSize.NumCols;
            // For example, a 2000 × 1000 output at 0.0125 gives 25000 pixels, i.e. 25 lines, which
            // is raised to 100.
            if (PercentOfOrSizeOfImageCached <= 1.0)
                cacheSize = (uint)(cacheSize * PercentOfOrSizeOfImageCached);
            else
                cacheSize = ((uint)PercentOfOrSizeOfImageCached*1024*256); //special case, parameter indicates in MB.
            // Throws DivideByZeroException when the output width is zero.
            uint cachelines = cacheSize / NewGeometry.TransformSize.NumCols;
            //have 1 line "at a time" - but "at a time" is completely off from any other function in the scope...this isn't a tiled readout...sigh.
            if (cachelines < 100)
                cachelines = 100; //we really should have at least 100 lines for NO image memory write.
            

            if (cachelines > NewGeometry.TransformSize.NumRows)
                cachelines = NewGeometry.TransformSize.NumRows;
            m_CachedLines = new List<uint[]>();
            for (uint i = 0; i < cachelines; i++)
            {
                uint[] cacheLine = new uint[NewGeometry.TransformSize.NumCols];
                m_CachedLines.Add(cacheLine);
            }

            //PREVIEW CACHES
            if (HasPreviewScans && hdr.ReductionFactor() > 1)
            {
                // Starts from the main cache's already-clamped count and clamps it again to the
                // preview height.
                if (cachelines > NewPreviewGeometry.TransformSize.NumRows)
                    cachelines = NewPreviewGeometry.TransformSize.NumRows;
                m_PreviewCachedLines = new List<uint[]>();
                for (uint i = 0; i < cachelines; i++)
                {
                    uint[] cachLine = new uint[NewPreviewGeometry.TransformSize.NumCols];
                    m_PreviewCachedLines.Add(cachLine);
                }

            }

        } //InitializeGeometry

       #endregion //virtual members

        } //eo Transform Array
}
