/*
 * Measures the in-focus plateau of a depth-scan image and turns it into a best-focus position and
 * an autofocus PSD value. Setup caches the instrument, its check-out parameters and the shared
 * CODepthScanResult object. Run calls SetupParams to read the scan geometry and open the report,
 * then takes a row cross section of channels 0 and 1 from the TIFF. CheckErrors flags a channel
 * whose cross section is too flat, and each remaining channel goes through FitDepthScan to find
 * its plateau edges. The overlap of the plateaus, corrected for glass thickness, is stored in
 * DepthScanResults, which the save-result class later reads, and a plot of the scaled data and
 * fits is written beside the report.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Summary description for CO1_DepthScan_A2_DepthScan_Analysis.
	/// </summary>
	public class CO1_DepthScan_A2_DepthScan_Analysis
	{
		private ScriptEnvironment Env;
		private Instrument Instr;

		private ScanCollatorClass SC;

		private CODepthScanParamsClass DepthScanParams;
		private CODepthScanResultClass DepthScanResults;

		/// <summary>
		/// Joined to outputFolder for the plot path and reused as the link text target at the end
		/// of Run.
		/// </summary>
		private string ScanPlotName = "CheckOut_Performance_Plot.txt";
		/// <summary>
		/// Minimum plateau width in micrometres, applied to each channel's size and to the overlap
		/// width SizeW.
		/// </summary>
		private double spec;		

		/// <summary>
		/// Set in Run as ThicknessSpec times the glass-thickness slope, and compared against the
		/// absolute correction in metres.
		/// </summary>
		private double ThicknessCorrectionSpec;
		private double ThicknessSpec;

		private string TiffInputFile;
		/// <summary>
		/// Fraction of the peak block mean; a step between neighbouring block means larger than
		/// MaxVal * CutOffPercentage ends the plateau in FitDepthScan.
		/// </summary>
		private double CutOffPercentage;

		/// <summary>
		/// Columns per averaging block in FitDepthScan, and the divisor that turns a column
		/// position into a micrometre offset from DepthScanStart.
		/// </summary>
		private double DepthScanLines;
		private double DepthScanStart;
		private double DepthScanStop;
		private double DepthScanInc;
		private double GlassThickness;

		/// <summary>
		/// Region of interest: SetupParams insets it by StartX and StartY on each side of the
		/// image.
		/// </summary>
		private int SizeX;
		private int SizeY;
		private int StartX;
		private int StartY;

		CrossSectionType eRowColumn;
		CrossSectionRows eEvenOdd;


		/// <summary>
		/// True when that channel's cross-section standard deviation is not above 50; decides which
		/// channel drives best_focus_position.
		/// </summary>
		private bool gLaserError;
		private bool rLaserError;

		/// <summary>
		/// Filled by HTLS.SetupReport inside SetupParams; stays empty if that call has not run.
		/// </summary>
		private string outputFolder = "";
		/// <summary>
		/// Lets the catch block close the summary comment block only when Run has opened it.
		/// </summary>
		private bool CommentBlockOpen;
		private HWTestLibSupport HTLS;

		public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
		{
			Env = env;

			Instr = scannerMgr.Instrument;
			HTLS = new HWTestLibSupport(Instr.SerialNumber);
			HTLS.Make = Instr.Make;
			HTLS.Model = Instr.Model;

			SC = Instr.ScanCollator;

			DepthScanParams = Instr.COP.CODepthScanParams;
			DepthScanResults = Instr.COP.CODepthScanResult;
			
			spec = DepthScanParams.WidthSpec;
			
			ThicknessSpec = DepthScanParams.ThicknessSpec;
			
			TiffInputFile = DepthScanParams.TiffFile;
			CutOffPercentage = DepthScanParams.CutOffPercentage;

			eRowColumn = CrossSectionType.eRow;
			eEvenOdd = CrossSectionRows.eEven;
						
			// Starts as Fail so any exit before the final assignment in Run leaves a failing
			// result.
			Env.ScriptResult = "Fail";
		}

		public void Run()
		{
			Env.Report.WriteLine("-");
			Env.Report.WriteLine("- DepthScan Test Setup.");
			Env.Report.WriteLine("-");
	
			try
			{	
                // Has to come first: it sets StartX, StartY, SizeX and SizeY for the extraction
                // below, and it opens the report that the finally block closes.
                SetupParams();

				//extract image cross section
				List<double[]> crossSectionData = new List<double[]>();
				double[] crossSectionDataR = null;
				double[] crossSectionDataG = null;

				Env.Report.WriteLine("Extract image cross section...");
				// Rows and columns are inclusive ranges, so StartX + SizeX - 1 is the last column;
				// channel 0 goes into the red array and channel 1 into the green one.
				SC.GetCrossSectionDataForChannel(TiffInputFile,
					(uint)StartY, (uint)(StartY + SizeY - 1),
					(uint)StartX, (uint)(StartX + SizeX - 1),
					eRowColumn, eEvenOdd, 0, ref crossSectionDataR); 
				SC.GetCrossSectionDataForChannel(TiffInputFile,
					(uint)StartY, (uint)(StartY + SizeY - 1),
					(uint)StartX, (uint)(StartX + SizeX - 1),
					eRowColumn, eEvenOdd, 1, ref crossSectionDataG);

				// Sets rLaserError and gLaserError from the raw, unscaled data, so it must run
				// before the normalisation loop.
				CheckErrors(crossSectionDataR,crossSectionDataG);

				//check the intensity
				ScanDocument scanDoc = new ScanDocument(TiffInputFile);
				uint Saturation = 0;
				try
				{
					// The larger of the two channels' saturation values is the limit for both
					// maxima; the document is closed in finally even if the header read throws.
					Saturation = Math.Max(scanDoc.ImageHeader.Channels[0].SaturationValue,
						scanDoc.ImageHeader.Channels[1].SaturationValue);
				}
				finally
				{
					scanDoc.Close();
				}


				string[] legend = {"Red Data", "Green Data", "Red Fitted Data", "Red Fitted Data", " "};

				// New arrays are zero-filled; FitDepthScan overwrites every element of a fit array
				// it is given.
				double[] crossSectionDataRFit = new double[crossSectionDataR.Length];
				double[] crossSectionDataGFit = new double[crossSectionDataG.Length];
				double[] scaledLocationPosition = new double[crossSectionDataR.Length];
				double[] psdResults = new double[crossSectionDataR.Length];
				int RightFit = 0;
				int LeftFit = 0;

				//find the max and min of the cross section
				double Rmax = Stats.Max(crossSectionDataR);
				double Rmin = Stats.Min(crossSectionDataR);
				double Gmax = Stats.Max(crossSectionDataG);
				double Gmin = Stats.Min(crossSectionDataG);

				// A saturated channel throws here, which the catch block below logs before
				// rethrowing.
				if(Rmax > Saturation || Gmax > Saturation)
				{
					HTLS.WriteReportResult(String.Format("Red or Green Channel Saturated [{0}]", HWTestLibSupport.Fail));
					HTLS.WriteSummaryResult(String.Format("Red or Green Channel Saturated [{0}]", HWTestLibSupport.Fail));
					throw new Exception("Red or Green Channel Saturated.");
				}
				
				for(uint p = 0; p < crossSectionDataR.Length ; p++)
				{
					// Example: StartX = 20, p = 0, DepthScanStart = -50e-6 and DepthScanLines = 10
					// give position 20 and an x-axis value of -50 + 20/10 = -48 um.
					scaledLocationPosition[p] = StartX + p;
					psdResults[p] = 
						(DepthScanStart*1e6) + 
						(scaledLocationPosition[p] / DepthScanLines);

					// Scales each channel to 0..1 with its own min and max; red is lifted by 0.2
					// so its curve sits above green in the plot, and that offset also raises red's
					// MaxVal in FitDepthScan.
					if(Rmax > 0 && Gmax > 0)
					{
						crossSectionDataR[p] = (crossSectionDataR[p] - Rmin)/(Rmax - Rmin) + 0.2;
						crossSectionDataG[p] = (crossSectionDataG[p] - Gmin)/(Gmax - Gmin);
					}

				}

				// Plot series order is red, green, then a fit for each channel that gets fitted.
				crossSectionData.Add(crossSectionDataR);
				crossSectionData.Add(crossSectionDataG);

				HTLS.ReportSectionHeader("Results");
				HTLS.WriteReportResult(String.Format("Red Channel: "));
				HTLS.OpenSummaryCommentBlock();
				CommentBlockOpen = true;
				int LeftEdgeR = 0;
				int RightEdgeR = 0;
				int SizeR = 0;
				double PlateauR = 0;
				
				// A flagged channel is not fitted, so its edges and size stay 0 and its plateau
				// size check fails whenever spec is above 0.
				if(rLaserError == true) 
				{
					HTLS.WriteReportResult(String.Format("[{0}]: Please check if (1) laser is ON;" + 
						"(2) the slide is depth scan test chip; (3) the image is depth scan image.",
						HWTestLibSupport.Fail));
				}
				else
				{
					Env.Report.WriteLine("Find plateau for red channel...");
					if (FitDepthScan(crossSectionDataR, scaledLocationPosition, ref crossSectionDataRFit, 
						ref LeftFit, ref RightFit))
					{
						// Converts the fitted column positions to micrometres and truncates to
						// int; for example start -50 um, LeftFit 200 and 10 lines give -50 + 20 =
						// -30 um.
						LeftEdgeR = (int)((DepthScanStart*1e6) + (LeftFit/DepthScanLines));
						RightEdgeR = (int)((DepthScanStart*1e6) + (RightFit/DepthScanLines));
						SizeR = RightEdgeR - LeftEdgeR;
						crossSectionData.Add(crossSectionDataRFit); 

						HTLS.WriteReportResult(String.Format("Left Edge: {0:F0} (um) ", LeftEdgeR));
						HTLS.WriteReportResult(String.Format("Right Edge: {0:F0} (um) ", RightEdgeR));
						Env.Report.WriteLine(string.Format("Plateau size: {0:F0} (um) [from {1:F0} (um) to {2:F0} (um)]",SizeR,LeftEdgeR,RightEdgeR));
						
						// Midpoint of the two fit columns in micrometres without the start offset;
						// it is only used when the other channel is flagged, where DepthScanStart
						// is added.
						PlateauR = ((RightFit + LeftFit)/DepthScanLines/2);
					}
					else
					{
						HTLS.WriteReportResult(String.Format("[{0}]: Please check if (1) laser is ON;" + 
							"(2) the slide is depth scan test chip; (3) the image is depth scan image.", HWTestLibSupport.Fail));
					}
				}
				HTLS.WriteReportResult(String.Format("Red_Plateau_Size: {0:0.0} um [>={1:0.0}] [{2}]", SizeR, spec,
					(SizeR >= spec ? HWTestLibSupport.Pass : HWTestLibSupport.Fail)));
				HTLS.WriteSummaryResult(String.Format("Red_Plateau_Size: {0:0.0} um [>={1:0.0}] [{2}]",
					SizeR, spec, (SizeR >= spec ? HWTestLibSupport.Pass : HWTestLibSupport.Fail)));

				///////////////////////////////
				Env.Report.WriteLine("Find plateau for green channel...");
				// Try to fit Green fit
				HTLS.WriteReportResult(String.Format(""));
				HTLS.WriteReportResult(String.Format("Green Channel: "));

				int LeftEdgeG = 0;
				int RightEdgeG = 0;
				int SizeG = 0;
				double PlateauG = 0;

				if (gLaserError == true) 
				{
					HTLS.WriteReportResult(String.Format("[{0}]: Please check if (1) laser is ON;" +
						"(2) the slide is depth scan test chip; (3) the image is depth scan image.",
						HWTestLibSupport.Fail));
				}
				else
				{
					// LeftFit and RightFit are reused from the red fit and overwritten here.
					if (FitDepthScan(crossSectionDataG, scaledLocationPosition, 
						ref crossSectionDataGFit, ref LeftFit, ref RightFit))
					{
						crossSectionData.Add(crossSectionDataGFit); 
						LeftEdgeG = (int)((DepthScanStart*1e6) + (LeftFit/DepthScanLines));
						RightEdgeG = (int)((DepthScanStart*1e6) + (RightFit/DepthScanLines));
						SizeG = RightEdgeG - LeftEdgeG;

						HTLS.WriteReportResult(String.Format("Left Edge:{0:F0} (um) ", LeftEdgeG));
						HTLS.WriteReportResult(String.Format("Right Edge: {0:F0} (um) ", RightEdgeG));


						Env.Report.WriteLine(string.Format("Plateau size: {0:F0} (um) [from {1:F0} (um) to {2:F0} (um)]",SizeG,LeftEdgeG,RightEdgeG));

						PlateauG = ((RightFit + LeftFit) / DepthScanLines / 2);
					}
					else
					{
						HTLS.WriteReportResult(String.Format("[{0}]: Please check if (1) laser is ON;" +
							"(2) the slide is depth scan test chip; (3) the image is depth scan image.", HWTestLibSupport.Fail));
					}
				}
				HTLS.WriteReportResult(String.Format("Green_Plateau_Size: {0:0.0} um [>={1:0.0}] [{2}]", SizeG, spec,
						(SizeG >= spec ? HWTestLibSupport.Pass : HWTestLibSupport.Fail)));
				HTLS.WriteSummaryResult(String.Format("Green_Plateau_Size: {0:0.0} um [>={1:0.0}] [{2}]", SizeG, spec,
						(SizeG >= spec ? HWTestLibSupport.Pass : HWTestLibSupport.Fail)));
				// Added an extra line feed for the report to maintain format
				HTLS.WriteReportResult("");
				HTLS.WriteSummaryResult("");

				double best_focus_position = 0;

				// If red is flagged, green's midpoint is used, and when both are flagged this
				// branch still runs with PlateauG at 0, so the result is just the scan start.
				if (rLaserError)
				{
                    best_focus_position = PlateauG + DepthScanStart * 1e6;
                }
				else if (gLaserError)
				{
                    best_focus_position = PlateauR + DepthScanStart * 1e6;
                }
				else
				{
					// Centre of the overlap of both plateaus; red 10..40 um and green 15..45 um
					// give (40 + 15) / 2 = 27.5 um.
					best_focus_position = (Math.Min(RightEdgeR, RightEdgeG) + Math.Max(LeftEdgeR, LeftEdgeG))/2.0;
				}

                // Only the per-channel sizes feed PlateauSizePassed; the overlap width SizeW below
                // is reported but does not enter the result.
                DepthScanResults.PlateauSizePassed = ((SizeR >= spec) && (SizeG >= spec));
					
					

				// Overlap width of the two plateaus; with the example above it is 40 - 15 = 25 um.
				int SizeW = Math.Min(RightEdgeR,RightEdgeG) - Math.Max(LeftEdgeR,LeftEdgeG);
				HTLS.WriteReportResult(String.Format("Plateau_Size: {0:0.0} um [>={1:0.0}] [{2}]", SizeW, spec,
					(SizeW >= spec ? HWTestLibSupport.Pass : HWTestLibSupport.Fail)));
				HTLS.WriteSummaryResult(String.Format("Plateau_Size: {0:0.0} um [>={1:0.0}] [{2}]", SizeW, spec,
					(SizeW >= spec ? HWTestLibSupport.Pass : HWTestLibSupport.Fail)));

				HTLS.WriteReportResult(String.Format(""));

				// Reports the reciprocal of PSDSlope.
				HTLS.WriteReportResult(String.Format("FindFocus_Slope: {0:0.0} (PSD Units/m)",
					1.0/(Instr.AutoFocus.AFFocusParams.PSDSlope)));
				HTLS.WriteSummaryResult(String.Format("FindFocus_Slope: {0:0.0} (PSD Units/m) [Reference Only] [{1}]",
					1.0/(Instr.AutoFocus.AFFocusParams.PSDSlope), HWTestLibSupport.Pass));

				HTLS.WriteReportResult(String.Format("FindFocus_Intercept: {0:0.0} um",
					Instr.AutoFocus.AFFocusParams.PSDIntercept*1e6));
				HTLS.WriteSummaryResult(String.Format("FindFocus_Intercept: {0:0.0} um [Reference Only] [{1}]",
					Instr.AutoFocus.AFFocusParams.PSDIntercept*1e6,HWTestLibSupport.Pass));

				HTLS.WriteReportResult(String.Format("Best Focus Position before glass thickness correction: {0:0.0} um ", best_focus_position));
				Env.Report.WriteLine(string.Format("Best focus position before glass thickness correction:{0:F1}(um)  ", best_focus_position));
				                                                                   
				// GlassThickness is in micrometres, converted to metres; for example 1000 um gives
				// (-0.001 + 0.001) * slope = 0, and 1100 um gives -0.0001 * slope.
				double GlassThickCorr = ((-1 * GlassThickness * 1E-6) + 0.001) * Instr.AutoFocus.GlassThicknessSlope;  
				ThicknessCorrectionSpec = ThicknessSpec * Instr.AutoFocus.GlassThicknessSlope;

				HTLS.WriteReportResult(String.Format("Thickness_correction: {0:0.0} um [<= {1:0.0}] [{2}]",
					GlassThickCorr*1e6, ThicknessCorrectionSpec*1E6,
					(Math.Abs(GlassThickCorr) < ThicknessCorrectionSpec ? HWTestLibSupport.Pass : HWTestLibSupport.Fail)));
				HTLS.WriteSummaryResult(String.Format("Thickness_correction: {0:0.0} um [<= {1:0.0}] [{2}]",
					GlassThickCorr*1e6, ThicknessCorrectionSpec*1E6,
					(Math.Abs(GlassThickCorr) < ThicknessCorrectionSpec ? HWTestLibSupport.Pass : HWTestLibSupport.Fail)));

				// BestFocusPosition is in metres, so the micrometre value is scaled by 1E-6 before
				// the correction is added.
				DepthScanResults.BestFocusPosition = best_focus_position*1E-6 + GlassThickCorr;
				DepthScanResults.FocusOffsetPassed = (Math.Abs(DepthScanResults.BestFocusPosition) < DepthScanParams.FocusOffsetSpec);
				// Maps the corrected position back to PSD units through the autofocus line,
				// (position - intercept) / slope; the save step writes this value into the focus
				// config.
				DepthScanResults.BestFocusValue = (-Instr.AutoFocus.AFFocusParams.PSDIntercept + DepthScanResults.BestFocusPosition) / 
					Instr.AutoFocus.AFFocusParams.PSDSlope;
				// Passed needs both the plateau-size and the focus-offset checks, and SaveResult
				// only stores the value when it is true.
				DepthScanResults.Passed = ((DepthScanResults.PlateauSizePassed) && (DepthScanResults.FocusOffsetPassed));

				HTLS.WriteReportResult(String.Format("Best_Focus_Position: {0:0.0} um [0 +/- {1:0.0}] [{2}]", 
					DepthScanResults.BestFocusPosition*1E6, DepthScanParams.FocusOffsetSpec*1E6,
					(DepthScanResults.FocusOffsetPassed ? HWTestLibSupport.Pass : HWTestLibSupport.Fail)));
				HTLS.WriteSummaryResult(String.Format("Best_Focus_Position: {0:0.0} um [0 +/- {1:0.0}] [{2}]", 
					DepthScanResults.BestFocusPosition*1E6, DepthScanParams.FocusOffsetSpec*1E6,
					(DepthScanResults.FocusOffsetPassed ? HWTestLibSupport.Pass : HWTestLibSupport.Fail)));

				// Closed before plotting so that a later exception does not close the comment
				// block a second time.
				HTLS.CloseSummaryCommentBlock();
				CommentBlockOpen = false;

				Stats.Plot(crossSectionData, psdResults, outputFolder + "\\" + ScanPlotName, "Focus Position (um)",
					"Scaled Intensity", legend, false, false);
				
				// The script result comes from HTLS.testPassed, the record of the Pass/Fail lines
				// written, and not from DepthScanResults.Passed.
				Env.ScriptResult = HTLS.testPassed ? HWTestLibSupport.Pass : HWTestLibSupport.Fail;
				
				HTLS.InsertLink(ScanPlotName,"[Scanner CheckOut - DepthScan Plot]");
			}
			catch(Exception e)
			{
				// Closes the comment block left open by an exception, then the report gets the
				// failure line and the exception is rethrown to the caller.
				if (CommentBlockOpen) {HTLS.CloseSummaryCommentBlock();}
				string errorStr = String.Format("Exception Occurred: {0}", e.Message);
				Env.Report.WriteLine(errorStr);
				HTLS.WriteReportResult("Test failed to execute: Test [" + HWTestLibSupport.Fail + "]");
				Env.ScriptResult = HWTestLibSupport.Fail;
				throw;
			}
			finally
			{
				// Runs on success and on failure, after the catch has written its lines.
				HTLS.CloseReport();
			}
		}// end of Run

		/// <summary>
		/// Both flags start true and are cleared only when the channel's standard deviation exceeds
		/// 50, so a flat or dark cross section stays flagged.
		/// </summary>
		public void CheckErrors(double[] rdata, double[] gdata)
		{
			gLaserError = true;
			rLaserError = true;
			if(Stats.StdDev(rdata)>50)
			{
				rLaserError = false;
			}
			if(Stats.StdDev(gdata)>50)
			{
				gLaserError = false;
			}
		}

		public void SetupParams()
		{
			Env.Report.WriteLine("Setup Params...");
            DepthScanLines = Instr.AutoFocus.AFDepthScanParams.DepthScanLines;
			DepthScanStart = Instr.AutoFocus.AFDepthScanParams.DepthScanStart;
			DepthScanStop = Instr.AutoFocus.AFDepthScanParams.DepthScanStop;
			DepthScanInc = Instr.AutoFocus.AFDepthScanParams.DepthScanInc;

			StartX = DepthScanParams.EdgeX; // own calibration parameter
			StartY = DepthScanParams.EdgeY; // own calibration parameter

			Env.Report.WriteLine("Setup Report Summary...");
			// Opens the report before the image checks, so the Test Params section and any failure
			// below are written into it.
			HTLS.SetupReport(ref outputFolder, "CO1-DepthScan", "DepthScanAnalysis", "DepthScan");
			if (TiffInputFile == null)
			{
				throw new Exception("Can't find the depth scan image");
			}

			Env.Report.WriteLine("Open Image file...");
			ScanDocument ffScanDoc = new ScanDocument(TiffInputFile); 
			// The region is the image less StartX columns and StartY rows on each side; a width of
			// 1000 with StartX 100 gives SizeX 800, columns 100 to 899.
			SizeX = (int)ffScanDoc.ImageHeader.ImageWidth - StartX*2;
			SizeY = (int)ffScanDoc.ImageHeader.ImageLength - StartY*2;
			GlassThickness = ffScanDoc.ImageHeader.GlassThickness;
			
			HTLS.ReportSectionHeader("Test Params");
			HTLS.WriteReportResult(String.Format("Image File: {0}", TiffInputFile));
			HTLS.WriteReportResult(String.Format("Glass Thickness: {0:0.0} um ", GlassThickness));
			HTLS.WriteReportResult(String.Format("Plateau Intensity CutOff Percentage: {0}%", CutOffPercentage*100));
			HTLS.WriteReportResult(String.Format("DepthScan Range: {0} to {1} (um)", DepthScanStart*1E6, DepthScanStop*1E6));
			HTLS.WriteReportResult(String.Format("DepthScan Steps: {0} um / {1} scan lines", DepthScanInc*1E6, DepthScanLines));
			ffScanDoc.Close();			
		}

		/// <summary>
		/// Averages xData in blocks of DepthScanLines samples, takes the block with the largest
		/// mean as the peak, and walks outward until a step between neighbouring means exceeds the
		/// cutoff. The chosen blocks' first entries in yData become LeftPoint and RightPoint, and
		/// FitResult holds a flat top of height MaxVal between them.
		/// </summary>
		public bool FitDepthScan(double[] xData, double[] yData, ref double[] FitResult, ref int LeftPoint, ref int RightPoint)
		{
			int BlockSize = Instr.AutoFocus.AFDepthScanParams.DepthScanLines;
			// Integer division drops any trailing partial block; 805 samples with blocks of 100
			// give 8 blocks.
			int DataSize = yData.Length/BlockSize;

			double[] meanData = new double[DataSize];
			// The loop stops at DataSize - 2, so the last entry of meanData stays 0 and the peak
			// search skips it.
			for(int i = 0; i < DataSize - 1; i++)
			{
				// Skips 5 samples at each end of a block; for block 2 of size 100 it copies
				// indices 205 to 294 into block_data starting at slot 1.
				int N_start = (i*BlockSize + 5);
				int N_stop = (i+1)*BlockSize - 5;
				double[] block_data = new double[BlockSize - 9];
				Array.Copy(xData,N_start,block_data,1,N_stop - N_start);
				meanData[i] = Stats.Mean(block_data);
			}

			// MaxVal starts at 0, so if no block mean is positive MaxPoint stays at block 0.
			double MaxVal = 0;
			int MaxPoint = 0;
			for(int i = 0; i < DataSize - 1; i++)
			{
				if(meanData[i] > MaxVal)
				{
					MaxVal = meanData[i];
					MaxPoint = i;
				}
			}

			int RightCutoff = DataSize - 1;
			double CutoffVal = MaxVal * CutOffPercentage;

			// Example with cutoff 0.2 and means 0.1, 0.9, 1.0, 0.95, 0.3: the peak is block 2, the
			// right walk stops at block 4 (step 0.65) giving RightCutoff 3, and the left walk
			// stops at block 0 (step 0.8) giving LeftCutoff 1.
			for(int i = MaxPoint + 1; i < DataSize-1; i++)
			{
				if(Math.Abs(meanData[i] - meanData[i-1]) > CutoffVal)
				{
					RightCutoff = i - 1;
					break;
				}
			}

			int LeftCutoff = 0;

			for(int i = MaxPoint-1; i >= 0; i--)
			{
				if(Math.Abs(meanData[i] - meanData[i+1]) > CutoffVal)
				{
					LeftCutoff = i+1;
					break;
				}
			}

			
		
			// In Run yData holds column positions, so these are the column numbers at the start of
			// the edge blocks.
			LeftPoint = (int)yData[LeftCutoff*BlockSize];
			RightPoint = (int)yData[RightCutoff*BlockSize];
			
			for (int i=0; i < yData.Length; i++)
			{ 
				// The interval is open, so samples exactly at LeftPoint or RightPoint get 0.
				if(yData[i] < RightPoint && yData[i] > LeftPoint )
				{
					FitResult[i] = MaxVal;
				}
				else
				{
					FitResult[i] = 0;
				}
			}
			return true;
		}
	}
}
