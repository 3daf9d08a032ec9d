//----------------------------------------------------------------------------

using System;

namespace Datum
{
    /// <summary>
    /// Finds a spot centre by sliding a ring-shaped weight template across a square tile and
    /// keeping the offset with the highest weighted sum.
    /// </summary>
    internal class TemplateMatcher
    {
        /// <summary>
        /// Square of side numPixels, holding +1 (spot), -1 (background) or 0 (ignored). It stays
        /// null until FillTemplate runs, and MatchTemplate needs it.
        /// </summary>
        public int[,] template;
        private uint numPixels;
        private double totalWeight;

        //----------------------------------------------------------------------------
        //Computes template used to find cluster centers.
        //The template consists of:
        //                        an outer square of cluster pixels
        //                        an inner diagonal square of non-cluster pixels
        //                        an inner square of cluster pixels
        //                        an exterior of non-cluster pixels
        //The method filling the template measures the distance from the current
        //pixel to a "center point" (45, 45), where the array is assumed to be 100
        //microns by 100 microns.  This method is very inefficient and could be 
        //optimized, but it needs to be run once per image and so is not a 
        //significant performance hit.
        //In the template, a positive weight indicates a high probability that the
        //template is centered on a cluster, a negative weight indicates a high
        //probability that there is no cluster in the pixel, and zero indicates
        //indifference.
        public void FillTemplate(uint pixelSize)
        {
            //For ease of use, 'a' is half the pixel size.
            uint a = 100 / pixelSize;

            //'numPixles' is the number of pixels that make up the template.
            numPixels = 9 * a + 1;

            //Define template array.
            template = new int[numPixels, numPixels];
            totalWeight = 0;

            //'b' is the radius of the circle that is the center
            //of the array.
            double b = 4.5 * (100 / pixelSize);
            
            //For all pixels in the template...
            for (int i = 0; i < numPixels; i++)
            {
                // Example: pixelSize 10 gives a = 10, numPixels = 91 and b = 45, so the rings are
                // centred on index 45, which is (numPixels - 1) / 2. Integer division makes a = 0
                // for pixelSize over 100, and pixelSize 0 throws.
                for (int j = 0; j < numPixels; j++)
                {
                    //'c' is the distance from the current pixel to the center
                    //of the array.
                    double c = Math.Sqrt(Math.Pow(b - i, 2) + Math.Pow(b - j, 2));

                    //If the distance does not exceed a pixel...
                    //Note that 'a' is equal to half the size of a pixel.
                    if (c < a)
                    {
                        //Template value is non-cluster.
                        template[i,j] = -1;
                    }

                    //Else if distance exceeds one but not two pixels...
                    else if (c < 2 * a)
                    {
                        //Template value is cluster.
                        template[i, j] = 1; 

                        //Update total weight of template.
                        totalWeight += 1;
                    }
                    
                    //Else if distance exceeds two but not three pixels...
                    else if (c < 3 * a)
                    {
                        //Template value is non-cluster.
                        template[i, j] = -1;
                    }

                    //Else if distance exceeds three but not four pixels...
                    else if (c < 4 * a)
                    {
                        //Template value is cluster.
                        template[i, j] = 1;

                        //Update total weight of template.
                        totalWeight += 1;
                    }
                    
                    //Else if distance exceeds four but not sqrt(20) pixels...
                    //It turns out that this is approximately the farthest 
                    //one has to go to the northeast or southeast to find a pixel that would
                    //include some of the background from the scan.
                    else if (c < Math.Sqrt(20) * a)
                    {
                        //Template value is non-cluster.
                        template[i, j] = -1;
                    }
                    
                    //Else...
                    else
                    {
                        //Template value is indifferent.
                        template[i, j] = 0;
                    }
                }
            }
        }

        //---------------------------------------------------------------------------

        public void MatchTemplate(int[,] tile, int[,] result, ref uint bestX,
         ref uint bestY)
        {
            //Define sizes of relevant arrays and initialize
            //non-local parameters.
            uint numPixelsInTile = (uint) tile.GetUpperBound(0) + 1;
            // The tile must be square and at least numPixels wide, because diff is unsigned.
            // Offsets 0 to diff - 1 are swept. Example: a 200-pixel tile with a 91-pixel template
            // gives 109 offsets.
            uint diff = numPixelsInTile - numPixels;
            // Starting at 0 means only a positive score moves the best position. If no offset
            // scores above 0, bestX and bestY keep the values the caller passed in.
            double max = 0;
            double tilePart;

            //For all the pixels in the image, sweep the template...
            //Note that outer subscript, 'i,' runs the y coordinate, 
            //which can include bounds errors of the form 
            //template[tile index, template index].
            for (uint i = 0; i < diff; i++)
            {
                //Also notice that for the inner subscript, 'j,' we are addressing
                //a two-dimensional array.  Historically, 'j' has also been used 
                //to run the offset in the y direction, which is incorrect in my
                //opinion.  I have sought to clean up the code related to this by 
                //processing a two dimensional array against a two dimensional 
                //array.
                for (uint j = 0; j < diff; j++)
                {
                    // Each offset's score is built from scratch.
                    tilePart = 0;

                    for (uint m = 0; m < numPixels; m++)
                    {
                        for (uint n = 0; n < numPixels; n++)
                        {
                            // The template's first index pairs with the tile's first index and
                            // with j. So j becomes bestX and i becomes bestY.
                            tilePart += template[n, m] * tile[j + n, i + m];
                        }
                    }
                    // The test is strictly greater, so on equal scores the first offset swept
                    // wins.
                    if (tilePart > max)
                    {
                        max = tilePart;
                        // The stored position is the template centre, not its corner. With
                        // numPixels 91 the centre is j + 45.
                        bestX = j + (numPixels - 1) / 2;
                        bestY = i + (numPixels - 1) / 2;
                    }
                    // Negative scores are written as 0, so result never holds values below zero.
                    tilePart = (tilePart > 0 ? tilePart : 0);
                    // The score is scaled per unit of positive template weight, times 1000.
                    // Example: a score of 500 with totalWeight 2000 is stored as 250. result must
                    // be as large as the tile.
                    result[j + (numPixels - 1) / 2, i + (numPixels - 1) / 2] = (int)(tilePart * 1000 / totalWeight);
                }
            }
        }   
    }
}
