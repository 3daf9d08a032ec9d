/*****************************************************************************
 * CO4_LinearityJitter_A2_LinearityJitter_Analysis.cs 
 * Description:
 *      Scan X-Y linearity test image, and analysis jitter and linearity
 * 
 ****************************************************************************/

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;


namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Measures scan linearity and jitter from a stored bar-target TIFF. The call order matters:
    /// WriteTestParams loads the image and converts the parameter regions to pixels. Next, the two
    /// linearity checks run on those regions. The threshold and edge search then move the start
    /// points, and the jitter checks use the moved start points.
    /// </summary>
    public class CO4_LinearityJitter_A2_LinearityJitter_Analysis
    {
        #region members

        // Test execution environment, for reporting.
        private ScriptEnvironment Env;
        private Instrument Instr;
        private ScanCollatorClass SC;
        /// <summary>
        /// Parameter and result objects taken from the instrument's COP. Run writes the final pass
        /// flag into the results object.
        /// </summary>
        private COLinearityJitterParamsClass LinearityJitterParams;
        private COLinearityJitterResultClass LinearityJitterResults;

        private string TiffInputFile;

        // image params -- will be estimated from SetupParams
        private string vScanPlotName = @"VerticalLinearity_Plot.txt";
        private string hScanPlotName = @"HorizontalLinearity_Plot.txt";

        /// <summary>
        /// These pixel defaults are only placeholders. WriteTestParams overwrites every one of them
        /// with converted parameter values before any analysis reads them.
        /// </summary>
        private int vlSizeY = 20;
        private int vlSizeX = 20;
        private int vlStartX = 10;
        private int vlStartY = 10;

        private int hlSizeY = 20;
        private int hlSizeX = 20;
        private int hlStartX = 10;
        private int hlStartY = 10;

        // Bar params -- will be estimated from ImageHeader
        private string outputFolder = "";
        private int ImageSizeX;
        private int ImageSizeY;
        /// <summary>
        /// Microns per pixel, read from the image header's X resolution and truncated to an
        /// integer. It must be set before Pos2Pixel is called, because Pos2Pixel divides by it.
        /// </summary>
        private int PixelSize;
        private int BarSize;
        private double JitterSpec;
        private double LinearitySpec;
        private double HLSlopeRemovedSpec;
        private bool hLinearity;
        private bool vLinearity;
        private bool vJitter;
        /// <summary>
        /// Intensity level that separates dark from bright, set in Run from a sampled mean. It is
        /// used by both edge finders through FindFirstThreshold.
        /// </summary>
        private int Threshold;
        
        /// <summary>
        /// Tells the catch block whether a summary comment block is open and needs closing.
        /// </summary>
        bool CommentBlockOpen;

        HWTestLibSupport HTLS;

        #endregion

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {

            // Initialize script environment
            Env = env;
            Instr = scannerMgr.Instrument;

            // HWTest support library
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            LinearityJitterParams = Instr.COP.COLinearityJitterParams;
            LinearityJitterResults = Instr.COP.COLinearityJitterResult;

            SC = Instr.ScanCollator;

        }

        
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Linearity and Jitter Test Setup.");
            Env.Report.WriteLine("-");

            // WriteTestParams runs first because it fills outputFolder, TiffInputFile and every
            // pixel region. The plots and cross sections after it depend on those values. A
            // missing image throws here, so the catch block reports the failure.
            try
            {
                /////////////////////////////////////////////////////////////
                //  Linearity and Jitter
                /////////////////////////////////////////////////////////////
                //
                WriteTestParams();
                HTLS.ReportSectionHeader("Results");
                HTLS.OpenSummaryCommentBlock();
                CommentBlockOpen = true;

                VerticalLinearity();
                HorizontalLinearity();

                #region Intensity Threshold
                // The threshold is the truncated mean of a 100 by 100 pixel column cross section
                // at the vertical region's start. For example, samples averaging 812.7 give a
                // threshold of 812.
                double[] CSData = null;
                int nChannel = 0;   // use first channel
                SC.GetCrossSectionDataForChannel(TiffInputFile,
                        (uint)vlStartY,
                        (uint)(vlStartY + 100 - 1),
                        (uint)vlStartX,
                        (uint)(vlStartX + 100 - 1),
                        CrossSectionType.eColumn,
                        CrossSectionRows.eAll,
                        nChannel, ref CSData);
                Threshold = (int)Stats.Mean(CSData);
                #endregion

                #region Jitter bar move
                int nYactualOffset = 0;
                // This searches for the bar edge within 5 lines of vlStartY, using 50 columns and
                // taking the median. If an edge is found, vlStartY moves to 10 lines before that
                // edge. For example, with vlStartY 400 and an edge at offset -2, the new vlStartY
                // is 388. If nothing is found, vlStartY stays as it is.
                if (FindNearbyJitterBarEdge( (UInt32)vlStartY, (UInt32)vlStartX,
                    5, 50, true, nChannel, Threshold, ref nYactualOffset)) {
                    // the valid pos should be 10 lines down
                    vlStartY = vlStartY + nYactualOffset - 10;
                }

                // The vertical jitter check reads vlStartX and vlStartY, so it must run after the
                // refinement above.
                VerticalJitter(true, nChannel);

                int nXactualOffset = 0;
                // The same refinement is made along X for the horizontal region: hlStartX moves to
                // 10 pixels before the detected edge.
                if (FindNearbyJitterBarEdge( (UInt32)hlStartY, (UInt32)hlStartX,
                    5, 50, false, nChannel, Threshold, ref nXactualOffset)) {
                    hlStartX = hlStartX + nXactualOffset - 10;
                }

                VerticalJitter(false, nChannel);

                #endregion

                // The block is closed on the success path and the flag is cleared, so the catch
                // block does not close it a second time.
                HTLS.CloseSummaryCommentBlock();
                CommentBlockOpen = false;

                // The overall result comes from HTLS.testPassed, not from the local hLinearity,
                // vLinearity or vJitter flags.
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail"; 
                LinearityJitterResults.Passed = HTLS.testPassed;



            }
            catch (Exception e)
            {
                // An exception may occur before or after the comment block was opened. The flag
                // makes sure the block is closed only if it is still open.
                if (CommentBlockOpen) {
                    HTLS.CloseSummaryCommentBlock();
                }

                string msg = String.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(msg);
                HTLS.WriteReportResult("Test failed to execute: Test [Fail]");
                Env.ScriptResult = "Fail";
            }
            finally
            {
                // The finally block closes the report on every path, whether the run passed,
                // failed or threw.
                HTLS.CloseReport();
            }

        }




        /// <summary>
        /// Function to find the jitter bar edge that  first intensity higher than / lower than
        /// confine threshold near  targetlinePos
        /// this function is designed to refine the jitter measure area
        /// </summary>
        /// <param name="targetLineY"></param>
        /// <param name="targetLineX"></param>
        /// <param name="nearbyLineRange"></param>
        /// <param name="testSize"></param>
        /// <param name="vertical"></param>
        /// <param name="nChannel"></param>
        /// <param name="threshold"></param>
        /// <param name="nEdgeLinePos"></param>
        /// <returns></returns>
        private bool FindNearbyJitterBarEdge(UInt32 targetLineY, UInt32 targetLineX,
                                            int nearbyLineRange, int testSize, bool vertical,
                                            int nChannel, double threshold, ref int nEdgeLinePos)
        {
            // Returns false for a non-positive search range or sample count, and nEdgeLinePos is
            // left unchanged. Run then keeps the original start position.
            if ( nearbyLineRange <= 0 || testSize <= 0 ||
                    targetLineY < 0 || targetLineX < 0 ) {
                // bad input
                return false;
            }

            double[] CSData = null;
            // Each of the testSize parallel lines gives one detected edge index. The decision
            // rests on the median of these indexes, so a few noisy lines do not move it.
            double[] detectedPos = new double[testSize];
            double[] interpolatedPos = new double[testSize];

            int direction;
            
            if (vertical) {
                // The search window runs from target minus range to target plus range. For
                // example, with a target of 100 and a range of 5 it spans 95 to 105. If the low
                // end goes below zero, only the low end is clamped to zero; end keeps its computed
                // value.
                direction = (int)targetLineY - nearbyLineRange;
            } else {
                direction = (int)targetLineX - nearbyLineRange;
            }

            int end = direction + nearbyLineRange * 2;
            if ( direction < 0)
                direction = 0;
            // If clamping leaves a window of one sample or less, there is no room to find an edge,
            // so the method returns false.
            if ( end <= (direction + 1) )
                return false;


            for (int i = 0; i < testSize; i++)
            {
                if (vertical){
                    // In the vertical case, each pass takes a one-pixel strip at column
                    // targetLineX+i spanning the window's rows. In the horizontal case, it takes
                    // row targetLineY+i spanning the window's columns.
                    SC.GetCrossSectionDataForChannel(TiffInputFile,
                        (UInt32)direction,
                        (UInt32)end,
                        (UInt32)(targetLineX + i),
                        (UInt32)(targetLineX + i + 1),
                        CrossSectionType.eRow,
                        CrossSectionRows.eAll,
                        nChannel, ref CSData);
                    }
                else
                {
                    SC.GetCrossSectionDataForChannel(TiffInputFile,
                        (UInt32)(targetLineY + i),
                        (UInt32)(targetLineY + i + 1),
                        (UInt32)direction,
                        (UInt32)end,
                        CrossSectionType.eColumn,
                        CrossSectionRows.eAll,
                        nChannel, ref CSData);
                }

                // find the bar edge by first ignore first block
                bool first = false;
                int edgePoint = 0;
                // The edge counts only when a sample above the threshold follows at least one
                // sample below it. This skips a bright block at the start of the window. Samples
                // exactly at the threshold are ignored. If no such rise exists, edgePoint stays at
                // 0.
                for (int n = 0; n < CSData.Length; n++)
                {
                    // ignore first block
                    if (CSData[n] < threshold)
                    {
                        first = true;
                    }
                    if (first && CSData[n] > threshold)
                    {
                        edgePoint = n;
                        break;
                    }
                }

                detectedPos[i] = (edgePoint);
                if (edgePoint > 0)
                {
                    // This finds the sub-pixel crossing by linear interpolation between the two
                    // samples around the rise. For example, with edgePoint 7, sample values 40 and
                    // 80, and a threshold of 60, the result is 6 + 20/40 = 6.5.
                    interpolatedPos[i] = (edgePoint - 1) + (threshold - CSData[edgePoint - 1]) / (CSData[edgePoint] - CSData[edgePoint - 1]);
                }
            }

            double dMeanDetectedPos = Stats.Mean(detectedPos);
            double dStdevDetectedPos = Stats.StdDev(detectedPos);
            double dMedianDetectedPos = Stats.Median(detectedPos);

            double dMeanInterPos = Stats.Mean(interpolatedPos);
            double dStderrInterPos = Stats.StdDev(interpolatedPos);
            double dMedianInterPos = Stats.Median(interpolatedPos);

            // The median edge index is rounded to the nearest whole number. A median of 0, meaning
            // most lines found no edge, counts as failure.
            int nEdge = (int)(Stats.Median(detectedPos) + 0.5);
            if (nEdge <= 0) {
                return false;
            }

            if (vertical) {
                // The result is the edge's offset from the target line. For example, with a window
                // start of 95, an edge at 3 and a target of 100, the result is -2.
                nEdgeLinePos = direction + nEdge - (int)targetLineY;
            } else {
                nEdgeLinePos = direction + nEdge - (int)targetLineX;
            }

            return true;
        }

        /// <summary>
        /// Vertical Jitter
        /// </summary>
        /// For better test both Vertical and Horizontal Jitter
        public void VerticalJitter(bool vertical, int nChannel)
        {
            if (vertical) {
                Env.Report.WriteLine(String.Format("\r\n-Vertical Jitter Test..."));
            } else {
                Env.Report.WriteLine(String.Format("\r\n-Horizontal Jitter Test..."));
            }

            int MaxTestSize;
            if (vertical) {
                // This counts how many whole bars fit along the region's length. The vertical case
                // divides the region height by BarSize; the horizontal case divides the region
                // width by BarSize.
                MaxTestSize = (vlSizeY / BarSize);
            } else {
                MaxTestSize = (hlSizeX / BarSize);
            }

            int TestPosition = 4;
            int TestLines = 10;   //  per position lines
            // The 20 test bars (two sets of 10) are removed from the count, and the rest is split
            // into the gap between the 4 positions. For example, with 100 bars this gives (100 -
            // 20) / 4 = 20 bars, so the positions start 0, 400, 800 and 1200 pixels apart when
            // BarSize is 20.
            int LineAreaWidth = (MaxTestSize - TestLines * 2) / TestPosition;
            int LineAreaHeight = 20;

            double[] PosJitter = new double[TestLines];
            double[] LocalJitterMin = new double[TestPosition];

            // Start Position for jitter test
            int testStartLinePos = 20;
            int StartX = vlStartX;
            int StartY = vlStartY;

            Env.Report.WriteLine(String.Format("\r\nTesting Params: test psitions = {0}, lines per position = {1},"
                + " line area height = {2}, line area width ={3}",
                TestPosition, TestLines,
                vertical ? BarSize : LineAreaHeight,
                vertical ? LineAreaHeight : BarSize));

            // Each position moves along the scan axis by LineAreaWidth bars, while the other
            // coordinate stays at the region start.
            for (int p = 0; p < TestPosition; p++)
            {
                if (vertical) {
                    StartX = vlStartX;
                    StartY = vlStartY + LineAreaWidth * p * BarSize;
                } else {
                    StartX = hlStartX + LineAreaWidth * p * BarSize;
                    StartY = hlStartY;
                }

                Env.Report.WriteLine(String.Format("\r\nPosition {0}: [startX = {1}, startY = {2}]", p+1, StartX, StartY));
                int startX = StartX;
                int startY = StartY;

                for (int i = 0; i < TestLines; i++)
                {
                    if (vertical)
                        startY = StartY + i * BarSize;
                    else
                        startX = StartX + i * BarSize;

                    // At each position, 10 lines spaced one bar apart are measured. Each line
                    // gives a peak-to-peak edge spread over 20 pixels.
                    PosJitter[i] = SingleLinevJitter((UInt32)startY, (UInt32)startX, LineAreaHeight, vertical, nChannel);

                    Env.Report.WriteLine(String.Format("Jitter at Line {0} = {1:0.0} Pixels [test area: startX = {2}, startY = {3}]",
                        i, PosJitter[i], startX, startY));
                }

                // The median of the 10 line values stands for the position, so a single bad line
                // does not decide the result.
                LocalJitterMin[p] = Stats.Median(PosJitter);
                Env.Report.WriteLine(String.Format("\r\nMin Jitter (Median of {0} line) for position {1} are {2:0.0} Pixels", TestLines, p+1, LocalJitterMin[p]));

            }

            // The worst position decides the result, and the test passes only when it is strictly
            // below JitterSpec. The horizontal call writes to the same vJitter field as the
            // vertical one.
            double MaxJitter = Stats.Max(LocalJitterMin);
            vJitter = MaxJitter < JitterSpec;

            if (vertical) {
                HTLS.WriteReportResult(String.Format("Vertical_Jitter: {0:0.00} Pixel [<={1:0.0}] [{2}]", MaxJitter, JitterSpec, vJitter ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("Vertical_Jitter: {0:0.00} Pixel [<={1:0.0}] [{2}]", MaxJitter, JitterSpec, vJitter ? "Pass" : "Fail"));
            } else {
                HTLS.WriteReportResult(String.Format("Horizontal_Jitter: {0:0.00} Pixel [<={1:0.0}] [{2}]", MaxJitter, JitterSpec, vJitter ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("Horizontal_Jitter: {0:0.00} Pixel [<={1:0.0}] [{2}]", MaxJitter, JitterSpec, vJitter ? "Pass" : "Fail"));
            }

            Env.Report.WriteLine(String.Format("\r\nSize of the {0}_Jitter: {1}(Pixel)[{2}](Spec: <{3} Pixel)", vertical ? "Vertical" : "Horizontal", MaxJitter, vJitter ? "Pass" : "Fail", JitterSpec));
        }



        private double SingleLinevJitter(UInt32 StartY, UInt32 StartX, int Size, bool vertical, int nChannel)
        {
            double[] CSData = null;
            double[] LinePos = new double[Size];

            UInt32 startX = StartX;
            // The initial end values span one bar length. On each pass only the axis being stepped
            // is narrowed to a single pixel, so every cross section runs BarSize pixels across the
            // edge.
            UInt32 endX = StartX + (UInt32)BarSize;
            UInt32 startY = StartY;
            UInt32 endY = StartY + (UInt32)BarSize;
            CrossSectionType csType = CrossSectionType.eBoth;

            // Steps one pixel at a time along the edge, recording the sub-pixel crossing position
            // for each step.
            for (int l = 0; l < Size; l++)
            {
                if (vertical) {
                    startX = StartX + (UInt32)l;
                    endX = startX + 1;
                    csType = CrossSectionType.eRow;
                } else {
                    startY = StartY + (UInt32)l;
                    endY = startY + 1;
                    csType = CrossSectionType.eColumn;
                }
                // Get the cross section data for the x position
                SC.GetCrossSectionDataForChannel(TiffInputFile,
                    startY, endY, startX, endX, csType,
                    CrossSectionRows.eAll, nChannel, ref CSData);

                LinePos[l] = FindFirstThreshold(CSData, Threshold);
            }

            // Returns the peak-to-peak spread of the edge position in pixels. A line where no
            // crossing is found contributes 0 to this range.
            return Stats.Max(LinePos) - Stats.Min(LinePos);
        }
        /// <summary>
        /// Finds the first rise from below the threshold to above it, with linear interpolation
        /// between the two samples around the rise. A match can never be at index 0, because the
        /// same sample cannot be both below and above the threshold. A return of 0 therefore means
        /// no crossing was found.
        /// </summary>
        private double FindFirstThreshold(double[] OneLineData, int Threshold)
        {
            bool stage = false;
            int point = 0;

            for (int i = 0; i < OneLineData.Length; i++)
            {
                if (OneLineData[i] < Threshold)
                {
                    stage = true;
                }
                if (stage && OneLineData[i] > Threshold)
                {
                    point = i;
                    break;
                }
            }
            double interpolation = 0;
            if (point > 0) {
                interpolation = point - 1 + (Threshold - OneLineData[point-1]) / (OneLineData[point]-OneLineData[point-1]);
            }
            return interpolation;
        }

        public void WriteTestParams()
        {
            Env.Report.WriteLine(String.Format("-Setup Report Summary..."));
            Env.Report.WriteLine(String.Format(" "));

            // SetupReport fills outputFolder through ref. The plot paths in the linearity methods
            // are built from outputFolder, so this call must come first.
            HTLS.SetupReport(ref outputFolder, "CO4-LinearityJitter", "LinearityJitterAnalysis", "LinearityJitter");

            TiffInputFile = LinearityJitterParams.TiffFile;

            if (TiffInputFile == null)
            {
                throw(new Exception("Can't find linearity Jitter image"));
            }

            // Get image info from Image file
            Env.Report.WriteLine(String.Format("Open Image file..."));
            Env.Report.WriteLine(String.Format(" "));
            // Only the header is needed from the image. The document is closed as soon as the size
            // and resolution have been read.
            ScanDocument spotDoc = new ScanDocument(TiffInputFile);
            ImageSizeX = (int)spotDoc.ImageHeader.ImageLength;
            ImageSizeY = (int)spotDoc.ImageHeader.ImageWidth;
            PixelSize = (int)spotDoc.ImageHeader.ResolutionX; // post - um
            spotDoc.Close();

            // Convert mm Parameters to Pixel
            Env.Report.WriteLine(String.Format("Setup Params..."));
            Env.Report.WriteLine(String.Format(" "));

            // Each parameter is given in meters and converted to pixels with Pos2Pixel. The three
            // spec values stay in meters and are converted to microns where they are compared.
            vlSizeX = Pos2Pixel(LinearityJitterParams.vlSizeX);
            vlSizeY = Pos2Pixel(LinearityJitterParams.vlSizeY);
            vlStartX = Pos2Pixel(LinearityJitterParams.vlStartX);
            vlStartY = Pos2Pixel(LinearityJitterParams.vlStartY);
            hlSizeX = Pos2Pixel(LinearityJitterParams.hlSizeX);
            hlSizeY = Pos2Pixel(LinearityJitterParams.hlSizeY);
            hlStartX = Pos2Pixel(LinearityJitterParams.hlStartX);
            hlStartY = Pos2Pixel(LinearityJitterParams.hlStartY);
            BarSize = Pos2Pixel(LinearityJitterParams.BarSize);
            JitterSpec = LinearityJitterParams.JitterSpec;
            LinearitySpec = LinearityJitterParams.LinearitySpec;
            HLSlopeRemovedSpec = LinearityJitterParams.HLSlopeRemovedSpec;

            Env.Report.WriteLine(String.Format("Image size: {0},{1}", ImageSizeX, ImageSizeY));
            Env.Report.WriteLine(String.Format(" "));

            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("Image File: {0}", TiffInputFile));
            HTLS.WriteReportResult(String.Format("Image Size: {0}*{1}", ImageSizeX, ImageSizeY));
            HTLS.WriteReportResult(String.Format("Image Resolution: {0} um", PixelSize));

        }
        /// <summary>
        /// convert um to pixle. input unit is meter format, so use 1e6
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public int Pos2Pixel(double Value)
        {
            // Converts meters to microns, divides by microns per pixel, and truncates the result.
            // For example, 0.002 m with a 5 um pixel gives 2000 / 5 = 400 pixels.
            return (int)(Value * 1e6 / PixelSize);
        }

        /// <summary>
        /// use the ScanCollator function to analyze Linearity error
        /// </summary>
        public void VerticalLinearity()
        {
            Env.Report.WriteLine(String.Format("\r\n-Vertical Linearity Test..."));
            double slope;
            List<double[]> lineFit = new List<double[]>();
            double averagePercentMissed = 0.0;
            // FindBars returns the fit slope, the fraction of bars missed, and lineFit. In
            // lineFit, element 0 holds positions and element 1 holds linearity errors, as the plot
            // axes show.
            SC.FindBars(TiffInputFile, (UInt32)vlStartY, (UInt32)(vlStartY + vlSizeY)
                , (UInt32)vlStartX, (UInt32)(vlStartX + vlSizeX)
                , CrossSectionType.eRow, 1, BarSize,
                out slope, ref lineFit, ref averagePercentMissed);

            Env.Report.WriteLine(String.Format("\nSlope = {0}, Offset = {1}, Percent missed = {2:0.0}%", slope, (1 - slope) * vlSizeY,
                averagePercentMissed * 100));
            // The peak error ignores the outer 1% on each side. For example, a 99th percentile of
            // 3.2 and a 1st percentile of -4.5 give 4.5 um.
            double maxError = Math.Max(Stats.PercentileN(lineFit[1], 99), Math.Abs(Stats.PercentileN(lineFit[1], 1)));

            //
            // Apply Threshold
            // Clip the line error samples to +/-10um before plotting.
            ApplyThreshold(lineFit[1], 10);


            // The clipping runs after maxError is computed, so it changes only the plotted data,
            // not the pass decision. The spec is converted from meters to microns for the
            // comparison.
            vLinearity = maxError < (LinearitySpec * 1e6);

            // Report and Summary the Analysis results
            string LinearAnalysisResults = String.Format("Vertical_Linearity: {0:0.00} um [<={1:0.0}] [{2}]",
                maxError, LinearitySpec * 1e6, vLinearity ? "Pass" : "Fail");
            HTLS.WriteReportResult(LinearAnalysisResults);
            HTLS.WriteSummaryResult(LinearAnalysisResults);

            // Plot Linearity of scan, and data report
            string[] label = { "Intensity", "Channel1", "Channel2", "Channel1Fit", "Channel2Fit" };
            // The plot file is written into the report's output folder, and a link to it is added
            // to the report.
            Stats.Plot(lineFit[0], lineFit[1], outputFolder + "\\" + vScanPlotName, "Positions (mm)", "Linearity Error (um)", label, false, false);

            HTLS.InsertLink(vScanPlotName, "[Scanner CheckOut - Vertical Linearity Plot]");

            HTLS.WriteReportResult(String.Format(""));
        }

        /// <summary>
        /// Clamps each value in place to the range from -|Threshold| to +|Threshold|. For example,
        /// with a threshold of 10, 12.3 becomes 10 and -15 becomes -10. The caller's array is
        /// changed directly.
        /// </summary>
        private void ApplyThreshold(double[] Data, double Threshold)
        {
            double Thresh = Math.Abs(Threshold);
            for (int i = 0; i < Data.Length; i++)
            {
                if (Data[i] > Math.Abs(Thresh))
                {
                    Data[i] = Math.Abs(Thresh);
                }
                else if (Data[i] < -Math.Abs(Thresh))
                {
                    Data[i] = -Math.Abs(Thresh);
                }
            }
        }

        /// <summary>
        /// Get the fitted slope from fitted end to end
        /// </summary>
        /// <param name="edgeRawData"></param>
        /// <returns></returns>
        public double GetHLEdgesEnd2EndSlope(List<double[]> edgeRawData)
        {
            // Returns 0, meaning no slope, unless it gets exactly two arrays of equal length with
            // at least 30 samples each.
            if (edgeRawData == null || edgeRawData.Count != 2)
            {
                return 0.0;
            }

            int endsSampleSize = 15;
            double[] RawEdgeData1 = (double[])edgeRawData[0];
            double[] RawEdgeData2 = (double[])edgeRawData[1];

            if (RawEdgeData1.Length < endsSampleSize * 2 || RawEdgeData1.Length != RawEdgeData2.Length)
            {
                return 0.0;
            }

            double[] endTmp = new double[endsSampleSize];
            int dataLength = RawEdgeData1.Length;
            double avgStart = 0.0;
            double avgEnd = 0.0;
            double avgEdge1Start = 0.0;
            double avgEdge1End = 0.0;

            // Start and End values for RawEdgeData1
            for (int i = 0; i < endsSampleSize; i++)
            {
                endTmp[i] = RawEdgeData1[i];
            }
            avgStart = Stats.Mean(endTmp);

            // The last 15 samples start at length minus 15. For example, with 200 samples they are
            // indexes 185 to 199.
            int endDataPosition = dataLength - endsSampleSize;
            for (int i = 0; i < endsSampleSize; i++)
            {
                endTmp[i] = RawEdgeData1[endDataPosition + i];
            }
            avgEnd = Stats.Mean(endTmp);

            // Start and End values for RawEdgeData2
            for (int i = 0; i < endsSampleSize; i++)
            {
                endTmp[i] = RawEdgeData2[i];
            }
            avgEdge1Start = Stats.Mean(endTmp);

            for (int i = 0; i < endsSampleSize; i++)
            {
                endTmp[i] = RawEdgeData2[dataLength - endsSampleSize + i];
            }
            avgEdge1End = Stats.Mean(endTmp);

            // Make sure there is no crash
            if (avgEnd != avgStart)
            {
                // The slope is the change in the second array's end averages divided by the change
                // in the first array's. For example, (3 - (-1)) / (20.5 - 0.5) gives 0.2. When the
                // first array's end averages are equal, the method returns 0.
                return (avgEdge1End - avgEdge1Start) / (avgEnd - avgStart);
            }

            return 0.0;
        }
        /// <summary>
        /// Do the scan with a horizontal linearity target, and analyzing linearity error
        /// </summary>
        public void HorizontalLinearity()
        {
            Env.Report.WriteLine(String.Format("\r\n-Horizontal Linearity Test..."));
            double slope;
            List<double[]> lineFit = new List<double[]>();
            double averagePercentMissed = 0.0;
            // This is the same bar fit as the vertical check, but along columns over the
            // horizontal region.
            SC.FindBars(TiffInputFile, (UInt32)hlStartY, (UInt32)(hlStartY + hlSizeY)
                , (UInt32)hlStartX, (UInt32)(hlStartX + hlSizeX),
                CrossSectionType.eColumn, 0, BarSize,
                out slope, ref lineFit, ref averagePercentMissed);

            Env.Report.WriteLine(String.Format("\nSlope = {0}, Offset = {1}, Percent missed = {2:0.0}%", slope, (1 - slope) * hlSizeX,
                averagePercentMissed * 100));
            double maxError = Math.Max(Stats.PercentileN(lineFit[1], 99), Math.Abs(Stats.PercentileN(lineFit[1], 1)));

            // The errors are clipped after the peak is taken. The clipped values are also what the
            // slope-removal step below works on.
            ApplyThreshold(lineFit[1], 10);
            hLinearity = maxError < (LinearitySpec * 1e6);

            // Report and Summary the Analysis results
            string LinearAnalysisResults = String.Format("Horizontal_Linearity: {0:0.00} um [<={1:0.0}] [{2}]",
                maxError, LinearitySpec * 1e6, hLinearity ? "Pass" : "Fail");
            HTLS.WriteReportResult(LinearAnalysisResults);
            HTLS.WriteSummaryResult(LinearAnalysisResults);

            // Plot Linearity of scan
            string[] label = { "Red Channel", "Green Channel", "Channel2", "Channel1Fit", "Channel2Fit" };
            Stats.Plot(lineFit[0], lineFit[1], outputFolder + "\\" + hScanPlotName, "Positions (mm)", "Linearity Error (um)", label, false, false);

            HTLS.InsertLink(hScanPlotName, "[Scanner CheckOut - Horizontal Linearity Plot]");
            HTLS.WriteReportResult(String.Format(""));

            // Specialized horizontal error data analysis
            // Slope calc & removal

            double[] modifiedLinearityError = new double[lineFit[1].Length];

            // This optional step measures the linearity error after removing the overall trend
            // between the two ends. Failing this limit is reported as Evaluate, not Fail.
            if (LinearityJitterParams.DoHLSlopeRemovedTest)
            {
                double HLSlopeRemovedThreshold = HLSlopeRemovedSpec * 1e6;
                double HLSlopeValue = GetHLEdgesEnd2EndSlope(lineFit);

                for (int i = 0; i < lineFit[1].Length; i++)
                {
                    // Each error has the position times the end-to-end slope subtracted from it.
                    // If the slope is 0, the errors are left unchanged.
                    modifiedLinearityError[i] = lineFit[1][i] - (lineFit[0][i] * HLSlopeValue);
                }

                double maxErrorSlopeRemoved = Math.Max(Stats.PercentileN(modifiedLinearityError, 99),
                                                        Math.Abs(Stats.PercentileN(modifiedLinearityError, 1)));

                LinearAnalysisResults = String.Format("Horizontal_Linearity_SlopeRemoved: {0:0.00} um [<={1:0.0}] [{2}]",
                    maxErrorSlopeRemoved, HLSlopeRemovedThreshold, Math.Abs(maxErrorSlopeRemoved) < HLSlopeRemovedThreshold ? "Pass" : "Evaluate");
                HTLS.WriteReportResult(LinearAnalysisResults);
                HTLS.WriteSummaryResult(LinearAnalysisResults);

                // Plot Linearity of scan
                string dataFileName = "HorizontalLinearity_SlopeRemoved_Plot.txt";
                string[] labels = { "Red Channel", "Green Channel", "Channel2", "Channel1Fit", "Channel2Fit" };
                Stats.Plot(lineFit[0], modifiedLinearityError, outputFolder + "\\" + dataFileName, "Positions (mm)", "Linearity Error [Slope Removed] (um)", labels, false, false);

                HTLS.InsertLink(dataFileName, "[Scanner CheckOut - Horizontal Linearity with Slope Removed Plot]");
                HTLS.WriteReportResult(String.Format(""));
            }
        }
    }
}
