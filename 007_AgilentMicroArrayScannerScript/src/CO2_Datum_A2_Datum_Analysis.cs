/*
 * Measures scanner geometry from a pair of datum test images. It finds datum features at four
 * corners of the left and right images and derives rotation, skew and datum position from them. It
 * then compares even and odd scan lines, and red and green channels, to derive the even/odd offset
 * and the green laser offsets. Setup must run before Run, which loads parameters with
 * SetTestParams and then calls ReadDatumShift, DatumRotationSkew and LaserOffset_EvenOddShift in
 * that order. These steps share state through fields, and DatumRotationSkew moves the
 * cross-section windows to the found datum before the offset analysis reads them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.DataProcLib;

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Per-run state lives in fields, so one instance serves one Setup/Run sequence; values set by
    /// SetTestParams and DatumRotationSkew are prerequisites of the later steps.
    /// </summary>
    public class CO2_Datum_A2_Datum_Analysis
    {
        private ScriptEnvironment Env;
        private Instrument Instr;
        private CODatumParamsClass DatumParams;
        private CODatumResultClass DatumResults;
        private string TiffInputFile_Left;
        private string TiffInputFile_Right;
        private ScanCollatorClass SC;
        /// <summary>
        /// Side of the square search template in pixels, from DatumTemplateSize converted with
        /// Pos2Pixels.
        /// </summary>
        private uint SizeXY;
        /// <summary>
        /// Expected datum feature column in pixels; DatumRotationSkew subtracts it from the found
        /// column to get the datum displacement.
        /// </summary>
        private int DatumFeatureX;
        private int DatumFeatureY;
        /// <summary>
        /// Micrometres per pixel, read from the left image's X resolution; every pixel/position
        /// conversion in this class multiplies or divides by it.
        /// </summary>
        private uint PixelSize;
        /// <summary>
        /// Reset to 0 in SetTestParams, then set to the mean intensity of the template window of
        /// each image before that image's datum searches.
        /// </summary>
        private uint IntensityThreshold;
        private double GapX;
        private double GapY;
        private double DesiredDatumX;
        private double DesiredDatumY;
        private double DatumXOffsetSpec;
        private double DatumYOffsetSpec;
        /// <summary>
        /// Rotation and skew limits are held in mrad after SetTestParams multiplies the parameters
        /// by 1000, matching the mrad angles computed in DatumRotationSkew.
        /// </summary>
        private double RotationSpec;
        private double SkewSpec;
        private double EvenOddShiftSpec;
        private double LaserOffsetSpec;
        private double DesiredLaserOffsetX;
        private double DesiredLaserOffsetY;
        /// <summary>
        /// Left column of the template window in pixels, placed so the window is centred on the
        /// expected feature.
        /// </summary>
        private uint StartX;
        /// <summary>
        /// Image height minus two; used as an upper clamp so a template window that starts at
        /// NumRows - SizeXY stays inside the image.
        /// </summary>
        private uint NumRows;
        private double GreenLaserOffsetX ;
        private double GreenLaserOffsetY;
        private string ScanPlotName = "CheckOut_EvenOddShift_Plot.txt";
        private string ScanPlotName1 = "CheckOut_LaserOffsetY_Plot.txt";
        private string ScanPlotName2 = "CheckOut_LaserOffsetX_Plot.txt";
        private bool SkewPassed;
        private bool EvenOddShiftPassed;
        /// <summary>
        /// Bounds of the vertical cross-section window; loaded from parameters, then offset by the
        /// found datum's pixel position in ShiftEvenOddCoordinate.
        /// </summary>
        private int  vStartRow;
        private int vEndRow;
        private int vStartCol;
        private int vEndCol;
        /// <summary>
        /// Bounds of the horizontal cross-section window, used for the even/odd comparison and the
        /// fast-stage red/green comparison.
        /// </summary>
        private int hStartRow;
        private int hEndRow;
        private int hStartCol;
        private int hEndCol;
        /// <summary>
        /// Overwritten by SetTestParams with the centred template row before any search uses it.
        /// </summary>
        uint StartY = 1500;
        /// <summary>
        /// Records whether the summary comment block is open, so the exception handler in Run
        /// closes it only when needed.
        /// </summary>
        bool CommentBlockOpen = false;
        double DatumXCorrection = 0;
        double DatumYCorrection = 0;
        double DatumAngleCorrection = 0;
        /// <summary>
        /// Passed to every DatumParams built for the datum searches.
        /// </summary>
        private uint SubSample = 5;
        /// <summary>
        /// Filled by HTLS.SetupReport through ref; the plot files are written under this folder.
        /// </summary>
        private string outputFolder = "";
        private HWTestLibSupport HTLS;
        /// <summary>
        /// Set up the test environment
        /// </summary>
        /// <param name="env"> script environment</param>
        /// <param name="scannerMgr"> scanner manager</param>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;

            Instr = scannerMgr.Instrument;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            SC = Instr.ScanCollator;
            DatumParams = Instr.COP.CODatumParams;
            DatumResults = Instr.COP.CODatumResult;
            TiffInputFile_Left = DatumParams.LeftTiffFile;
            TiffInputFile_Right = DatumParams.RightTiffFile;
        }

        /// <summary>
        /// Run the CO2-Datum C# script
        /// </summary>
        public void Run()
        {
            // Order matters: SetTestParams fills the fields every later step reads, ReadDatumShift
            // loads the corrections DatumRotationSkew subtracts, and DatumRotationSkew shifts the
            // windows LaserOffset_EvenOddShift samples.
            try
            {
                Env.Report.WriteLine(string.Format("Setup Report Summary..."));
                HTLS.SetupReport(ref outputFolder, "CO2-Datum", "DatumAnalysis", "Datum");

                Env.Report.WriteLine(string.Format("Setup Params..."));
                SetTestParams();
                // Cleared before any measurement, so a run that throws partway leaves the stored
                // result as failed.
                DatumResults.Passed = false;

                HTLS.ReportSectionHeader("Result");
                HTLS.OpenSummaryCommentBlock();
                // Set right after opening, so the catch block knows a close is owed.
                CommentBlockOpen = true;
                ReadDatumShift();
                DatumRotationSkew();
                HTLS.WriteReportResult("&nbsp;");
                LaserOffset_EvenOddShift();
                // The overall verdict comes from the support library's testPassed flag, not from
                // the local pass booleans computed in this class.
                DatumResults.Passed = HTLS.testPassed;

                HTLS.CloseSummaryCommentBlock();
                CommentBlockOpen = false;

                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (System.Exception ex)
            {
                // An exception from SetupReport or SetTestParams arrives before the block opens,
                // so the flag stops a close of a block that was never opened.
                if (CommentBlockOpen)
                {
                    HTLS.CloseSummaryCommentBlock();
                }
                string msg = string.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(msg);
                HTLS.WriteReportResult("Test failed to execute: Test [Fail]");
                Env.ScriptResult = "Fail";
                // Rethrows after recording Fail so the caller still sees the exception; the
                // finally block closes the report on both paths.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// Get Datum shift
        /// </summary>
        private void ReadDatumShift()
        {
            // Corrections are in metres and radians; the report scales them by 1e6 to micrometres
            // and by 1000 to mrad, and DatumRotationSkew applies the same scaling when subtracting
            // them.
            DatumXCorrection = DatumParams.DatumXCorrection;
            DatumYCorrection = DatumParams.DatumYCorrection;
            DatumAngleCorrection = DatumParams.DatumAngleCorrection;
            string s = string.Format("Datum Position Offset for the test chip: ({0},{1}) (um), Angle Correction: {2} mrad",DatumXCorrection*1e6,DatumYCorrection*1e6,DatumAngleCorrection*1000);
            Env.Report.WriteLine(s);
            HTLS.WriteReportResult(s);
        }

        /// <summary>
        /// Get datum Rotation and skew
        /// </summary>
        private void DatumRotationSkew()
        {
            // After FindDatumPositions the corner positions are in micrometres: 1 is top-left and
            // 2 bottom-left (left image), 3 is top-right and 4 bottom-right (right image).
            uint x1 = 0, y1 = 0, x2 = 0, y2 = 0, x3 = 0, y3 = 0, x4 = 0, y4 = 0;
            double[] OffsetX = new double[4];
            double[] OffsetY = new double[4];
            HTLS.WriteReportResult(string.Format("Top Left Corner:"));
            Env.Report.WriteLine(string.Format("Top Left Corner: "));
            //find threshold 
            double[] lfosData = null;
            // Samples the template window of the left image, channel 0, column-wise; the mean of
            // those values becomes the threshold for both left-image searches.
            SC.GetCrossSectionDataForChannel(TiffInputFile_Left, StartY, StartY + SizeXY - 1, StartX, StartX + SizeXY - 1, CrossSectionType.eColumn, CrossSectionRows.eAll, 0, ref lfosData);
            IntensityThreshold = (uint)(Stats.Mean(lfosData));
            DatumParams param = new DatumParams(0, StartX, StartY, SizeXY, PixelSize, IntensityThreshold, SubSample);
            FindDatumPositions(TiffInputFile_Left, param, out x1, out y1,out OffsetX[0],out OffsetY[0]);
            Env.Report.WriteLine(string.Format("----Threshold:{0};StartX:{1};StartY:{2}", IntensityThreshold, StartX, StartY));
            Env.Report.WriteLine(string.Format("Bottom left corner:"));
            HTLS.WriteReportResult(string.Format("Bottom left corner:"));
            // Places the bottom-left window one vertical gap below the found top-left datum. y1 is
            // turned back into pixels, GapY is added in pixels, half a template is subtracted to
            // centre it, and the result is clamped to NumRows. Example: y1 = 7500 um at 5 um gives
            // row 1500, GapY 0.02 m is 4000 pixels, and SizeXY 200 gives a start row of 1500 +
            // 4000 - 100 = 5400.
            param = new DatumParams(0, StartX, (uint)Math.Min(y1 / PixelSize + Pos2Pixels(GapY) - SizeXY / 2, (NumRows - SizeXY)), SizeXY, PixelSize, IntensityThreshold, SubSample);
            FindDatumPositions(TiffInputFile_Left, param, out x2, out y2, out OffsetX[1], out OffsetY[1]);
            Env.Report.WriteLine(string.Format("----Threshold:{0};StartX:{1};StartY:{2};y1{3};GapY{4}", IntensityThreshold, StartX, (uint)Math.Min(y1 + Pos2Pixels(GapY) - SizeXY / 2, (NumRows - SizeXY)), y1, Pos2Pixels(GapY)));

            // Horizontal drift between top-left and bottom-left over the vertical gap gives
            // rotation in mrad, because micrometres over metres is microradians. Example: x1 - x2
            // = 10 um with GapY = 0.02 m gives 10 / 0.02 * 0.001 = 0.5 mrad. The chip's angle
            // correction, in radians, is scaled to mrad and subtracted.
            double angle = (int)(x1 - x2) / GapY * 0.001;
            angle -= DatumAngleCorrection*1000;

            // The right image gets its own threshold from the same window, used for both
            // right-image searches.
            SC.GetCrossSectionDataForChannel(TiffInputFile_Right, StartY, StartY + SizeXY - 1, StartX, StartX + SizeXY - 1, CrossSectionType.eColumn, CrossSectionRows.eAll, 0, ref lfosData);
            IntensityThreshold = (uint)(Stats.Mean(lfosData));
            Env.Report.WriteLine(string.Format("Top Right Corner:"));
            HTLS.WriteReportResult(string.Format("Top Right Corner:"));
            // Moves the top-right window down by the expected row drift across the gap (angle in
            // rad times gap pixels); Math.Max stops it from moving up when the angle is negative.
            param = new DatumParams(0, StartX, StartY + (uint)Math.Max(angle * 0.001 * Pos2Pixels(GapY), 0), SizeXY, PixelSize, IntensityThreshold, SubSample);
            FindDatumPositions(TiffInputFile_Right, param, out x3, out y3, out OffsetX[2], out OffsetY[2]);
            Env.Report.WriteLine(string.Format("Bottom Right Corner:"));
            HTLS.WriteReportResult(string.Format("Bottom  Right Corner:"));
            // Mirrors the bottom-left placement, starting one vertical gap below the found
            // top-right datum.
            param = new DatumParams(0, StartX, (uint)Math.Min(y3 / PixelSize + Pos2Pixels(GapY) - SizeXY / 2, (NumRows - SizeXY)), SizeXY, PixelSize, IntensityThreshold, SubSample);
            FindDatumPositions(TiffInputFile_Right, param, out x4, out y4, out OffsetX[3], out OffsetY[3]);

            // Vertical difference between top-right and top-left over the horizontal gap gives the
            // second rotation, with the same units and correction as angle.
            double angle2 = (int)(y3 - y1) / GapX * 0.001;
            angle2 -= DatumAngleCorrection*1000;

            HTLS.WriteReportResult("&nbsp;");
            HTLS.WriteReportResult(string.Format("Rotation_X: {0:F3} mrad [0 +/- {1}] [{2}]", angle, RotationSpec,
                    Math.Abs(angle)  <= RotationSpec ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(
                string.Format("Rotation_X: {0:F3} mrad [0 +/- {1}] [{2}]", angle, RotationSpec,
                Math.Abs(angle)  <= RotationSpec ? "Pass" : "Fail"));
            HTLS.WriteReportResult(string.Format("Rotation_Y: {0:F3} mrad [0 +/- {1}] [{2}]", angle2,RotationSpec,
                    Math.Abs(angle2) <= RotationSpec ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("Rotation_Y: {0:F3} mrad [0 +/- {1}] [{2}]", angle2,RotationSpec,
                 Math.Abs(angle2) <= RotationSpec ? "Pass" : "Fail"));
            HTLS.WriteReportResult(string.Format("(Note: Positive angle means clockwise rotations)"));

            // Skew is zero when the two rotation measurements agree.
            double diff = angle - angle2;
            SkewPassed = Math.Abs(diff) <= SkewSpec;
            HTLS.WriteReportResult("&nbsp;");
            HTLS.WriteReportResult(string.Format("Skew: {0:F3} mrad [0 +/- {1}] [{2}]", diff, SkewSpec, SkewPassed ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("Skew: {0:F3} mrad [0 +/- {1}] [{2}]", diff, SkewSpec, SkewPassed ? "Pass" : "Fail"));

            // New datum = current scanner datum + displacement of the found top-left feature from
            // its expected pixel, after removing the chip's position correction. Example: x1 =
            // 2050 um, correction 0, 5 um pixels gives column 410; minus DatumFeatureX 400 leaves
            // 10 pixels, so 50e-6 m is added to the old datum.
            double OldDatumX = Transform.ScannerDatumX;
            double OldDatumY = Transform.ScannerDatumY;
            double DatumX = OldDatumX + Pixels2Pos((int)((x1-DatumXCorrection*1e6) / PixelSize) - DatumFeatureX);
            double DatumY = OldDatumY + Pixels2Pos((int)((y1-DatumYCorrection*1e6) / PixelSize) - DatumFeatureY);

            // Positions and specs are in metres here; the report lines scale them by 1000 to
            // millimetres.
            bool XPass = Math.Abs(DatumX - DesiredDatumX) <= DatumXOffsetSpec;
            bool YPass = Math.Abs(DatumY - DesiredDatumY) <= DatumYOffsetSpec; 

            HTLS.WriteReportResult("&nbsp;");
            HTLS.WriteReportResult(
                String.Format("Old DatumX: {0:0.00} mm", OldDatumX * 1000));
            HTLS.WriteReportResult(
                String.Format("Old DatumY: {0:0.00} mm", OldDatumY * 1000));

            HTLS.WriteReportResult(
                String.Format("Test Chip Correction X: {0:0.00} um", DatumXCorrection*1e6));
            HTLS.WriteReportResult(
                String.Format("Test Chip Correction Y: {0:0.00} um", DatumYCorrection*1e6));
            HTLS.WriteReportResult(
                String.Format("Test Chip Correction Angle: {0:0.00} mRad", DatumAngleCorrection*1000));

            HTLS.WriteReportResult(string.Format("Datum_X: {0:0.00} mm [{1} +/- {2}] [{3}]", DatumX * 1000,
                                                 (DesiredDatumX * 1000),
                                                 (DatumXOffsetSpec * 1000), XPass ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("Datum_X: {0:0.00} mm [{1} +/- {2}] [{3}]", DatumX * 1000,
                                                  (DesiredDatumX * 1000),
                                                  (DatumXOffsetSpec * 1000), XPass ? "Pass" : "Fail"));

            HTLS.WriteReportResult(string.Format("Datum_Y: {0:0.00} mm [{1} +/- {2}] [{3}]", DatumY * 1000,
                                                 (DesiredDatumY * 1000),
                                                 (DatumYOffsetSpec * 1000), YPass ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("Datum_Y: {0:0.00} mm [{1} +/- {2}] [{3}]", DatumY * 1000,
                                                  (DesiredDatumY * 1000),
                                                  (DatumYOffsetSpec * 1000), YPass ? "Pass" : "Fail"));

            DatumResults.DatumX = DatumX;
            DatumResults.DatumY = DatumY;

            // Offsets the cross-section windows by the top-left datum's pixel position, so the
            // configured windows are measured from the found datum.
            ShiftEvenOddCoordinate((int)(x1 / PixelSize), (int)(y1 / PixelSize));
        }


        /// <summary>
        /// Update the even/odd coordinate
        /// </summary>
        /// <param name="OffsetX">OffsetX</param>
        /// <param name="OffsetY">OffsetY</param>
        private void ShiftEvenOddCoordinate(int OffsetX, int OffsetY)
        {
            // Both windows move by the same amount. Only the start bounds are clamped at 0; for
            // example, hStartCol -20 with OffsetX 10 gives -10, which becomes 0. End bounds are
            // kept as computed.
            hStartRow = hStartRow + OffsetY;
            hEndRow = hEndRow + OffsetY;
            hStartCol = hStartCol + OffsetX;
            hEndCol = hEndCol + OffsetX;

            vStartRow = vStartRow + OffsetY;
            vEndRow = vEndRow + OffsetY;
            vStartCol = vStartCol + OffsetX;
            vEndCol = vEndCol + OffsetX;

            if (hStartRow < 0) hStartRow = 0;
            if (hStartCol < 0) hStartCol = 0;
            if (vStartRow < 0) vStartRow = 0;
            if (vStartCol < 0) vStartCol = 0;

            Env.Report.WriteLine(string.Format("----Horizontal: ({0},{1})--({2},{3})", hStartCol, hStartRow, hEndCol, hEndRow));
            Env.Report.WriteLine(string.Format("----vertical: ({0},{1})--({2},{3})", vStartCol, vStartRow, vEndCol, vEndRow));
        }
        /// <summary>
        /// Find Datum Positions 
        /// </summary>
        /// <param name="TiffInputFile">Original Tiff file</param>
        /// <param name="param">Datum parameter</param>
        /// <param name="X">the found X coordinate</param>
        /// <param name="Y">the found Y coordinate</param>
        private void FindDatumPositions(string TiffInputFile, DatumParams param, out uint X, out uint Y, out double OffsetX, out double OffsetY)
        {
            OffsetX = 1;
            OffsetY = 2;
            // FindDatum returns pixel coordinates; scaling by PixelSize gives callers micrometres,
            // which DatumRotationSkew divides back into pixels where it needs them.
            Instr.ScanCollator.FindDatum(TiffInputFile, param, out X, out Y);
            X = X * PixelSize;
            Y = Y * PixelSize;
            Env.Report.WriteLine(string.Format("Red Datum: {0},{1} (um)", X, Y));
            HTLS.WriteReportResult(string.Format("&nbsp;&nbsp;&nbsp;&nbsp;Red Datum: ({0},{1}) (um)", X, Y));
        }

        /// <summary>
        /// Convert from position to numbe of pixels
        /// </summary>
        /// <param name="x">Input position</param>
        /// <returns>pixels</returns>
        private uint Pos2Pixels(double x)
        {
            // The position is in metres and PixelSize in micrometres, so 0.001 m with 5 um pixels
            // gives 200; the cast truncates the fraction.
            return (uint)(x * 1e6 / PixelSize);
        }
        /// <summary>
        /// Convert from number of pixels to position
        /// </summary>
        /// <param name="x">number of pixels</param>
        /// <returns>Position</returns>
        private double Pixels2Pos(int x)
        {
            // Inverse of Pos2Pixels without truncation: 10 pixels at 5 um gives 5e-5 m.
            return ((double)(x) * PixelSize * 1e-6);
        }

        /// <summary>
        /// Set the datum algorithem parameters
        /// </summary>
        private void SetTestParams()
        {
            // Both image paths must be set; the checks run before the left image is opened, so a
            // missing path fails with its own message.
            if (TiffInputFile_Left == null)
            {
                throw new System.Exception("Can't find Datum left image!"); 
            }
            if (TiffInputFile_Right == null)
            {
                throw new System.Exception("Can't find Datum Right Image!");
            }

            ScanDocument Tiff = new ScanDocument(TiffInputFile_Left);
            // Pixel size comes only from the left image header; the right image is processed with
            // the same value.
            PixelSize = Tiff.ImageHeader.ResolutionX;
            SizeXY = Pos2Pixels(DatumParams.DatumTemplateSize);
            DatumFeatureX = (int)Pos2Pixels(DatumParams.DatumFeatureX);
            DatumFeatureY = (int)Pos2Pixels(DatumParams.DatumFeatureY);
            DesiredDatumX = DatumParams.DesiredDatumX;
            DesiredDatumY = DatumParams.DesiredDatumY;
            // The real threshold is computed per image in DatumRotationSkew, so the threshold
            // reported below is 0.
            IntensityThreshold = 0;
            DatumXOffsetSpec = DatumParams.DatumXOffsetSpec;
            DatumYOffsetSpec = DatumParams.DatumYOffsetSpec;
            // Rotation and skew limits are converted from radians to mrad to match the computed
            // angles; the other specs stay in their parameter units.
            RotationSpec = DatumParams.RotationSpec * 1000;
            SkewSpec = DatumParams.SkewSpec * 1000;
            EvenOddShiftSpec = DatumParams.EvenOddShiftSpec;
            LaserOffsetSpec = DatumParams.LaserOffsetSpec;
            DesiredLaserOffsetX = DatumParams.DesiredLaserOffsetX;
            DesiredLaserOffsetY = DatumParams.DesiredLaserOffsetY;
            GapX = DatumParams.GapX;
            GapY = DatumParams.GapY;
            NumRows = Tiff.ImageHeader.ImageLength - 2;
            hStartRow = DatumParams.hStartRow;
            hEndRow = DatumParams.hEndRow;
            hStartCol = DatumParams.hStartCol;
            hEndCol = DatumParams.hEndCol;
            vStartRow = DatumParams.vStartRow;
            vEndRow = DatumParams.vEndRow;
            vStartCol = DatumParams.vStartCol;
            vEndCol = DatumParams.vEndCol;
            // The template is centred on the expected feature column and row.
            StartX = (uint)(DatumFeatureX - SizeXY / 2);
            StartY = (uint)(DatumFeatureY - SizeXY / 2);
            

            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("Left Datum Image File: {0} (%)", TiffInputFile_Left));
            HTLS.WriteReportResult(string.Format("Right Datum Image File: {0} (%)", TiffInputFile_Right));
            HTLS.WriteReportResult(string.Format("Pixel Size : {0} um", PixelSize));
            HTLS.WriteReportResult(string.Format("Desired Datum Position: ({0:F2} mm, {1:F2} mm)", DatumParams.DatumFeatureX * 1000, DatumParams.DatumFeatureY * 1000));
            HTLS.WriteReportResult(string.Format("Intensity Threshold: {0} ", IntensityThreshold));
            // The header values were copied into fields above, so the image can be closed here.
            Tiff.Close();
        }
        
        /// <summary>
        /// Calcuate the shift distance between even and odd lines
        ///           calcuate the shift distance between green even and red odd lines
        /// </summary>
        private void LaserOffset_EvenOddShift()
        {
            List<double[]> YData = new List<double[]>();
            double[] EvenArry = null;
            double[] OddArry = null;
            double[] OddArrayShift ;
            double[] EvenArry1 = null;
            Env.Report.WriteLine(string.Format("Extract image cross section..."));

            // Takes three row cross-sections of the horizontal window in the left image: even and
            // odd rows of channel 0, and even rows of channel 1.
            SC.GetCrossSectionDataForChannel(TiffInputFile_Left, (uint)hStartRow, (uint)hEndRow, (uint)hStartCol, (uint)hEndCol, CrossSectionType.eRow, CrossSectionRows.eEven, 0, ref EvenArry);
            SC.GetCrossSectionDataForChannel(TiffInputFile_Left, (uint)hStartRow, (uint)hEndRow, (uint)hStartCol, (uint)hEndCol, CrossSectionType.eRow, CrossSectionRows.eOdd, 0, ref OddArry);
            SC.GetCrossSectionDataForChannel(TiffInputFile_Left, (uint)hStartRow, (uint)hEndRow, (uint)hStartCol, (uint)hEndCol, CrossSectionType.eRow, CrossSectionRows.eEven, 1, ref EvenArry1);

            #region EvenOdd
            // FindShift without scaling gives the pixel lag of odd rows against even rows. Pixel
            // size and the fast stage's maximum velocity turn it into a correction, which is
            // negated before it is added to the red even/odd offset.
            int EvenOddShift = FindShift(EvenArry, OddArry, false);
            int bestShift = -(int)(EvenOddShift * PixelSize * ((MotionStage)Instr.FastStage).TrajectoryParams.MaxVelocity);
            HTLS.WriteReportResult(string.Format("Old Even/Odd Shift is : {0} ", ScanProtocolClass.RedEvenOddOffset));
            Env.Report.WriteLine(string.Format("Old Even/Odd Shift is : {0} ", ScanProtocolClass.RedEvenOddOffset));
            Env.Report.WriteLine(string.Format("bestShift is: {0}",bestShift));
            // The new offset is the old one plus the correction. The check truncates both sides to
            // int, so an offset of 3 against a spec of 3.9 passes.
            DatumResults.EvenOddOffset = ScanProtocolClass.RedEvenOddOffset + bestShift;
            EvenOddShiftPassed = (int)Math.Abs(DatumResults.EvenOddOffset) <= (int)EvenOddShiftSpec;
            HTLS.WriteReportResult(string.Format("Even_Odd_Shift: {0} [0 +/- {1}] [{2}]", DatumResults.EvenOddOffset,EvenOddShiftSpec,
                EvenOddShiftPassed ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("Even_Odd_Shift: {0} [0 +/- {1}] [{2}]", DatumResults.EvenOddOffset,EvenOddShiftSpec,
                EvenOddShiftPassed ? "Pass" : "Fail"));

            //create a plot of data
            YData.Add(EvenArry);
            YData.Add(OddArry);
            // The odd data shifted by the found lag is plotted with the originals, so the
            // alignment can be checked visually.
            OddArrayShift = new double[OddArry.Length];
            ShiftData(OddArry, ref OddArrayShift, EvenOddShift);
            YData.Add(OddArrayShift);

            // The X axis is the sample index. The same xData is reused for the red/green row plot,
            // so that cross-section must have the same length as the even-row one.
            double[] xData = new double[EvenArry.Length];
            for (uint i = 0; i < EvenArry.Length; ++i)
                xData[i] = (double)i;

            string[] yLegend = { "Even Lines", "Odd Lines", "Shifted Odd", "rt" };
            Stats.Plot(YData, xData, outputFolder + "\\" + ScanPlotName, "Row", "Intensity", yLegend, false, false);
            HTLS.InsertLink(ScanPlotName, "[Scanner Check Out Datum Even/Odd Offset Plot]");

            #endregion

            #region Red/Green
            double[] GreenArray = null;
            double[] RedArray = null;

            // Full row cross-sections of the horizontal window in channels 0 and 1; their lag
            // measures the red/green offset along the fast stage.
            SC.GetCrossSectionDataForChannel(TiffInputFile_Left, (uint)hStartRow, (uint)hEndRow, (uint)hStartCol, (uint)hEndCol, CrossSectionType.eRow, CrossSectionRows.eAll, 0, ref RedArray);
            SC.GetCrossSectionDataForChannel(TiffInputFile_Left, (uint)hStartRow, (uint)hEndRow, (uint)hStartCol, (uint)hEndCol, CrossSectionType.eRow, CrossSectionRows.eAll, 1, ref GreenArray);
            // With scaling on, FindShift normalises RedArray and GreenArray in place, so the later
            // plot shows the normalised curves.
            int FastStageShift = FindShift(RedArray, GreenArray, true);
            int fastDiff = (int)(FastStageShift * PixelSize);
            Env.Report.WriteLine(string.Format("Fast stage direction Red/Green Shift is : {0} ", fastDiff));

            double[] GreenArray1 = null;
            double[] RedArray1 = null;

            // A column cross-section of the vertical window gives the red/green lag along the slow
            // stage; its sign is flipped when it is converted to micrometres.
            SC.GetCrossSectionDataForChannel(TiffInputFile_Left, (uint)vStartRow, (uint)vEndRow, (uint)vStartCol, (uint)vEndCol, CrossSectionType.eColumn, CrossSectionRows.eAll, 0, ref RedArray1);
            SC.GetCrossSectionDataForChannel(TiffInputFile_Left, (uint)vStartRow, (uint)vEndRow, (uint)vStartCol, (uint)vEndCol, CrossSectionType.eColumn, CrossSectionRows.eAll, 1, ref GreenArray1);
            int SlowStageShift = FindShift(RedArray1, GreenArray1, true);
            int slowDiff = (int)(-SlowStageShift * PixelSize);
            Env.Report.WriteLine(string.Format("SlowStage direction Red/Green Shift is : {0} ", slowDiff));

            //plot cross section
            YData.Clear();
            YData.Add(RedArray);
            YData.Add(GreenArray);
            double[] GreenArrayShift1 = new double[GreenArray.Length];
            ShiftData(GreenArray, ref GreenArrayShift1, FastStageShift);
            YData.Add(GreenArrayShift1);
            string[] yLegend1 = { "Red", "Green", "shiftedGreen", "rt" };
            Stats.Plot(YData, xData, outputFolder + "\\" + ScanPlotName1, "Row", "Intensity", yLegend1, false, false);


            YData.Clear();
            YData.Add(RedArray1);
            YData.Add(GreenArray1);
            double[] GreenArrayShift2 = new double[GreenArray1.Length];
            ShiftData(GreenArray1, ref GreenArrayShift2, SlowStageShift);
            YData.Add(GreenArrayShift2);
            double[] xData1 = new double[RedArray1.Length];
            for (uint i = 0; i < RedArray1.Length; ++i)
                xData1[i] = (double)i;
            Stats.Plot(YData, xData1, outputFolder + "\\" + ScanPlotName2, "Row", "Intensity", yLegend1, false, false);

            // Stored offsets are in metres: they are converted to micrometres, the measured
            // difference is added, and the result is converted back. The fast-stage difference
            // updates Y and the slow-stage difference updates X. Example: old Y 12 um with
            // fastDiff -5 gives 7e-6 m.
            GreenLaserOffsetX = ScanProtocolClass.GreenLaserOffsetX * 1e6;
            GreenLaserOffsetY = ScanProtocolClass.GreenLaserOffsetY * 1e6;
            HTLS.WriteReportResult(string.Format(""));
            HTLS.WriteReportResult(string.Format("Old LaserOffsetX: {0} um:",GreenLaserOffsetX));
            HTLS.WriteReportResult(string.Format("Old LaserOffsetY: {0} um:", GreenLaserOffsetY));
            DatumResults.GreenLaserOffsetY = (GreenLaserOffsetY + fastDiff) * 1e-6; ;
            DatumResults.GreenLaserOffsetX = (GreenLaserOffsetX + slowDiff) * 1e-6;
            // Uses strict less-than, unlike the <= used for the rotation and datum checks.
            bool laserOffsetYPassed = Math.Abs(DatumResults.GreenLaserOffsetY - DesiredLaserOffsetY) < LaserOffsetSpec;
            bool laserOffsetXPassed = Math.Abs(DatumResults.GreenLaserOffsetX - DesiredLaserOffsetX) < LaserOffsetSpec;
            HTLS.WriteReportResult(string.Format("Laser_Offset_X: {0} um [{1} +/- {2}] [{3}]", (int)(DatumResults.GreenLaserOffsetX * 1E6),
                (DesiredLaserOffsetX * 1E6),
                (LaserOffsetSpec* 1E6), laserOffsetXPassed ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("Laser_Offset_X: {0} um [{1} +/- {2}] [{3}]", (int)(DatumResults.GreenLaserOffsetX * 1E6),
                (DesiredLaserOffsetX * 1E6),
                (LaserOffsetSpec * 1E6), laserOffsetXPassed ? "Pass" : "Fail"));
            HTLS.WriteReportResult(string.Format("Laser_Offset_Y: {0} um [{1} +/- {2}] [{3}]", (int)(DatumResults.GreenLaserOffsetY * 1E6),
                (DesiredLaserOffsetY * 1E6),
                (LaserOffsetSpec* 1E6), laserOffsetYPassed ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(string.Format("Laser_Offset_Y: {0} um [{1} +/- {2}] [{3}]", (int)(DatumResults.GreenLaserOffsetY * 1E6),
                (DesiredLaserOffsetY * 1E6),
                (LaserOffsetSpec * 1E6), laserOffsetYPassed ? "Pass" : "Fail"));
            HTLS.InsertLink(ScanPlotName2, "[Scanner Check Out Laser Offset X Plot]");
            HTLS.InsertLink(ScanPlotName1, "[Scanner Check Out Laser Offset Y Plot]");
            #endregion
        }
        /// <summary>
        /// Copies Data into ShiftedData moved by s samples: positive s moves data toward lower
        /// indices, negative s toward higher. Entries the loops skip keep their prior contents,
        /// which are zero for the new arrays passed here: the last s entries for positive s,
        /// indices 0 through |s| for negative s, and index 0 when s is 0. ShiftedData must be at
        /// least as long as Data.
        /// </summary>
        private void ShiftData(double[] Data, ref double[] ShiftedData, int s)
        {
            if (s > 0)
            {
                for (int i = 0; i < Data.Length - Math.Abs(s); i++)
                {
                    ShiftedData[i] = Data[i + Math.Abs(s)];
                }
            }
            else if (s < 0)
            {
                for (int i = Data.Length - 1; i > Math.Abs(s); i--)
                {
                    ShiftedData[i] = Data[i - Math.Abs(s)];
                }
            }
            else
            {
                for (int i = Data.Length - 1; i > Math.Abs(s); i--)
                {
                    ShiftedData[i] = Data[i];
                }
            }
        }
        /// <summary>
        /// Find the shift with the minimun error between the two input data
        /// </summary>
        /// <param name="EvenData">first array</param>
        /// <param name="OddData">second rray</param>
        /// <param name="ScaleAdjust">true: adjust scale</param>
        /// <returns>the shift with the minimum error</returns>
        private int FindShift(double[] EvenData, double[] OddData, bool ScaleAdjust)
        {
            // diff has full length, but only indices MaxOffset to Length - MaxOffset - 1 are
            // written; the rest stay zero and are included in every standard deviation.
            double[] diff = new double[EvenData.Length];
            // Any shift whose standard deviation is below this bound replaces the best; if none
            // is, 0 is returned.
            double S = 100000.0;
            double s;
            int BestShift = 0;
            // Shifts from -16 to 16 samples are tried; the inner loop's range keeps j - i inside
            // the array.
            int MaxOffset = 16;

            double MinData1 = Stats.Min(EvenData);
            double MinData2 = Stats.Min(OddData);
            // Mean minus minimum, floored at 1 so the scaling below never divides by a span below
            // 1.
            double Data1_Median = Math.Max(Stats.Mean(EvenData) - MinData1, 1);
            double Data2_Median = Math.Max(Stats.Mean(OddData) - MinData2, 1);

            if (ScaleAdjust)
            {
                // Scaling changes the caller's arrays, and OddData must be at least as long as
                // EvenData. Each sample becomes (value - min) / (mean - min), clipped at 1: with
                // min 100 and mean 300, a value of 500 becomes 2 and is clipped to 1.
                for (int j = 0; j < EvenData.Length; j++)
                {
                    EvenData[j] -= MinData1;
                    OddData[j] -= MinData2;
                    EvenData[j] /= Data1_Median;
                    OddData[j] /= Data2_Median;

                    // Clip on saturation in case image is clipping.  This will improve correlation.
                    if (EvenData[j] > 1)
                        EvenData[j] = 1;
                    if (OddData[j] > 1)
                        OddData[j] = 1;
                }
            }

            for (int i = -MaxOffset; i <= MaxOffset; i++)
            {
                for (int j = MaxOffset; j < EvenData.Length - MaxOffset; j++)
                {
                    // Compares EvenData delayed by i against OddData, so a result i means
                    // OddData[j] best matches EvenData[j - i]. The i with the flattest difference,
                    // by standard deviation, wins; the test is strict, so ties keep the earlier,
                    // more negative shift.
                    diff[j] = EvenData[j - i] - OddData[j];
                }
                s = Stats.StdDev(diff);

                if (s < S)
                {
                    BestShift = i;
                    S = s;
                }
            }

            return BestShift;
        }

    }

}
