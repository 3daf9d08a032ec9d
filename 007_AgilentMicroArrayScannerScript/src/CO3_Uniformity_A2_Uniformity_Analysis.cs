/*
 * Measures how evenly the red and green channels are lit in a depth-scan TIFF named by
 * UniformityParams.TiffFile, and writes a pass/fail report through HWTestLibSupport. Run calls the
 * steps in a fixed order, and each step reads fields that the one before it filled.
 * WriteTestParams turns the metre-based parameters into pixel sizes and a grid of sample squares.
 * CheckSaturation stops the test if the corner region is clipped. GlobalUniformityAnalysis stores
 * one mean per square, and LocalUniformityAnalysis compares neighbouring means from that list.
 * WriteTestResult then scores both against their specs, and EvenOddCrossSection plots even against
 * odd lines.
 */
using System;
using System.Collections.Generic;

using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
	//-------------------------------------------------------------------------------------------------
	/// <summary>
	/// COUniformity_A2_UniformityAnalysis
	/// </summary>
	//-------------------------------------------------------------------------------------------------
	public class CO3_Uniformity_A2_Uniformity_Analysis
	{
		//the subsystem
		ScriptEnvironment			Env;
		Instrument					Instr;
		ScanCollatorClass			SC;
		COUniformityParamsClass		UniformityParams;
		COUniformityResultClass		UniformityResults;


		/// <summary>
		/// Filled by CheckSaturation with the larger of the two channels' header saturation values.
		/// </summary>
		uint	SaturationIntensity;


		//Paramters saved to logs
		private string TiffInputFile;		//input tiff file from depth scan
		private int StartX;					//start position of the scanning
		private int StartY;					//start position of the scanning
		private int NSquaresX;				//total number of sample squares in the X direction
		private int NSquaresY;				//total number of sample squares in the Y direction
		private int PixelSize;				//Pixel Size of the image
		private int ImageSizeX;				//Image Width
		private int ImageSizeY;				//Image Height
		string ScanPlotName = "Uniformity_EvenOddCrossSection_Plot.txt";
		//base size
		private int SizeY = 20;
		private int SizeX = 20;
		//home location
		private int EdgeX = 50;
		private int EdgeY = 50;
		//local uniformity spec
		double specGlobal = 0.05;
		double specLocal = 0.02;
		//Global uniformity ranges and medians
		double rGlobalRange;
		double gGlobalRange;
		double rGlobalMedian;
		double gGlobalMedian;
		//hardcode for interference detection
		double PercentLow = 5;
		double PercentHigh = 95;

		//Local Uniformity Max Ratio
		double rLocalMaxRatio;
		double gLocalMaxRatio;

		//the raw data for curculating the global and local uniformity 
		List<double>		rGlobal = new List<double>();
		List<double>		gGlobal = new List<double>();
		List<double>		rLocal = new List<double>();
		List<double>		gLocal = new List<double>();

		//local averages
		double rNeighborMean;
		double gNeighborMean;
		/// <summary>
		/// Paired by index, these give the right (1,0), lower (0,1) and diagonal (1,1) neighbour
		/// offsets as (x,y).
		/// </summary>
		int[] NeighborX	= { 0, 1, 1 };
		int[] NeighborY	= { 1, 0, 1 };

		string outputFolder = "";

		/// <summary>
		/// True only between opening and closing the summary comment block, so that Run's catch can
		/// close a block left open by an exception.
		/// </summary>
		bool CommentBlockOpen;

		HWTestLibSupport HTLS;

		public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
		{
			//initialize script environment
			Env 			= env;
			Instr 			= scannerMgr.Instrument; 
			HTLS            = new HWTestLibSupport(Instr.SerialNumber); 
			HTLS.Make       = Instr.Make; 
			HTLS.Model      = Instr.Model; 
			UniformityParams = Instr.COP.COUniformityParams;
			UniformityResults= Instr.COP.COUniformityResult;

			SC			= (Instr.ScanCollator as ScanCollatorClass);

			// Set up front so that a run which aborts before Run finishes still reports Fail.
			Env.ScriptResult = "Fail";
		}

		public void Run()
		{
			Env.Report.WriteLine("-");
			Env.Report.WriteLine("- Uniformity Test Setup.");
			Env.Report.WriteLine("-");
			try
			{
				//setup the input and output files
				WriteTestParams();
				//check the saturation
				CheckSaturation();
				//analysis the image for global uniformity
				GlobalUniformityAnalysis();
				//analysis the image for local uniformity
				LocalUniformityAnalysis();
				//write the log and the report
				WriteTestResult();
				//write even and odd line cross section data 
				EvenOddCrossSection();
				//output the pass state
				Env.ScriptResult = HTLS.testPassed?"Pass":"Fail";
				// This overwrites the Passed value that WriteTestResult computed, so the HTLS
				// verdict is what remains.
				UniformityResults.Passed = HTLS.testPassed;
			}
			catch(Exception e)
			{
				if (CommentBlockOpen == true ) HTLS.CloseSummaryCommentBlock();
				string msg = string.Format("Exception Occurred: {0}", e.Message);
				Env.Report.WriteLine(msg);
				HTLS.WriteReportResult("Test failed to execute: Test [Fail]");
				Env.ScriptResult  = "Fail";
				// The error is rethrown after the report is marked failed, and the finally block
				// still closes the report.
				throw;
			}
			finally
			{
				HTLS.CloseReport(); 
			}
		}

		#region utils

		public void GetStatistic(string TiffInputFile, int StartX, int StartY, int SizeX, int SizeY, 
			int channel,
			ref double StdDev, ref double Mean)
		{
			double[] data = null;
			Instr.ScanCollator.GetEntireCrossSectionData(TiffInputFile,
				(uint)StartX, (uint)StartX + (uint)SizeX,
				(uint)StartY, (uint)StartY + (uint)SizeY,
				channel,
				0.01,
				ref data);
			StdDev = Stats.StdDev(data);
			Mean = Stats.Mean(data);
		}

		/// <summary>
		/// Converts a position in metres to whole pixels. For example, 0.001 m with 5 um pixels
		/// gives 0.001 * 1000000 / 5 = 200, and any fraction is truncated.
		/// </summary>
		public int Pos2Pixel(double Pos)
		{
			// convert the position to the pixel value
			//position in (m), Pixelsize in (um)
			return (int)(Pos * 1000000 / PixelSize);
		}

		#endregion

		public void CheckSaturation()
		{
			//check saturation
			//get the intensity values at the EdgeX
			double[] CrossSection1 = null;
			double[] CrossSection2 = null;

			// Reads even-row column data for channels 0 and 1 over the SizeX by SizeY square whose
			// corner is at (EdgeX, EdgeY).
			SC.GetCrossSectionDataForChannel(TiffInputFile, (uint)EdgeY, (uint)(EdgeY + SizeY - 1),
				(uint)EdgeX, (uint)(EdgeX + SizeX - 1), CrossSectionType.eColumn, CrossSectionRows.eEven,
				0, ref CrossSection1);
			SC.GetCrossSectionDataForChannel(TiffInputFile, (uint)EdgeY, (uint)(EdgeY + SizeY - 1),
				(uint)EdgeX, (uint)(EdgeX + SizeX - 1), CrossSectionType.eColumn, CrossSectionRows.eEven,
				1, ref CrossSection2);

			//get the image format from the tiff file
			ScanDocument ScanDoc = new ScanDocument(TiffInputFile);
				
			//get the saturation intensity from the saturation attribute.
			SaturationIntensity = 0;
			try
			{
				// The finally block closes the document even if the header lacks two channels.
				SaturationIntensity = Math.Max(ScanDoc.ImageHeader.Channels[0].SaturationValue, ScanDoc.ImageHeader.Channels[1].SaturationValue);
			}
			finally
			{
				ScanDoc.Close();
			}
			//the cross sections are described above
			double max1 = Stats.Max(CrossSection1);
			double max2 = Stats.Max(CrossSection2);

			// A single sample above the saturation value is enough to fail both channels and abort
			// the whole analysis.
			if( max1 > SaturationIntensity || max2 > SaturationIntensity )
			{
				HTLS.WriteReportResult("Red or Green Channel Saturated [Fail]");
				HTLS.WriteSummaryResult("Red or Green Channel Saturated [Fail]");
				throw new Exception("Red or Green Channel Saturated."); 
			}
		}

		public void WriteTestParams()
		{
			Env.Report.WriteLine("-Setup Report Summary...");
			Env.Report.WriteLine(" ");
			HTLS.SetupReport(ref outputFolder, "CO3-Uniformity", "UniformityAnalysis", "Uniformity");

			//get the tiff image file
			TiffInputFile = UniformityParams.TiffFile;
			// A null file name aborts here, before any image is opened.
			if ( TiffInputFile == null ) 
			{ 
				throw new Exception("Can't find uniformity image!"); 
			}

			Env.Report.WriteLine("Open Image file...");
			Env.Report.WriteLine(" ");
			ScanDocument scanDoc = new ScanDocument(TiffInputFile);
			ImageSizeY = (int)scanDoc.ImageHeader.ImageLength;
			ImageSizeX = (int)scanDoc.ImageHeader.ImageWidth;
			PixelSize = (int)scanDoc.ImageHeader.ResolutionX;	//um size of the pixel
			scanDoc.Close();

			Env.Report.WriteLine("Setup Params...");
			Env.Report.WriteLine(" ");

			//Convert positions to pixels
			SizeX = Pos2Pixel(UniformityParams.SizeX);
			SizeY = Pos2Pixel(UniformityParams.SizeY);
			EdgeX = Pos2Pixel(UniformityParams.EdgeX);
			EdgeY = Pos2Pixel(UniformityParams.EdgeY);
			StartX = EdgeX;
			StartY = EdgeY;	

			specGlobal = UniformityParams.GlobalSpec;
			specLocal = UniformityParams.LocalSpec;
			PercentLow = UniformityParams.OutlierPercentage;
			// A single outlier setting trims both tails. For example, 5 gives the 5th and 95th
			// percentiles.
			PercentHigh = 100 - UniformityParams.OutlierPercentage;

		


			//find out how many sample squares are within the constraints set above
			NSquaresX = (ImageSizeX - EdgeX * 2 - SizeX * 3) / SizeX - 1;
			NSquaresY = (ImageSizeY - EdgeY * 2 - SizeY * 3) / SizeY - 1;

			Env.Report.WriteLine(string.Format("Image size: {0},{1}",ImageSizeX, ImageSizeY));
			Env.Report.WriteLine(string.Format("# of regions across slide: {0},{1}", NSquaresX, NSquaresY));
			Env.Report.WriteLine(" ");

			//save them to the logs
			HTLS.ReportSectionHeader("Test Params");
			HTLS.WriteReportResult(string.Format("Image File: {0}", TiffInputFile));
			HTLS.WriteReportResult(string.Format("Image Size: {0}*{1}", ImageSizeX, ImageSizeY));
			HTLS.WriteReportResult(string.Format("Image Resolution: {0} um", PixelSize));
			HTLS.WriteReportResult(string.Format("Global Uniformity Spec: {0}",specGlobal));
			HTLS.WriteReportResult(string.Format("Local Uniformity Spec: {0}", specLocal));
			HTLS.WriteReportResult(string.Format("UpperLeft Corner: (col,row): {0},{1}", StartX, StartY));
			HTLS.WriteReportResult(string.Format("Square width (pixels): {0}", SizeX));
			HTLS.WriteReportResult(string.Format("Square height (pixels): {0}", SizeY));
			HTLS.WriteReportResult(string.Format("# squares across: {0}", NSquaresX));
			HTLS.WriteReportResult(string.Format("# squares down: {0}", NSquaresY));
		}

		public void GlobalUniformityAnalysis()
		{
			Env.Report.WriteLine("Global uniformity analysis...");	
			Env.Report.WriteLine(" ");

			// Clears all four lists so that a repeated call does not append to earlier data, since
			// the local indices assume a fresh grid.
			rGlobal.Clear();
			gGlobal.Clear();
			rLocal.Clear();
			gLocal.Clear();

			int width = SizeX;	//sample square width
			int height = SizeY;	//sample square height
			//Get each sample, from which to find the mean intensity for the corresponding uniformity region.
			double[] cross1 = new double[width];
			double[] cross2 = new double[width];

			// For each row of squares, it reads one strip SizeY tall spanning all NSquaresX
			// squares. Each returned array is then cut into width-long segments, one per square,
			// and the segment mean is stored; index 0 goes to red and index 1 to green.
			for(int r = 0; r < NSquaresY; ++r)
			{
				StartY = EdgeY + height * r;
				StartX = EdgeX;
				List<double[]> crosssections = null;
				double[] xs = null;
				SC.GetCrossSectionData(TiffInputFile, (uint)StartY, (uint)(StartY+SizeY), (uint)StartX, (uint)(StartX+NSquaresX*SizeX),
					CrossSectionType.eColumn, CrossSectionRows.eAll, ref crosssections, ref xs);

				for(int c = 0; c < NSquaresX; ++c)
				{		 			
					Array.Copy(crosssections[0], c*width, cross1, 0, width);  
					Array.Copy(crosssections[1], c*width, cross2, 0, width);
					rGlobal.Add(Stats.Mean(cross1));
					gGlobal.Add(Stats.Mean(cross2));
				}
			}
			rGlobalMedian = Stats.Median(rGlobal);
			gGlobalMedian = Stats.Median(gGlobal);
			// The global range is the high percentile minus the low one, so the extreme squares
			// are ignored.
			rGlobalRange = Stats.PercentileN(rGlobal, PercentHigh) - Stats.PercentileN(rGlobal, PercentLow);
			gGlobalRange = Stats.PercentileN(gGlobal, PercentHigh) - Stats.PercentileN(gGlobal, PercentLow);
		}

		public void LocalUniformityAnalysis()
		{

			Env.Report.WriteLine("Local uniformity analysis...");
			Env.Report.WriteLine(" ");

			int		NeighborPosX;
			int		NeighborPosY;
			double	rLocalMean=0;
			double	gLocalMean=0;

			// The last row and column are skipped as centres, so every right, lower and diagonal
			// neighbour index stays inside the grid. This adds 3 * (NSquaresX - 1) * (NSquaresY -
			// 1) ratios per channel.
			for(int r = 0; r < NSquaresY - 1; ++r)
			{
				for(int c = 0; c < NSquaresX - 1; ++c)
				{
					rLocalMean = rGlobal[ r * NSquaresX + c ];
					gLocalMean = gGlobal[ r * NSquaresX + c ];
					for(int n = 0; n < 3; ++n)
					{
						NeighborPosX = c + NeighborX[n];
						NeighborPosY = r + NeighborY[n];
						rNeighborMean = rGlobal[ NeighborPosY * NSquaresX + NeighborPosX ];
						gNeighborMean = gGlobal[ NeighborPosY * NSquaresX + NeighborPosX ];
		
						// The ratio is relative to the centre square. For example, a centre of
						// 1000 and a neighbour of 1010 give 0.01.
						rLocal.Add(Math.Abs(rNeighborMean - rLocalMean) / rLocalMean);
						gLocal.Add(Math.Abs(gNeighborMean - gLocalMean) / gLocalMean);
					}
				}
			}
			// The high percentile of the ratios, not the true maximum, is taken as the local
			// figure.
			rLocalMaxRatio = Stats.PercentileN(rLocal, PercentHigh);
			gLocalMaxRatio = Stats.PercentileN(gLocal, PercentHigh);
		}

		public void WriteTestResult()
		{
			// Sets the flag right after opening the block, so that an exception before the close
			// is handled in Run.
			HTLS.OpenSummaryCommentBlock();
			CommentBlockOpen = true;
			Env.Report.WriteLine("Write the test result...");
			Env.Report.WriteLine(" ");

			//write out the results to the logger 
			HTLS.ReportSectionHeader("Results");
			HTLS.WriteReportResult("Red Channel");
			HTLS.WriteReportResult(string.Format("&nbsp;&nbsp;&nbsp;&nbsp;Signal range of 5th to 95th percentile : {0:F1}",rGlobalRange));
			HTLS.WriteReportResult(string.Format("&nbsp;&nbsp;&nbsp;&nbsp;Global Media: {0:F1}", rGlobalMedian));
			// The global ratio is range over median. For example, a range of 40 on a median of
			// 1000 is 4.0%, which passes a 0.05 spec because the test is strictly less than.
			HTLS.WriteReportResult(string.Format("&nbsp;&nbsp;&nbsp;&nbsp;Red_Global_Uniformity_Ratio: {0:0.0}% [<={1:0.0}][{2}]",
				rGlobalRange / rGlobalMedian * 100, specGlobal * 100, (rGlobalRange / rGlobalMedian < specGlobal )?"Pass":"Fail"));
			HTLS.WriteSummaryResult(string.Format("Red_Global_Uniformity_Ratio: {0:0.0}% [<={1:0.0}][{2}]",
				rGlobalRange / rGlobalMedian * 100, specGlobal * 100, (rGlobalRange / rGlobalMedian < specGlobal )?"Pass":"Fail"));

			HTLS.WriteReportResult(string.Format("&nbsp;&nbsp;&nbsp;&nbsp;Red_Local_Uniformity_Ratio: {0:0.0}% [<={1:0.0}][{2}]",
				rLocalMaxRatio * 100, specLocal * 100, (rLocalMaxRatio < specLocal)?"Pass":"Fail"));
			HTLS.WriteSummaryResult(string.Format("Red_Local_Uniformity_Ratio: {0:0.0}% [<={1:0.0}][{2}]",
				rLocalMaxRatio * 100, specLocal * 100, (rLocalMaxRatio < specLocal)?"Pass":"Fail"));

			HTLS.WriteReportResult("Green Channel");
			HTLS.WriteReportResult(string.Format("&nbsp;&nbsp;&nbsp;&nbsp;Signal range of 5th to 95th percentile : {0:F1}",gGlobalRange));
			HTLS.WriteReportResult(string.Format("&nbsp;&nbsp;&nbsp;&nbsp;Global Media: {0:F1}", gGlobalMedian));
			HTLS.WriteReportResult(string.Format("&nbsp;&nbsp;&nbsp;&nbsp;Green_Global_Uniformity_Ratio: {0:0.0}% [<={1:0.0}][{2}]",
				gGlobalRange / gGlobalMedian * 100, specGlobal * 100, (gGlobalRange / gGlobalMedian < specGlobal )?"Pass":"Fail"));
			HTLS.WriteSummaryResult(string.Format("Green_Global_Uniformity_Ratio: {0:0.0}% [<={1:0.0}][{2}]",
				gGlobalRange / gGlobalMedian * 100, specGlobal * 100, (gGlobalRange / gGlobalMedian < specGlobal )?"Pass":"Fail"));

			HTLS.WriteReportResult(string.Format("&nbsp;&nbsp;&nbsp;&nbsp;Green_Local_Uniformity_Ratio: {0:0.0}% [<={1:0.0}][{2}]",
				gLocalMaxRatio * 100, specLocal * 100, (gLocalMaxRatio < specLocal)?"Pass":"Fail"));
			HTLS.WriteSummaryResult(string.Format("Green_Local_Uniformity_Ratio: {0:0.0}% [<={1:0.0}][{2}]",
				gLocalMaxRatio * 100, specLocal * 100, (gLocalMaxRatio < specLocal)?"Pass":"Fail"));
			HTLS.CloseSummaryCommentBlock();
			CommentBlockOpen = false;

			// The test passes only if all four ratios, global and local for each channel, are
			// strictly under their specs.
			UniformityResults.Passed = (rGlobalRange / rGlobalMedian < specGlobal ) && (rLocalMaxRatio < specLocal)
				&& (gGlobalRange / gGlobalMedian < specGlobal ) && (gLocalMaxRatio < specLocal);
		}


		private void EvenOddCrossSection()
		{

			List<double[]> EvenOddCrossSections = new List<double[]>();
			double[] EvenCrossSection = null;
			double[] OddCrossSection = null;

			Env.Report.WriteLine("Extract image cross section...");
			Env.Report.WriteLine(" ");
			// Reads even and odd rows of channel 0 separately, so that the plot can show
			// differences between alternating lines.
			SC.GetCrossSectionDataForChannel(TiffInputFile, (uint)EdgeX, (uint)(EdgeX + 1000),
				(uint)EdgeY, (uint)(ImageSizeY - EdgeY * 2), CrossSectionType.eColumn, CrossSectionRows.eEven,
				0, ref EvenCrossSection);
			SC.GetCrossSectionDataForChannel(TiffInputFile, (uint)EdgeX, (uint)(EdgeX + 1000),
				(uint)EdgeY, (uint)(ImageSizeY - EdgeY * 2), CrossSectionType.eColumn, CrossSectionRows.eOdd,
				0, ref OddCrossSection);
			EvenOddCrossSections.Add(EvenCrossSection);
			EvenOddCrossSections.Add(OddCrossSection);
			// The x axis is just the sample index 0..n-1, sized from the even-line array.
			double[] xs = new double[EvenCrossSection.Length];
			for(uint i = 0; i < EvenCrossSection.Length; ++i)
			{
				xs[i] = i;
			}
			HTLS.WriteReportResult(" ");
			HTLS.WriteReportResult("Cross Section Result ");
			string[] ColumnHeaders = { "Even Lines", "Odd Lines", "ft", "fft" };
			// The plot file is written into the report folder set up in WriteTestParams, and the
			// link inserted next uses the same file name.
			Stats.Plot(EvenOddCrossSections, xs, outputFolder+"\\"+ScanPlotName, "Column", "Intensity",  ColumnHeaders, false, false);
			HTLS.InsertLink(ScanPlotName, "[Scanner Checkout uniformity evenOdd cross section Plot]");
		}

	}
}
