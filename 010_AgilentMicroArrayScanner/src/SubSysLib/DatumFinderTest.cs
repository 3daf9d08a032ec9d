/*
 * Finds a datum in a TIFF scan with two template searches. The first runs on a subsampled copy of
 * the configured region. OverWrite then writes an intermediate TIFF in which that region of the
 * chosen channel shows threshold plus the match scores. The second search runs at full resolution
 * on a 500-pixel square centred on the first hit. The methods share state through fields, so Run
 * sets them, and the order of calls decides which region and scale FindDatum and OverWrite use.
 */
using Agilent.MicroArrayScanner.DataProcLib;
using Datum;
using System.IO;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    public class DatumFinderTest
    {
        ScanDocument doc1;
        ScanDocument doc2;
        int[,] tile;
        int[,] result;
        string TiffInputFile = "";
        string TiffIntermediateFile="";
        string TiffOutputFile="";
        uint channel;
        uint ULX;
        uint ULY;
        uint regionSize;
        uint pixelSize;
        uint threshold;
        uint subSample;
        uint bestX;
        uint bestY;

        public void Run(string strFilename, DatumParams datumParams, out uint X, out uint Y)
        {
            TiffInputFile = strFilename;
            string strDirName = Path.GetDirectoryName(strFilename);
            string strFileName_NoExt = Path.GetFileNameWithoutExtension(strFilename);
            TiffIntermediateFile = strDirName + "\\" + strFileName_NoExt + "_Intermediate.tif";
            TiffOutputFile = strDirName + "\\" + strFileName_NoExt + "_FinalOutput.Tif";

            channel = datumParams.nChannel;
            ULX = datumParams.nULX;
            ULY = datumParams.nULY;
            regionSize = datumParams.nRegionSize;
            pixelSize = datumParams.nPixelSize;
            threshold = datumParams.nThreshold;
            subSample = datumParams.nSubSample;

            doc1 = new ScanDocument(TiffInputFile);

            FindDatum(); //First Search

            doc1.Close();

            // bestX and bestY are tile cells relative to the region origin; multiplying by
            // subSample gives pixel offsets.
            System.Console.WriteLine("Intermediate result: {0},{1}", bestX*subSample, bestY*subSample);

            doc1 = new ScanDocument(TiffInputFile);
            doc2 = new ScanDocument(TiffIntermediateFile,doc1.ImageHeader,(uint)doc1.ImageHeader.Channels.Length, true, true);
            // Runs before the region is moved below, since it paints result using the first pass's
            // origin, size and subSample; it also closes both documents.
            OverWrite();

            regionSize = 500;
            // Example: ULX 1000, bestX 40 and subSample 4 give 1000 + 160 - 250 = 910. The values
            // are unsigned, so the centre must lie at least 250 pixels from the image edge.
            ULX = (ULX + bestX * subSample) - regionSize /2;
            ULY = (ULY + bestY * subSample) - regionSize / 2;
            subSample = 1;

            doc1 = new ScanDocument(TiffInputFile);
            FindDatum(); //Second Search

            doc1.Close();

            // With subSample 1 the best cell is already a pixel offset, so only the new origin is
            // added.
            X = bestX + ULX;
            Y = bestY + ULY;
        }

        public void FindDatum()
        {
            Datum.TemplateMatcher tm = new Datum.TemplateMatcher();
            tm.FillTemplate(pixelSize * subSample);
            tile = GetTile(doc1, channel, ULX, ULY, regionSize, threshold, subSample);

            // One score cell per tile cell; MatchTemplate receives this array and the bestX and
            // bestY fields by reference.
            result = new int[regionSize/subSample,regionSize/subSample];
            
            tm.MatchTemplate(tile, result, ref bestX, ref bestY);
        }

        public void OverWrite()
        {
            doc2.WriteTiffHeader();
            uint[] scanLine = new uint[doc1.ImageHeader.ImageWidth];
            
            //Write Scanline
            for(uint channels = 0; channels < doc1.ImageHeader.Channels.Length; channels++)
            {
                doc2.WriteDirectory(channels);

                //Before Datum
                for (uint Row1 = 0; Row1 < ULY; Row1++)
                {
                    doc1.GetScanline(channels, Row1, ref scanLine);
                    doc2.AddScanline(channels, Row1, scanLine);
                }

                //Datum Lines
                for (uint Row2 = ULY; Row2 < (ULY + regionSize); Row2++)
                {
                    doc1.GetScanline(channels, Row2, ref scanLine);
                    if (channels == channel)
                    {
                        for (uint pixel = ULX; pixel < ULX + regionSize; pixel++)
                        {
                            // Each score cell covers a subSample-by-subSample block; with
                            // subSample 4, pixel ULX + 9 maps to column 2.
                            scanLine[pixel] = (uint)(threshold + result[(pixel - ULX)/subSample,(Row2 - ULY)/subSample]);
                        }
                    }
                    doc2.AddScanline(channels, Row2, scanLine);
                }
                //After Datum
                for (uint Row3 = (ULY + regionSize); Row3 < doc1.ImageHeader.ImageLength; Row3++)
                {
                    doc1.GetScanline(channels, Row3, ref scanLine);
                    doc2.AddScanline(channels, Row3, scanLine);
                }
            }

            //Copy the overviews if present
            if (doc2.NumPages > doc1.ImageHeader.Channels.Length)
            {
                // Pages past the channel count are filled with rows from the matching main
                // channel, whose index is the page number minus the channel count.
                for (uint channels2 = (uint)doc1.ImageHeader.Channels.Length; channels2 < (uint)(2 * doc1.ImageHeader.Channels.Length); channels2++)
                {
                    doc2.WriteDirectory(channels2);
                    for (uint Row4 = 0; Row4 < doc1.ImageHeader.ImageLength; Row4++)
                    {
                        doc1.GetScanline(channels2 - (uint)doc1.ImageHeader.Channels.Length, Row4, ref scanLine);
                        doc2.AddScanline(channels2, Row4, scanLine);
                    }
                }
            }

            doc1.Close();
            doc2.Close();
        }



        public int[,] GetTile(ScanDocument doc, uint channel, uint ULX, uint ULY, uint numPixels, uint threshold, uint subSample)
        {
            // numPixels should be a multiple of subSample so that every sampled pixel indexes
            // inside the tile.
            int[,] tile = new int[(int)numPixels / (int)subSample, (int)numPixels / (int)subSample];

            uint[] scanline = new uint[doc.ImageHeader.ImageWidth];

            for (uint row = ULY; row < ULY + numPixels; row += subSample)
            {
                for (int i = 0; i < subSample; i++)
                {
                    doc.GetScanline(channel, row, ref scanline);
                }

                for (uint pixel = ULX; pixel < ULX + numPixels; pixel += subSample)
                {
                    if (scanline[pixel] > threshold)
                    {
                        // Binary tile indexed [column, row]: 1 above threshold, else 0. With
                        // subSample 4, pixel ULX + 8 on row ULY + 4 goes to tile[2, 1].
                        tile[(int)((pixel - ULX) / subSample), (int)((row - ULY) / subSample)] = 1;
                    }
                    else
                    {
                        tile[(int)((pixel - ULX) / subSample), (int)((row - ULY) / subSample)] = 0;
                    }
                }
            }
            return tile;
        }
    }
}
