/*
 * Measures the vertical jitter of scanned test bars in a TIFF image and records Pass or Fail
 * against the configured spec. Setup takes the parameter and result objects and the scan collator.
 * Run asks for the image path if none is set, and WriteTestParams then opens the report, reads the
 * image header and converts the parameter positions to pixels. Run takes an intensity threshold
 * from a 100 by 100 pixel patch and shifts the vertical start row using the offset found by
 * FindNearbyJitterBarEdge. It then calls VerticalJitter, which measures threshold crossings line
 * by line through SingleLinevJitter and FindFirstThreshold. Sizes, positions and the threshold are
 * fields shared by these methods, so WriteTestParams must run first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.DataProcLib;
using System.CodeDom.Compiler;

namespace Agilent.MicroArrayScanner.Script
{
	/// <summary>
	/// Summary description for CO4_LinearityJitter_A3_VerticalJitter_Analysis.
	/// </summary>
	public class CO4_LinearityJitter_A3_VerticalJitter_Analysis
	{
		
		private ScriptEnvironment	Env;
		private Instrument			Instr;
		private ScanCollatorClass	SC;
		private COLinearityJitterParamsClass LinearityJitterParams;
		private COLinearityJitterResultClass LinearityJitterResults;
		private string outputFolder = "";

		private string			TiffInputFile;
		private int             ImageSizeX = 0;
		private int             ImageSizeY = 0;
		private int	            PixelSize = 0; 	    //Pixel size in um
		/// <summary>
		/// Bar width in pixels, set by Pos2Pixel. It sets both the step between test lines and the
		/// strip length, and a zero value makes VerticalJitter throw on integer division by zero.
		/// </summary>
		private int				BarSize = 0;
		private double			JitterSpec;
		private double			LinearitySpec;
		private bool			vLinearity;
		private bool			vJitter;
		/// <summary>
		/// The intensity level that the edge searches compare against; Run sets it to the mean of a
		/// sample patch.
		/// </summary>
		private int				Threshold = 0;
		private string          vScanPlotName = "VerticalLinearity_Plot.txt";
		///////////////////////
		private int				vlSizeY = 20;
		/// <summary>
		/// Defaults for the vertical-bar area; WriteTestParams overwrites all four from the
		/// parameters, in pixels.
		/// </summary>
		private int				vlSizeX = 20;
		private int				vlStartX = 10;
		private int				vlStartY = 10;
		/////////////////////////
		private int				hlSizeY = 20;
		/// <summary>
		/// Defaults for the horizontal-bar area; WriteTestParams overwrites all four from the
		/// parameters, in pixels.
		/// </summary>
		private int				hlSizeX = 20;
		private int				hlStartX = 10;
		private int				hlStartY = 10;
		///////////////////////////
		private bool			CommentBlockOpen = false;
        private HWTestLibSupport HTLS;


		public void Setup( ScriptEnvironment env, ScannerMgrClass scannerMgr ) 
		{
			Env 			= env;
			Instr           = scannerMgr.Instrument;
            HTLS            = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make       = Instr.Make;
            HTLS.Model      = Instr.Model;
            LinearityJitterParams = Instr.COP.COLinearityJitterParams;
            LinearityJitterResults = Instr.COP.COLinearityJitterResult;
            SC				= Instr.ScanCollator;
		}
		
		public void BrowseScanImageFile()
		{
		}

		public void Run() 
		{
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Vertical Jitter Test Setup.");
            Env.Report.WriteLine("-");

			// Asks for a path only when none is stored, and the answer is stored on the parameter
			// object itself.
			if (LinearityJitterParams.TiffFile == null ||	LinearityJitterParams.TiffFile == "")
				LinearityJitterParams.TiffFile = Env.Input.ShowDialog("Jitter Scan image file path:");

			try
			{
				WriteTestParams();

                //Automatically detect testing bar location
                HTLS.ReportSectionHeader("Results");
                HTLS.OpenSummaryCommentBlock();
                // Tracks the open summary comment block, so the catch can close it if anything
                // below throws.
                CommentBlockOpen = true;
                double[] xSect = null;
                int nChannel = 0; //we only uses G channel

                // Samples a 100 by 100 pixel patch from the start point of the vertical area. The
                // mean of that cross-section becomes the crossing threshold for all later edge
                // searches.
                SC.GetCrossSectionDataForChannel(TiffInputFile, (uint)vlStartY, (uint)(vlStartY + 100 - 1), (uint)vlStartX, (uint)(vlStartX + 100 - 1),
				                                 CrossSectionType.eColumn, CrossSectionRows.eAll, nChannel, ref xSect);
                Threshold = (int)Stats.Mean(xSect);
                int edgePos = 0;
                // Looks 5 rows either side of the start row across 50 columns. On success the
                // start row moves to 10 rows before the found edge; for example, an edge offset of
                // 3 moves it by -7.
                if (FindNearbyJitterBarEdge((uint)vlStartY, (uint)vlStartX, 5, 50, true, nChannel, Threshold, ref edgePos))
                    vlStartY += (edgePos - 10);

				VerticalJitter(true, nChannel);

                HTLS.CloseSummaryCommentBlock();
                CommentBlockOpen = false;
                // The result comes from the helper's testPassed flag, not directly from the
                // vJitter field set by VerticalJitter.
                Env.ScriptResult = (HTLS.testPassed)  ? "Pass" : "Fail";
                LinearityJitterResults.Passed = (HTLS.testPassed);
			}
			catch (Exception ex)
			{
                // Closes the summary block only if it was opened, so a failure during
                // WriteTestParams does not close a block that was never opened.
                if (CommentBlockOpen)
	                HTLS.CloseSummaryCommentBlock();

				string strErr = string.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(strErr);

                HTLS.WriteReportResult("Test failed to execute: Test [Fail]");
				Env.ScriptResult="Fail";
			}
			finally
			{
				HTLS.CloseReport();
			}
		}

		/// <summary>
		/// Finds how far a bar edge lies from the target line by scanning testSize neighbouring
		/// strips across a window of nearbyLineRange on each side. Each strip yields the index of
		/// its first rise above the threshold after a dip below it. The median of those indexes,
		/// rounded, becomes an offset from the target. Returns false, leaving nEdgeLinePos
		/// unchanged, when a size argument is not positive, the window is too small or the median
		/// is 0.
		/// </summary>
		private bool FindNearbyJitterBarEdge(uint targetLineY, uint targetLineX, int nearbyLineRange, int testSize, bool vertical, int nChannel, double threshold,
			                              ref int nEdgeLinePos)
		{
			if (nearbyLineRange <= 0 || testSize <= 0 || targetLineY < 0 || targetLineX < 0)
				return false;

			double[] CrossSection = null;
			double[] scanPositions = new double[testSize];
			double[] edgeTestings = new double[testSize];
			int start = 0;
			if (vertical)
				start = (int)targetLineY - nearbyLineRange;
			else
				start = (int)targetLineX - nearbyLineRange;
			// The window runs from target minus range to twice the range beyond that, so target 10
			// and range 5 give 5 to 15. Clamping start afterwards leaves end unchanged, so target
			// 3 gives 0 to 8.
			int end = start + nearbyLineRange *2;
			if (start < 0)
				start = 0;
			// Rejects windows where end is no more than one pixel past start.
			if (end <= start + 1)
				return false;

			//for each testing position
			for (int i = 0; i < testSize; i++)
			{
				if (vertical)
				{
					SC.GetCrossSectionDataForChannel(TiffInputFile, (uint)start, (uint)end, (uint)(targetLineX + i), (uint)((uint)targetLineX + i + 1),
						                             CrossSectionType.eRow, CrossSectionRows.eAll, nChannel, ref CrossSection);
				}
				else
				{
					SC.GetCrossSectionDataForChannel(TiffInputFile, (uint)(targetLineY + i), (uint)(targetLineY + i + 1), (uint)start, (uint)end,
						                             CrossSectionType.eColumn, CrossSectionRows.eAll, nChannel, ref CrossSection);
				}

				// A crossing needs a value below the threshold followed later by one above it. A
				// crossing is therefore never at index 0, and 0 means none was found.
				bool bGoDown = false;
				int nCrossScanLine = 0;
				//Find a pixel that colored bar.
				for(int j = 0; j < CrossSection.Length; j++)
				{
					if(CrossSection[j] < threshold)
						bGoDown = true;

					if(bGoDown && CrossSection[j] > threshold)
					{
						nCrossScanLine = j;
						break;
					}
				}

				//use interpolate
				scanPositions[i] = nCrossScanLine;
				if (nCrossScanLine > 0)
				{
					// The sub-pixel position of the crossing, interpolated in the same way as in
					// FindFirstThreshold.
					edgeTestings[i] = (double)(nCrossScanLine - 1) + (double)(threshold - CrossSection[nCrossScanLine -1])/(double)(CrossSection[nCrossScanLine] - CrossSection[nCrossScanLine -1]);
				}
			}

			double mean = Stats.Mean(scanPositions);
			double var = Stats.StdDev(scanPositions);
			double med = (int)Stats.Median(scanPositions);

			double over_mean = Stats.Mean(edgeTestings);
			double over_var = Stats.StdDev(edgeTestings);
			double over_med = (int)Stats.Median(edgeTestings);
			
			// Only the integer crossing indexes decide the result, through their median rounded to
			// the nearest index. A strip with no crossing contributes 0 and pulls the median down.
			int nReturnEdgeLinePos = (int)(Stats.Median(scanPositions) + 0.5);

			if (nReturnEdgeLinePos <= 0)	//No significant valid edge cross section detected
				return false;

			else if (vertical)
			{
				// Converts the index inside the window to an offset from the target line; for
				// example, start 5, index 8 and target 10 give 3.
				nEdgeLinePos = (int)(start + nReturnEdgeLinePos - targetLineY);
				return true;
			}
			else
			{
				nEdgeLinePos = (int)(start + nReturnEdgeLinePos - targetLineX);
				return true;
			}
		}
		
		/// <summary>
		/// Measures jitter at four positions along the bars, with ten lines per position, and
		/// compares the largest per-position median with JitterSpec. The vertical flag chooses
		/// either the vertical-bar area with Y stepping or the horizontal area with X stepping, and
		/// it also chooses the result label.
		/// </summary>
		public void VerticalJitter(bool vertical, int nChannel)
		{
			//If vertical is true will compute the jitter along the Y axis 
			//else will compute the jitter along the X axis
			if (vertical)
				Env.Report.WriteLine("\r\n-Vertical Jitter Test...");
			else
				Env.Report.WriteLine("\r\n-Horizontal Jitter Test...");

			int nNumPos = 0;
			if (vertical)
				nNumPos = vlSizeY/BarSize;
			else
				nNumPos = hlSizeX/BarSize;

			int nTestPos = 4; //number of testing places on bars
			int nTestLines = 10;
			
			// The spacing between positions, in bars. For example, a 1000-pixel area with 10-pixel
			// bars holds 100 bars, giving a spacing of 20 bars, so the positions start 0, 200, 400
			// and 600 pixels past the area start.
			int BarSepDist = ((nNumPos - 20) / nTestPos);	//the distance among different testing place
			double[] Lines = new double[nTestLines];
			double[] Pos = new double[nTestPos];
			
			int nLineHeight = 20;           //the length of cross scan direction, the bar width direction.
			int xStart = vlStartX;
			int yStart = vlStartY;

			Env.Report.WriteLine(string.Format("\r\nTesting Params: test psitions = {0}, lines per position = {1}, line area height = {2}, line area width ={3}",nTestPos, nTestLines, vertical?BarSize:nLineHeight, vertical?nLineHeight:BarSize));
			for (int p = 0; p < nTestPos; p++)
			{
				//Define the testing place along the bar direction
				if (vertical)
				{
					xStart = vlStartX;
					yStart = vlStartY + BarSepDist*p*BarSize;
				}
				else
				{
					xStart = hlStartX + BarSepDist*p*BarSize;
					yStart = hlStartY;
				}
				Env.Report.WriteLine(string.Format("\r\nPosition {0}: [startX = {1}, startY = {2}]", p+1, xStart, yStart));
				
				int vx = xStart;
				int vy = yStart;

				for (int i=0;i < nTestLines;i ++)
				{
					//Define the scaning lines along the cross scan de.
					if (vertical)
						vy = yStart + i*BarSize;
					else
						vx = xStart + i*BarSize;
					// Lines step one bar apart, and each line's jitter is the spread of the
					// crossings over 20 one-pixel strips.
					Lines[i] = SingleLinevJitter((uint)vy,(uint)vx,nLineHeight,vertical, nChannel);
					Env.Report.WriteLine(string.Format("Jitter at Line {0} = {1:0.0} Pixels [test area: startX = {2}, startY = {3}]", i, Lines[i], vx, vy));
				}
				// The median of the ten lines limits the effect of a single bad line, and the
				// worst position then decides the result.
				Pos[p] = Stats.Median(Lines);
				Env.Report.WriteLine(string.Format("\r\nMin Jitter (Median of 10 line) for position {0} are {1:0.0} Pixels", p+1,Pos[p]));
			}
			double	MaxMin = Stats.Max(Pos);

			// Passing requires the worst median to be strictly below JitterSpec.
			vJitter = MaxMin < JitterSpec;
			if (vertical)
			{
				HTLS.WriteReportResult(string.Format("Vertical_Jitter: {0:0.00} Pixel [<={1:0.0}] [{2}]", MaxMin, JitterSpec, vJitter? "Pass":"Fail"));
				HTLS.WriteSummaryResult(string.Format("Vertical_Jitter: {0:0.00} Pixel [<={1:0.0}] [{2}]", MaxMin, JitterSpec, vJitter? "Pass":"Fail"));
			}
			else
			{
				HTLS.WriteReportResult(string.Format("Horizontal_Jitter: {0:0.00} Pixel [<={1:0.0}] [{2}]", MaxMin, JitterSpec, vJitter? "Pass":"Fail"));
				HTLS.WriteSummaryResult(string.Format("Horizontal_Jitter: {0:0.00} Pixel [<={1:0.0}] [{2}]", MaxMin, JitterSpec, vJitter? "Pass":"Fail"));
			}
			Env.Report.WriteLine(string.Format("\r\nSize of the {0}_Jitter: {1}(Pixel)[{2}](Spec: <{3} Pixel)", vertical ? "Vertical" : "Horizontal", MaxMin, (vJitter ? "Pass" : "Fail"), JitterSpec));
		}
		
		/// <summary>
		/// Returns the spread, max minus min, of the threshold crossing positions across Size
		/// neighbouring one-pixel strips, each BarSize long from the start point. For example,
		/// crossings at 4.2, 4.8 and 5.1 give 0.9 pixels. A strip with no crossing yields 0, which
		/// then becomes the minimum.
		/// </summary>
		private double SingleLinevJitter(uint StartY, uint StartX, int Size, bool vertical, int nChannel)
		{
			double[] xSect = null;
			double[] XVal = new double[Size];
			uint x1 = StartX;
			uint x2 = (uint)(StartX+BarSize);
			uint y1 = StartY;
			uint y2 = (uint)(StartY+BarSize);
			CrossSectionType xsType = CrossSectionType.eBoth;

			for (int x = 0; x < Size; x++)
			{
				if (vertical)
				{
					x1 = (uint)(StartX + x);
					x2 = (uint)(x1 + 1);
					xsType = CrossSectionType.eRow;
				}
				else
				{
					y1 = (uint)(StartY + x);
					y2 = (uint)(y1 + 1);
					xsType = CrossSectionType.eColumn;
				}

				SC.GetCrossSectionDataForChannel(TiffInputFile, y1, y2, x1, x2, xsType, CrossSectionRows.eAll, nChannel, ref xSect);
				XVal[x] = FindFirstThreshold(xSect, Threshold);
			}

			return Stats.Max(XVal) - Stats.Min(XVal); 
		}

		/// <summary>
		/// Returns the sub-pixel index where the data first rises above Threshold after having been
		/// below it, interpolating linearly between the two samples around the crossing. For
		/// example, 80 at index 5 and 120 at index 6 with a threshold of 100 give 5 + 20/40 = 5.5.
		/// Returns 0 when there is no such rise; values equal to the threshold count as neither
		/// below nor above it.
		/// </summary>
		private double FindFirstThreshold(double[] OneLineData, int Threshold)
		{

			bool bGoDown = false;
			int nCrossScanLine = 0;
			//Find a pixel that colored bar. This code tat find the fist pixel trc
			for(int i = 0; i < OneLineData.Length; i++)
			{
				
					if(OneLineData[i] < Threshold)
						bGoDown = true;

					if(bGoDown && OneLineData[i] > Threshold)
					{
						nCrossScanLine = i;
						break;
					}
			}
		
			
			#region interpolate
			//interpolate
			double nMaxError;
			if (nCrossScanLine > 0)
			{
				nMaxError = (double)(nCrossScanLine - 1) + (double)(Threshold - OneLineData[nCrossScanLine -1])/(double)(OneLineData[nCrossScanLine] - OneLineData[nCrossScanLine -1]);
				return nMaxError;
			}
			else
				return 0;
			#endregion
		}

		/// <summary>
		/// Opens the report, reads the image size and resolution from the TIFF header, and converts
		/// every area parameter to pixels. It throws when no image path is set, and it must come
		/// before any measurement because the other methods read these fields.
		/// </summary>
		public void WriteTestParams()
		{
			Env.Report.WriteLine("-Setup Report Summary...");
			Env.Report.WriteLine(" ");
            HTLS.SetupReport(ref outputFolder, "CO4-LinearityJitter", "LinearityJitterAnalysis", "LinearityJitter");

			TiffInputFile = LinearityJitterParams.TiffFile;
			if (TiffInputFile == null)
			{
				throw new Exception("Can't find linearity Jitter image");
			}
			Env.Report.WriteLine("Open Image file ...");
			Env.Report.WriteLine(" ");

			ScanDocument doc = new ScanDocument(TiffInputFile);

			ImageSizeX = (int)doc.ImageHeader.ImageLength;
			ImageSizeY = (int)doc.ImageHeader.ImageWidth;
			// ResolutionX is the pixel size that Pos2Pixel divides by, so it must be read before
			// the conversions below.
			PixelSize  = (int)doc.ImageHeader.ResolutionX;
			doc.Close();

			Env.Report.WriteLine("Setup Params...");
			Env.Report.WriteLine(" ");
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
			
			Env.Report.WriteLine(string.Format("Image size: {0},{1}",ImageSizeX,ImageSizeY));
			Env.Report.WriteLine(" ");

			HTLS.ReportSectionHeader("Test Params");
			HTLS.WriteReportResult("Image File: " + TiffInputFile);
			HTLS.WriteReportResult(string.Format("Image Size: {0}*{1}", ImageSizeX, ImageSizeY));
			HTLS.WriteReportResult(string.Format("Image Resolution: {0} um", PixelSize));
		}


		/// <summary>
		/// Scales the value by 1e6, divides by the pixel size and truncates toward zero; for
		/// example, 0.0005 with a pixel size of 5 gives 500 / 5 = 100.
		/// </summary>
		public int Pos2Pixel(double Value)
		{
			return (int)(Value*1e6/PixelSize);
		}

		/// <summary>
		/// Finds the bars in the vertical area with the scan collator, reports the slope, offset
		/// and percent missed, and tests the largest position error against LinearitySpec scaled by
		/// 1e6. It writes a plot into outputFolder, so the report must already be set up by
		/// WriteTestParams.
		/// </summary>
		public void VerticalLinearity()
		{
			Env.Report.WriteLine("\r\n-Vertical Linearity Test...");
			// A local threshold of 1 passed to FindBars; it hides the Threshold field.
			int Threshold = 1;
			double m;
			List<double[]> results = new List<double[]>();
			double VarR = 0;
			SC.FindBars(TiffInputFile, (uint)vlStartY, (uint)(vlStartY + vlSizeY), (uint)vlStartX, (uint)(vlStartX + vlSizeX),
				        CrossSectionType.eRow, Threshold, BarSize, out m, ref results, ref VarR);


			Env.Report.WriteLine(string.Format("\nSlope = {0}, Offset = {1}, Percent missed = {2:0.0}%", m, (1-m)*vlSizeY, VarR*100));
			
			
			// The worst error is the larger of the 99th percentile and the size of the 1st
			// percentile of results[1], so a few outliers at either end do not decide it. It is
			// taken before clamping, which would otherwise cap it at 10.
			double maxPosError = Math.Max(Stats.PercentileN(results[1], 99D), Math.Abs(Stats.PercentileN(results[1], 1D)));

			// Clamps results[1] in place to plus or minus 10, which affects only the plot drawn
			// below.
			ApplyThreshold(results[1], 10);

			vLinearity = maxPosError < (LinearitySpec * 1e6);
			string strReport = string.Format("Vertical_Linearity: {0:0.00} um [<={1:0.0}] [{2}]", maxPosError, LinearitySpec * 1e6, (vLinearity ? "Pass" : "Fail"));
			HTLS.WriteReportResult(strReport);
            HTLS.WriteSummaryResult(strReport);

			string[] legend = new string[]{"Intensity", "Channel1", "Channel2", "Channel1Fit", "Channel2Fit"};
			Stats.Plot(results[0], results[1], outputFolder + "\\" + vScanPlotName, "Positions (mm)", "Linearity Error (um)", legend, false, false);
			HTLS.InsertLink(vScanPlotName, "[Scanner CheckOut - Vertical Linearity Plot]");
            HTLS.WriteReportResult("");
		}

		/// <summary>
		/// Clamps each value in place to plus or minus the magnitude of Threshold; for example,
		/// with 10 the values 12, -15 and 3 become 10, -10 and 3.
		/// </summary>
		private void ApplyThreshold(double[] Data, double Threshold)
		{
			for (int i = 0; i < Data.Length; i++)
			{
				if (Data[i] > Math.Abs(Threshold))
				{
					Data[i] = Math.Abs(Threshold);
				}
				else if (Data[i] < -Math.Abs(Threshold))
				{
					Data[i] = -Math.Abs(Threshold);
				}
			}
		}
	}
}
