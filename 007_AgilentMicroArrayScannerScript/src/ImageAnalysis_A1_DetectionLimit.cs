/*
 * Averages fixed-size squares over a scanned image file in two channels and reports the mean and
 * standard deviation of those averages. WriteTestParams opens the report, asks for the image path,
 * reads the image size and resolution, and works out how many squares fit. DetectionLimitAnalysis
 * reads one strip of rows per row of squares and records the mean of each square for channels 0
 * and 1. WriteTestResult reports those statistics as Red and Green, and the three must run in this
 * order because each relies on fields set by the one before.
 */
using System;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class ImageAnalysis_A1_DetectionLimit
    {
        private ScriptEnvironment Env;
        private Instrument Instr;
        ScanCollatorClass SC;

        string TiffInputFile;
        int StartX;
        int StartY;

        /// <summary>
        /// Squares are 10 by 10 pixels, and a 50 pixel margin is kept at the left and top and
        /// reserved at the right and bottom.
        /// </summary>
        int SizeY = 10;
        int SizeX = 10;
        int EdgeX = 50;
        int EdgeY = 50;

        int NSquaresX;
        int NSquaresY;

        int PixelSize;
        int ImageSizeX;
        int ImageSizeY;

        bool CommentBlockOpen;

        /// <summary>
        /// One mean per square, row by row: channel 0 goes into rGlobal and channel 1 into gGlobal.
        /// </summary>
        System.Collections.Generic.List<double> rGlobal = new System.Collections.Generic.List<double>();
        System.Collections.Generic.List<double> gGlobal = new System.Collections.Generic.List<double>();

        double rStdDev;
        double gStdDev;

        System.Collections.Generic.List<double> rLocal = new System.Collections.Generic.List<double>();
        System.Collections.Generic.List<double> gLocal = new System.Collections.Generic.List<double>();

        double rMean;
        double gMean;

        int[] NeighborX = { 0, 1, 1 };
        int[] NeighborY = { 1, 0, 1 };

        private HWTestLibSupport HTLS;
        private string outputFolder = "";
        /// <summary>
        /// Setup the test
        /// </summary>
        public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr )
        {
            Env = env;
            Instr = scannerMgr.Instrument;

            HTLS = new HWTestLibSupport( Instr.SerialNumber );
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

            SC = Instr.ScanCollator;

            // The result starts as Fail, so it stays Fail unless Run gets to the end of its try
            // block.
            Env.ScriptResult = (HWTestLibSupport.Fail);
        }

        /// <summary>
        /// Run the scanner test
        /// </summary>
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Detection Limit Analysis.");
            Env.Report.WriteLine("-");

            try
            {
                WriteTestParams();
                DetectionLimitAnalysis();
                WriteTestResult();

                Env.ScriptResult = HTLS.testPassed ? (HWTestLibSupport.Pass) : (HWTestLibSupport.Fail);
            }
            catch (Exception e)
            {
                // Only WriteTestResult opens the summary block, and it keeps this flag set while
                // the block is open, so an exception after the block opens still gets the block
                // closed here.
                if (CommentBlockOpen)
                {
                    HTLS.CloseSummaryCommentBlock();
                }
                string msg = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(msg);
                HTLS.WriteReportResult("Test failed to execute: Test [Fail]");
                Env.ScriptResult = (HWTestLibSupport.Fail);
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// function to calculate the Statistic of each region
        /// </summary>
        public void GetStatistic(string TiffInputFile, int StartX, int StartY, int SizeX, int SizeY, int channel, ref double StdDev, ref double Mean)
        {
            // Reads one channel over columns StartX to StartX+SizeX and rows StartY to
            // StartY+SizeY into rowdata, then returns the standard deviation and mean of rowdata
            // through the ref parameters.
            double[] rowdata = null;
            Instr.ScanCollator.GetEntireCrossSectionData(TiffInputFile,
                                                          (uint)StartX,
                                                          (uint)(StartX + SizeX),
                                                          (uint)StartY,
                                                          (uint)(StartY + SizeY),
                                                          channel, 1.0 / 100.0, ref rowdata);
            StdDev = Stats.StdDev(rowdata);
            Mean = Stats.Mean(rowdata);
        }

        public int Pos2Pixel( double Pos )
        {
            // Multiplies Pos by 1e6 and divides by PixelSize, which the report shows in um, then
            // truncates toward zero; 0.0005 with PixelSize 10 gives 500 / 10 = 50.
            return (int)(Pos * 1.0E6 / PixelSize);
        }

        /// <summary>
        /// Get the test params
        /// </summary>
        public void WriteTestParams()
        {
            Env.Report.WriteLine(string.Format("-Setup Report Summary..."));
            Env.Report.WriteLine(string.Format(" "));
            HTLS.SetupReport(ref outputFolder, "ImageAnalysis", "DetectionLimit", "Detection");

            //Ask Image Name
            TiffInputFile = Env.Input.ShowDialog("Image File Name:");
            // A null reply from the dialog ends the test with an exception, which Run reports as
            // Fail.
            if (TiffInputFile == null)
            {
                throw new Exception("Can't find detection limit image!");
            }
            Env.Report.WriteLine(string.Format("Open Image file..."));
            Env.Report.WriteLine(string.Format(" "));

            //Load Image
            ScanDocument CurrentScanDocument = new ScanDocument(TiffInputFile);

            ImageSizeY = (int)CurrentScanDocument.ImageHeader.ImageLength;
            ImageSizeX = (int)CurrentScanDocument.ImageHeader.ImageWidth;
            PixelSize = (int)CurrentScanDocument.ImageHeader.ResolutionX;

            // Only header values are needed here, so the document is closed; pixel data is read
            // later by file name through the scan collator.
            CurrentScanDocument.Close();

            //Setup from the config
            Env.Report.WriteLine(string.Format("Setup Params..."));
            Env.Report.WriteLine(string.Format(" "));
            StartX = EdgeX;
            StartY = EdgeY;
            // Subtracts EdgeX on both sides and three squares, then one more square after integer
            // division; a 1000 pixel wide image gives (1000 - 100 - 30) / 10 - 1 = 86 squares.
            NSquaresX = (ImageSizeX - EdgeX * 2 - SizeX * 3) / SizeX - 1;
            NSquaresY = (ImageSizeY - EdgeY * 2 - SizeY * 3) / SizeY - 1;

            Env.Report.WriteLine(string.Format("Image size: {0},{1}", ImageSizeX, ImageSizeY));
            Env.Report.WriteLine(string.Format("# of regions across slide: {0},{1}", NSquaresX, NSquaresY));
            Env.Report.WriteLine(string.Format(" "));

            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("Image File: {0}", TiffInputFile));
            HTLS.WriteReportResult(string.Format("Image Size: {0}*{1}", ImageSizeX, ImageSizeY));
            HTLS.WriteReportResult(string.Format("Image Resolution: {0} um", PixelSize));
            HTLS.WriteReportResult(string.Format("UpperLeft Corner: (col,row): {0},{1}", StartX, StartY));
            HTLS.WriteReportResult(string.Format("Square width (pixels): {0}", SizeX));
            HTLS.WriteReportResult(string.Format("Square height (pixels): {0}", SizeY));
            HTLS.WriteReportResult(string.Format("# squares across: {0}", NSquaresX));
            HTLS.WriteReportResult(string.Format("# squares down: {0}", NSquaresY));
        }

        /// <summary>
        /// Do global and local Image analysis
        /// </summary>
        public void DetectionLimitAnalysis()
        {
            Env.Report.WriteLine(string.Format("Detection Limit Analysis..."));
            Env.Report.WriteLine(string.Format(" "));
            //Global
            rGlobal.Clear();
            gGlobal.Clear();

            // Local
            rLocal.Clear();
            gLocal.Clear();
            //Start of Process
            int i = 0;
            int j = 0;
            // These buffers are reused for every square, and each is averaged right after it is
            // copied, so the next copy can overwrite it.
            double[] channel1 = new double[SizeX];
            double[] channel2 = new double[SizeX];
            int sizex = SizeX;
            int sizey = SizeY;
            for (j = 0; j < NSquaresY; j++)
            {
                // Each row of squares starts one square height further down from EdgeY, and StartX
                // goes back to EdgeX.
                StartY = EdgeY + sizey * j;
                StartX = EdgeX;
                System.Collections.Generic.List<double[]> all_channels = null;
                double[] backgroundCrossSection = null;

                // Reads rows StartY to StartY+SizeY across the full width of all squares in one
                // call; each returned channel array begins at StartX.
                SC.GetCrossSectionData(TiffInputFile,
                                        (uint)StartY,
                                        (uint)(StartY + SizeY),
                                        (uint)StartX,
                                        (uint)(StartX + NSquaresX * SizeX),
                                        CrossSectionType.eColumn,
                                        CrossSectionRows.eAll, ref all_channels, ref backgroundCrossSection);

                for (i = 0; i < NSquaresX; i++)
                {
                    // Square i covers elements i*SizeX through i*SizeX+SizeX-1 of the strip, so
                    // with SizeX 10 square 2 is elements 20 to 29. Array.Copy throws if a channel
                    // array is shorter than NSquaresX*SizeX.
                    Array.Copy( all_channels[0], i * sizex, channel1, 0, sizex);
                    Array.Copy( all_channels[1], i * sizex, channel2, 0, sizex);

                    rGlobal.Add(Stats.Mean(channel1));
                    gGlobal.Add( Stats.Mean(channel2));
                }
            }

            // Taken over the square means, so the standard deviation measures how much squares
            // differ from each other, not pixel spread inside a square.
            rStdDev = Stats.StdDev(rGlobal);
            gStdDev = Stats.StdDev(gGlobal);
            rMean = Stats.Mean(rGlobal);
            gMean = Stats.Mean(gGlobal);
        }

        /// <summary>
        /// Write test result
        /// </summary>
        public void WriteTestResult()
        {
            HTLS.OpenSummaryCommentBlock();
            // Set right after the block opens so that Run's catch can close it if a later write
            // throws.
            CommentBlockOpen = true;

            Env.Report.WriteLine(string.Format("Write the test result..."));
            Env.Report.WriteLine(string.Format(" "));

            HTLS.ReportSectionHeader("Results");
            HTLS.WriteReportResult(string.Format(@"Red Channel"));
            HTLS.WriteReportResult(string.Format(@"&nbsp;&nbsp;&nbsp;&nbsp;Mean : {0:F1}", rMean));
            HTLS.WriteReportResult(string.Format(@"&nbsp;&nbsp;&nbsp;&nbsp;StdDev: {0:F1}", rStdDev));
            HTLS.WriteReportResult(string.Format(@"Green Channel"));
            HTLS.WriteReportResult(string.Format(@"&nbsp;&nbsp;&nbsp;&nbsp;Mean : {0:F1}", gMean));
            HTLS.WriteReportResult(string.Format(@"&nbsp;&nbsp;&nbsp;&nbsp;StdDev: {0:F1}", gStdDev));

            HTLS.CloseSummaryCommentBlock();
            CommentBlockOpen = false;
        }
    }
}
